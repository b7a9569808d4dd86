/*
 * Lets the owning spirit gather up to 2 explorers into the target land and then up to 2 dahan.
 * Both gathers are optional because their minimum is zero. The explorer gather finishes before the
 * dahan gather starts.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.VitalStrengthOfTheEarth
{
    public class DrawOfTheFruitfulEarthPowerController : PowerController
    {
        public DrawOfTheFruitfulEarthPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var land = target as LandController;

            // minNumberToGather of 0 lets the spirit gather none, so a land with nothing adjacent
            // to gather still resolves.
            var coroutine = GameController.ActivateGather(source, OwnerSpiritController, land, (IslandPieceController p) => p.IsExplorer, minNumberToGather: 0, maxNumberToGather: 2);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // This runs as a separate gather with its own limit of 2, so explorers and dahan do
            // not share one combined limit.
            coroutine = GameController.ActivateGather(source, OwnerSpiritController, land, (IslandPieceController p) => p.IsDahan, minNumberToGather: 0, maxNumberToGather: 2);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
