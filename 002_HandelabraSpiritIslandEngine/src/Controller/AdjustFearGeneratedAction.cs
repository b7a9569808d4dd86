/*
 * Adds a signed amount to the game's generated-fear total as one journaled game action, keeping
 * the totals from before and after the change. The constructor snapshots the starting total and
 * DoAction applies the change. When the triggering action was a DestroyPiecesAction, DoAction also
 * copies that action's destroyed pieces, then journals the source, amount, land and those pieces.
 * FindMatchingMidCoroutineJournalEntries later looks that entry up by source and land.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class AdjustFearGeneratedAction : GameAction
    {
        /// <summary>
        /// Signed: a positive value adds fear and a negative one removes it, and ToFriendlyString
        /// picks its wording from that sign.
        /// </summary>
        public int AmountOfFearBeingGenerated;
        public IEnumerable<PieceController> DestroyedPieces { get; private set; }

        /// <summary>
        /// Read in the constructor, so it holds the total when the action was created, not when it
        /// ran; for example, 5 before with an amount of 2 gives 7 after DoAction.
        /// </summary>
        public int AmountOfGeneratedFearBeforeAction;
        public int AmountOfGeneratedFearAfterAction;

        public LandController LandGeneratingFear;

        /// <summary>
        /// True only after DoAction has run for an action triggered by a DestroyPiecesAction that
        /// destroyed at least one piece; before that, DestroyedPieces is null.
        /// </summary>
        public bool IsFromDestroyingTownsOrCities { get { return DestroyedPieces != null && DestroyedPieces.Any(); } }

        /// <summary>
        /// Paired with the DoAction override; the actions here that override DoActionCoroutine
        /// instead leave this flag alone.
        /// </summary>
        public override bool ShouldUseCoroutines { get { return false; } }

        public AdjustFearGeneratedAction(GameController gameController, BaseController source, int amount, LandController landGeneratingFear) : base(gameController, source)
        {
            AmountOfFearBeingGenerated = amount;
            AmountOfGeneratedFearBeforeAction = GameController.FearGenerated;
            LandGeneratingFear = landGeneratingFear;
        }

        public override void DoAction()
        {
            Game.FearGenerated += AmountOfFearBeingGenerated;

            AmountOfGeneratedFearAfterAction = GameController.FearGenerated;

            BaseController sourceController = this.SourceController;
            if(SourceGameAction is DestroyPiecesAction destroyPiecesAction)
            {
                DestroyedPieces = destroyPiecesAction.PiecesBeingDestroyed;
            }

            Journal.RecordAdjustFearGeneratedJournalEntry(Game, sourceController?.BaseModel, AmountOfFearBeingGenerated, LandGeneratingFear?.Land, DestroyedPieces?.Select(d => d.Piece));
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            string tense = "";
            if(AmountOfFearBeingGenerated > 0)
            {
                tense = pastTense ? "Generated" : "Generating";
            }
            else
            {
                tense = pastTense ? "Removed" : "Removing";
            }

            // Reads the live total rather than AmountOfGeneratedFearAfterAction, so text built
            // later also reflects any changes made after this action.
            return $"{tense} {Math.Abs(AmountOfFearBeingGenerated)} fear; total is now {GameController.FearGenerated}.";
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: {"AmountOfFearBeingGenerated"}={AmountOfFearBeingGenerated}," +
                $"Source={SourceController}," +
                $"{"AmountOfGeneratedFearBeforeAction"}={AmountOfGeneratedFearBeforeAction}," +
                $"{"AmountOfGeneratedFearAfterAction"}={AmountOfGeneratedFearAfterAction}," +
                $"{"LandGeneratingFear"}={LandGeneratingFear}]";
        }

        public override JournalEntry FindMatchingMidCoroutineJournalEntries()
        {
            BaseController controllerToFind = SourceController;

            //don't find the DestroyPiecesAction if we're looking for AdjustFearGeneratedActions
            //all AdjustFearGeneratedActions are triggered after DestroyPiecesActions
            if (controllerToFind is DestroyPiecesAction)
            {
                controllerToFind = null;
            }

            // LandGeneratingFear may be null here, as the journal call in DoAction
            // allows it to be.
            AdjustFearGeneratedJournalEntry fearJournalEntry = Journal.FindMidCoroutineJournalEntries<AdjustFearGeneratedJournalEntry>(e => e.Source == controllerToFind?.BaseModel && e.TargetLand == LandGeneratingFear?.Land).FirstOrDefault();

            return fearJournalEntry;
        }
    }
}
