/*
 * Gathers up to two dahan into the target land, then counts the dahan there. If it now holds two
 * or more, it adds one dahan and gives the owner spirit 1 energy, one step at a time in that
 * order.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.RiverSurgesInSunlight
{

    // gather up to 2 dahan
    // if the land then has 2+ dahan, add 1 dahan and gain 1 energy
    public class RiversBountyPowerController : PowerController
    {
        public RiversBountyPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        } // ctor

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = target as LandController;
            // gather up to 2 dahan
            IEnumerator switchCoroutine = GameController.ActivateGather(source, OwnerSpiritController, targetLand, (IslandPieceController p) => p.IsDahan, 0, 2);
            GameController.ExhaustCoroutine(switchCoroutine);
            yield return GameController.StartCoroutine(switchCoroutine);

            // if the land has 2+ dahan, add 1 dahan and gain 1 energy
            if (targetLand.NumberOfDahan >= 2)
            {
                // add dahan
                AddIslandPiecesAction addIslandPieces = GameController.AddIslandPieces(source, IslandPieceType.Dahan, targetLand.ToEnumerable(), 1);
                // The same variable holds each step's enumerator in turn. Each one is yielded
                // before the next is built.
                switchCoroutine = GameController.DoAction(addIslandPieces);
                GameController.ExhaustCoroutine(switchCoroutine);
                yield return GameController.StartCoroutine(switchCoroutine);

                // gain energy
                GainEnergyAction gainEnergy = GameController.GainEnergy(source, OwnerSpiritController, 1, false, false);
                // The energy goes to the power's owner, not to any other spirit.
                switchCoroutine = GameController.DoAction(gainEnergy);
                GameController.ExhaustCoroutine(switchCoroutine);
                yield return GameController.StartCoroutine(switchCoroutine);
            }
        }
    }
}
