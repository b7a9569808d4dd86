/*
 * Lets the owning spirit either remove one Blight from the target land or push some of its Dahan,
 * then waits for the chosen effect to finish, using the same select-an-effect flow as the other
 * card controllers.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class CallToTendPowerController : PowerController
    {
        public CallToTendPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
            
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            var effects = new List<Effect>();

            // The second delegate ties this option to whether the land currently has Blight.
            effects.Add(new Effect(GameController, "Remove 1 {Blight}", () => GameController.DoAction(GameController.RemoveBlight(source, targetLand, 1)), () => targetLand.HasBlight));
            // A minimum of 0 lets the spirit push no Dahan at all, and at most 3 move.
            effects.Add(new Effect(GameController, "Push up to 3 {Dahan}", () => GameController.ActivatePush(source, OwnerSpiritController, targetLand, single => { return single.IsDahan; }, 0, 3)));

            var effect = GameController.ActivateSelectEffect(source, OwnerSpiritController, effects);
            GameController.ExhaustCoroutine(effect);
            yield return GameController.StartCoroutine(effect);
        }
    }
}
