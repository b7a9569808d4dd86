/*
 * Offers the owning spirit a choice between two pushes from the target land and runs the chosen
 * one to completion. UsePower treats the target as a land, builds both options as deferred Effect
 * callbacks, and hands the list to ActivateSelectEffect.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class CallToIsolationPowerController : PowerController
    {
        public CallToIsolationPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
            
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            var effects = new List<Effect>();

            // Minimum and maximum both equal the Dahan count read when this option runs, so with 2
            // Dahan exactly 2 Explorers or Towns are pushed.
            effects.Add(new Effect(GameController, "Push 1 {Explorer}/{Town} per {Dahan}", () => GameController.ActivatePush(source, OwnerSpiritController, targetLand, single => { return single.IsExplorer || single.IsTown; }, targetLand.NumberOfDahan, targetLand.NumberOfDahan)));
            effects.Add(new Effect(GameController, "Push 1 {Dahan}", () => GameController.ActivatePush(source, OwnerSpiritController, targetLand, single => { return single.IsDahan; }, 1, 1)));

            var effect = GameController.ActivateSelectEffect(source, OwnerSpiritController, effects);
            GameController.ExhaustCoroutine(effect);
            yield return GameController.StartCoroutine(effect);
        }
    }
}
