/*
 * Removes blight from a land by moving the given blight pieces to the blight card's blight
 * location, then records a journal entry naming the land and the count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class RemoveBlightAction : MovePiecesAction
    {
        public LandController LandRemovingBlight { get; private set; }
        /// <summary>
        /// This counts the current movements, so it drops if pieces are taken out with
        /// RemovePiecesFromMove.
        /// </summary>
        public int AmountOfBlight => PiecesBeingMoved.Count();

        public RemoveBlightAction(GameController gameController, BaseController source, LandController land, IEnumerable<BlightPieceController> blightToRemove) : base(gameController, source, blightToRemove, gameController.BlightCardController.BlightLocation)
        {
            LandRemovingBlight = land;
        }

        public override void DoAction()
        {
            base.DoAction();
            Journal.RecordRemoveBlightJournalEntry(SourceModel, LandRemovingBlight.Land, AmountOfBlight);
        }
        public override string ToFriendlyString(bool pastTense = true)
        {
            var verb = pastTense ? "Removed" : "Removing";
            return $"{verb} {AmountOfBlight} from {LandRemovingBlight.Title}.";
        }
	}
}
