/*
 * Lets the source select pieces in the target land and destroys each selected one through its own
 * DestroyPiece action. Explorers are the only candidates unless the owner has at least 3 Earth in
 * use. In that case the pool widens to explorers and towns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class SteamVentsPowerController : PowerController
    {
        public SteamVentsPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = (LandController)target;
            IEnumerable<IslandPieceController> piecesToDestroy = targetLand.Explorers;
            // The description string is passed to the selection and kept in step with the
            // candidate set. With 3 Earth it becomes "{Explorer}/{Town}".
            string pieceTypeToDestroy = "{Explorer}";

            int earthPresence = OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse);
            if (earthPresence >= 3)
            {
                // This Where is lazy. It is evaluated again each time the selection predicate
                // below calls Contains.
                piecesToDestroy = targetLand.Invaders.Where(i => i.IsExplorer || i.IsTown);
                pieceTypeToDestroy += "/{Town}";
            }
            // The predicate accepts only pieces in piecesToDestroy. Each accepted piece is
            // destroyed with the BaseController the selection hands to the action.
            var coroutine = GameController.SelectPiecesAndDoAction(source, (p) => piecesToDestroy.Contains(p), (bc, p) => GameController.DoAction(GameController.DestroyPiece(bc, p)),
                SelectPieceReason.DestroyPiece, null, 1, null, false, false, null, pieceTypeToDestroy);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
