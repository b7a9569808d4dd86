/*
 * Offers the owning spirit a choice between two effects on the target land: defend 6, or remove 1
 * blight. Both are wrapped as Effect objects and handed to ActivateSelectEffect. The blight option
 * carries a condition, so it is only offered with at least 2 Water in use and blight present in
 * the land.
 */
using System.Collections;
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class NaturesResiliencePowerController : PowerController
    {
        public NaturesResiliencePowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = (LandController)target;
            var effects = new List<Effect>();

            effects.Add(new Effect(GameController, "Defend 6", 
                () => GameController.DoAction(GameController.DefendLand(source, targetLand, 6)), null));

            // Water is counted once, and the condition lambda below captures this value.
            // HasBlight, however, is read each time that condition is evaluated.
            int water = OwnerSpiritController.GetNumberOfElements(ElementType.Water, elementsInUse);
            effects.Add(new Effect(GameController, "Remove 1 {Blight}", 
                () => GameController.DoAction(GameController.RemoveBlight(source, target as LandController, 1)), 
                () => water >= 2 && targetLand.HasBlight));

            var coroutine = GameController.ActivateSelectEffect(this, OwnerSpiritController, effects);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
