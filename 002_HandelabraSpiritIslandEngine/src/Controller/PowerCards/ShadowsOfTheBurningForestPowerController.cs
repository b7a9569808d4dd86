/*
 * Generates 2 fear in the target land and, if it is mountain or jungle, pushes one explorer and
 * then one town out of it.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class ShadowsOfTheBurningForestPowerController : PowerController
    {
        public ShadowsOfTheBurningForestPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            var coroutine = GameController.GenerateFear(source, 2, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // The terrain check follows the fear, so other terrain gets only the 2 fear.
            if (targetLand.IsMountain || targetLand.IsJungle)
            {
                // Two separate pushes, each with minimum and maximum 1, make the moved pieces one
                // explorer and one town rather than any two; the town push runs after the explorer
                // push finishes.
                coroutine = GameController.ActivatePush(source, OwnerSpiritController, targetLand, (p) => p.IsExplorer, 1, 1);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
                coroutine = GameController.ActivatePush(source, OwnerSpiritController, targetLand, (p) => p.IsTown, 1, 1);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
