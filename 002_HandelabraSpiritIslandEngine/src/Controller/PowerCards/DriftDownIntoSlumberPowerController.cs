/*
 * Defends the target land by 4 on Jungle or Sands and by 1 on any other terrain, running the
 * defend action as a coroutine and waiting on it before returning.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class DriftDownIntoSlumberPowerController : PowerController
    {
        public DriftDownIntoSlumberPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
            
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            // Defaults to 1, and a Sands land gets 4, not 5, because the value is replaced rather
            // than added to.
            var amount = 1;
            if (targetLand.IsJungle || targetLand.IsSands)
                amount = 4;

            var defend = GameController.DefendLand(source, targetLand, amount);
            var coroutine = GameController.DoAction(defend);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

    }
}
