/*
 * Gathers exactly one explorer or town into the target land, with the owner spirit making the
 * choice.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class LureOfTheUnknownPowerController : PowerController
    {
        public LureOfTheUnknownPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            // Minimum and maximum are both 1, and the predicate accepts only pieces flagged as
            // explorer or town.
            var coroutine = GameController.ActivateGather(source, OwnerSpiritController, targetLand, (IslandPieceController ip) => ip.IsExplorer || ip.IsTown, 1, 1);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
