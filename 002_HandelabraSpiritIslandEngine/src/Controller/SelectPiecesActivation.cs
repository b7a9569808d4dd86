/*
 * Collects a group of pieces that the view chooses through GiveInfo, bounded by optional minimum
 * and maximum counts. GetWarningOutput checks the stored group against the choices and bounds and
 * returns the first problem it finds. DoActivation only deactivates and yields once, and the code
 * that created the activation reads SelectedPieces afterwards. The activation is optional exactly
 * when no minimum, or a minimum of 0, is given.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class SelectPiecesActivation : Activation
    {
        /// <summary>
        /// Set once in the constructor, and also used to cap MaxNumberOfPieces.
        /// </summary>
        public IEnumerable<PieceController> PieceChoices { get; private set; }
        /// <summary>
        /// Stays null until GiveInfo, and GetWarningOutput reports a null value.
        /// </summary>
        public IEnumerable<PieceController> SelectedPieces { get; private set; }
        public int? MinNumberOfPieces { get; private set; }
        public int? MaxNumberOfPieces { get; private set; }
        public override string ActivationString
        {
            get
            {
                // Unlike the other keys, this one ends with a trailing dash after the reason.
                return string.Format("SelectPiecesActivation-{0}-{1}-{2}-{3}-", MinNumberOfPieces, MaxNumberOfPieces, PieceChoices.Select(p => p.Identifier).ToCommaList(), SelectPiecesReason);
            }
        }

        public SelectPieceReason SelectPiecesReason { get; private set; }

        public override bool DoesAffectIsland
        {
            get
            {
                // Always true, whatever pieces are offered.
                return true;
            }
        }

        public SelectPiecesActivation(GameController gameController, BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<PieceController> pieceChoices, SelectPieceReason reason, int? minNumberOfPieces, int? maxNumberOfPieces)
            : base(gameController, source, decisionMakers, false, false, !minNumberOfPieces.HasValue || minNumberOfPieces.Value == 0, false, false)
        {
            PieceChoices = pieceChoices;
            SelectPiecesReason = reason;
            MinNumberOfPieces = minNumberOfPieces;
            // The maximum is then capped to the number of choices. With 3 choices and a maximum of
            // 5 it becomes 3, and a null maximum stays null because a lifted comparison with null
            // is false.
            MaxNumberOfPieces = maxNumberOfPieces;

            // filter people from sending weird parameters in for MaxNumberOfPieces
            if (PieceChoices.Count() < MaxNumberOfPieces) MaxNumberOfPieces = PieceChoices.Count();
        }

        protected override string GetWarningOutput()
        {
            // Checks run in a fixed order: null selection, pieces outside the choices, too few,
            // then too many. A null return means the selection passed. For example, with min 1,
            // max 2 and 3 valid pieces chosen, only the maximum message is returned.
            if (SelectedPieces == null)
            {
                return "GiveInfo() has not provided a non-null IEumerable of selected pieces.";
            }

            // Membership uses Contains on PieceChoices, so each selected controller must be an
            // element of that sequence under default equality.
            IEnumerable<PieceController> selectedPiecesNotInChoices = SelectedPieces.Where(p => !PieceChoices.Contains(p));
            if (selectedPiecesNotInChoices.Any())
            {
                return "These selected pieces are not among the choices for selection: " + selectedPiecesNotInChoices.ToCommaList();
            }

            if (MinNumberOfPieces.HasValueGreaterThan(SelectedPieces.Count()))
            {
                return string.Format("The min number of pieces were not chosen. Min: {0}, Chosen: {1}", MinNumberOfPieces, SelectedPieces.Count());
            }

            if (MaxNumberOfPieces.HasValueLessThan(SelectedPieces.Count()))
            {
                return string.Format("The number of pieces chosen exceeds the maximum number of pieces allowed. Max: {0}, Chosen: {1}", MaxNumberOfPieces, SelectedPieces.Count());
            }

            return null;
        }

        public void GiveInfo(IEnumerable<PieceController> selectedPieces)
        {
            // Stored as given, and validation is left to GetWarningOutput.
            HasViewGivenInfo = true;
            SelectedPieces = selectedPieces;
        }

        public override IEnumerator DoActivation()
        {
            // Nothing is applied here; the single null yield just ends the coroutine.
            DeactivateSelf();

            // give control back to whatever started this selection
            yield return null;
        }

        public override string ToString()
        {
            return GetType().Name + ": PieceChoices: " + PieceChoices.ToCommaList() + ", SelectedPieces: " + SelectedPieces.ToCommaList();
        }

        public override string ToFriendlyString()
        {
            // Intro sentence
            string output = "";
            // MovePresence is the only reason with a prompt, and any other reason returns a
            // warning string straight away.
            if (SelectPiecesReason == SelectPieceReason.MovePresence)
            {
                output = "Select presence to move...";
            }
            else
            {
                return string.Format("WARNING: Incoming {0} has unhandled {1}: {2}",
                    "SelectPieceActivation",
                    nameof(SelectPiecesReason),
                    SelectPiecesReason);
            }

            // Choices
            output += $" [PresenceChoices: {PieceChoices.Select(c => c.IdentifierAndLand).ToCommaList()}]";

            // Selection
            if (SelectedPieces != null)
            {
                string selectionString = SelectedPieces != null ? SelectedPieces.Select(p => p.Identifier).ToCommaList() : "None";
                output += $" [Selected: {selectionString}]";
            }

            return output;
        }
    }
}
