/*
 * Offers the owner spirit a choice between two effects on the target land: damage scaled by the
 * Dahan there, or gathering Dahan into it. Each Effect wraps a delegate, so the chosen action
 * starts only after ActivateSelectEffect resolves the choice.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class CallToBloodshedPowerController : PowerController
    {
        public CallToBloodshedPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            // NumberOfDahan is read inside the delegate, so the damage equals the Dahan count when
            // the effect runs; the gather option allows 0 to 3 Dahan.
            List<Effect> effects = new List<Effect>();
            //Damage Effect
            effects.Add(new Effect(GameController, "1 Damage per {Dahan}", () => GameController.DistributeDamage(source, new[] { this }, targetLand.NumberOfDahan, targetLand)));
            //Gather Effect
            effects.Add(new Effect(GameController, "Gather up to 3 {Dahan}", () => GameController.ActivateGather(source, OwnerSpiritController, targetLand, (p) => p.IsDahan, 0, 3)));

            var coroutine = GameController.ActivateSelectEffect(source, OwnerSpiritController, effects);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
