/*
 * Lets the owner spirit choose between damage in the target land equal to its blight count and
 * removing one blight from it.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class PurifyingFlamePowerController : PowerController
    {
        public PurifyingFlamePowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            List<Effect> effects = new List<Effect>();
            // The blight count is read once when the power starts and captured by the damage
            // delegate, so a land with 2 blight gets 2 damage.
            var damageAmount = targetLand.NumberOfBlight;

            effects.Add(new Effect(GameController, "1 Damage per {Blight}.", () => GameController.DistributeDamage(source, new[] { this }, damageAmount, targetLand)));

            // This option also carries a predicate that is true only for mountain or sands lands.
            effects.Add(new Effect(GameController, "Remove 1 {Blight}.", () => GameController.DoAction(GameController.RemoveBlight(source, targetLand, 1)), () => targetLand.IsMountain || targetLand.IsSands));
            var coroutine = GameController.ActivateSelectEffect(source, OwnerSpiritController, effects);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
