/*
 * Removes 1 blight from the target land if it has any, then applies defend 4 there. Both steps run
 * as actions, blight removal first.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.VitalStrengthOfTheEarth
{
    public class GuardTheHealingLandPowerController : PowerController
    {
        public GuardTheHealingLandPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            IEnumerator coroutine;

            // A land with no blight skips straight to the defend, so the defend happens whether or
            // not blight was present.
            if (targetLand.HasBlight)
            {
                var removeBlight = GameController.RemoveBlight(source, targetLand, 1);
                coroutine = GameController.DoAction(removeBlight);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
            
            // The defend runs after any blight removal has finished, and it always uses a fixed
            // value of 4 regardless of the land's state.
            var defend = GameController.DefendLand(source, targetLand, 4);
            coroutine = GameController.DoAction(defend);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
