/*
 * Runs a power on a land: up to two Dahan may be pushed out of the target land, and the push
 * results are collected in a list so the next step can see where the Dahan went. If any land a
 * Dahan was pushed into holds a town or city, one fear is generated.
 */
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.LightningsSwiftStrike
{
    public class HarbingersOfTheLightningPowerController : PowerController
    {
        public HarbingersOfTheLightningPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power) { }

        public override System.Collections.IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            List<PushPiecesActivation> storedResults = new List<PushPiecesActivation>();
            var coroutine = GameController.ActivatePush(source, OwnerSpiritController, targetLand, (ip) => ip.IsDahan, 0, 2, storedResults);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // GetLandsPushedInto may return null, and then no fear is generated.
            var lands = GetLandsPushedInto(storedResults);
            if (lands != null)
            {
                if (lands.Any((l) => l.NumberOfTownsAndCities > 0))
                {
                    // The fear is placed in the target land, not in the land the Dahan went to.
                    coroutine = GameController.GenerateFear(source, 1, targetLand);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }
        }
    }
}
