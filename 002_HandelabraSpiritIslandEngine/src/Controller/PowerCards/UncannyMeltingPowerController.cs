/*
 * Applies two independent checks to the target land. It generates 1 fear when invaders are present
 * and removes 1 blight when the land is Sands or Wetland. Either, both or neither step can run; a
 * Sands land with invaders gets both.
 */
using System.Collections;
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class UncannyMeltingPowerController : PowerController
    {
        public UncannyMeltingPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = (LandController)target;
            if (targetLand.HasInvaders())
            {
                var coroutine = GameController.GenerateFear(source, 1, targetLand);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            // The land type is checked regardless of the fear step, so a Wetland without invaders
            // still has blight removed.
            if (targetLand.IsSands || targetLand.IsWetland)
            {
                var removeBlight = GameController.RemoveBlight(source, targetLand, 1);
                var coroutine = GameController.DoAction(removeBlight);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
