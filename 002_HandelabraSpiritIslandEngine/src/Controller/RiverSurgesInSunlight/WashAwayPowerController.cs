/*
 * Pushes explorers or towns out of the target land through a single push call with the owner
 * spirit as the actor.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.RiverSurgesInSunlight
{
    // push up to three total explorers or towns
    public class WashAwayPowerController : PowerController
    {
        public WashAwayPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController land = target as LandController;

            // Towns and explorers share one filter, so the limit of 3 covers both together.
            IEnumerator switchCoroutine = GameController.ActivatePush(source, OwnerSpiritController, land,  (IslandPieceController p) => p.IsExplorer || p.IsTown, null, 3);
            GameController.ExhaustCoroutine(switchCoroutine);
            yield return GameController.StartCoroutine(switchCoroutine);
        }
    }
}
