using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class SelectPieceActivation : SelectionActivation<PieceController>
    {
        /// <summary>
        /// Includes the piece identifiers, so a change in the offered pieces changes the
        /// ActivationString.
        /// </summary>
        public override string ActivationString => $"SelectPieceActivation-{PieceChoices.Select((PieceController p) => p.Identifier).ToCommaList()}-{SelectPieceReason}-";

        /// <summary>
        /// The piece choices provided to the Decision Maker.
        /// </summary>
        public IEnumerable<PieceController> PieceChoices => Choices;

        /// <summary>
        /// The piece which has been selected by the Decision Maker.
        /// </summary>
        public PieceController SelectedPiece => Selected;

        public Func<SelectPieceActivation, IEnumerator> Response { get; private set; }

        public SelectPieceReason SelectPieceReason { get; private set; }
        
        public override bool DoesAffectIsland => true;

        public SelectPieceActivation(GameController gameController, BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<PieceController> choices, SelectPieceReason reason, bool isOptional, Func<SelectPieceActivation, IEnumerator> response) : base(gameController, source, decisionMakers, choices, isExclusive: false, isOptional: isOptional, amount: null)
        {
            Response = response;
            SelectPieceReason = reason;
        }

        public override IEnumerator DoActivation()
        {
            // The base runs first to record the journal entry and count the use before the
            // response acts on the selection.
            IEnumerator coroutine = base.DoActivation();
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // The response still runs when the selection is null or invalid, so it must handle a
            // missing SelectedPiece.
            if (Response != null)
            {
                coroutine = Response(this);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }

        /// <summary>
        /// If there's a mandatory choice to make between two pieces, but there are no relevant differences between them, just auto resolve.
        /// </summary>
        public override bool ShouldAutoResolve()
        {
            if (base.ShouldAutoResolve())
            {
                return true;
            }

            // Identical pieces make a mandatory choice meaningless; an optional choice may still
            // be declined, so it is not auto resolved.
            return !IsOptional && GameController.AreAllPiecesTheSame(PieceChoices);
        }

        public override string ToFriendlyString()
        {
            string response = "";
            switch (SelectPieceReason)
            {
                // Uses the first decision maker's name, so DecisionMakers must not be empty for
                // this reason.
                case SelectPieceReason.DestroyPresence: response = "Select " + DecisionMakers.First().ShortTitle + "'s presence to destroy..."; break;
                case SelectPieceReason.ReplacePiece: response = "Select piece to replace..."; break;
                case SelectPieceReason.RemovePiece: response = "Select piece to remove..."; break;
                case SelectPieceReason.DestroyPiece: response = "Select piece to destroy..."; break;
                case SelectPieceReason.DrownPiece: response = "Select piece to drown..."; break;
                case SelectPieceReason.MovePiece: response = "Select piece to move..."; break;
                case SelectPieceReason.DealDamage: response = "Select piece to deal damage to..."; break;
                // Returns a string instead of throwing so the message reaches the client.
                default: return $"WARNING: Incoming {nameof(SelectPieceActivation)} has unhandled {nameof(SelectPieceReason)}: {SelectPieceReason}"; // Throwing an exception here would never make it to the client
            }

            response += $" [Choices: {Choices.Select((PieceController c) => c.IdentifierAndLand).ToCommaList()}]";
            if (HasSelectionBeenMade)
            {
                string selectedString = Selected != null ? Selected.Title : "nothing";
                response += $" [Selected: {selectedString}]";
            }

            return response;
        }
    }
}
