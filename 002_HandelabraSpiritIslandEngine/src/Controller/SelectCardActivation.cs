/*
 * Asks one or more spirits to pick a card from a given set of card controllers, and tags the
 * request with a reason that shapes its identifier and prompt text. Selection handling and use
 * counting come from the generic selection base, which this class constructs as exclusive with an
 * optional amount. An optional response coroutine is registered through AddResponse when one is
 * passed in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class SelectCardActivation : SelectionActivation<CardController>
    {
        /// <summary>
        /// The card choices provided to the Decision Maker.
        /// </summary>
        public IEnumerable<CardController> CardChoices => Choices;

        /// <summary>
        /// The card which has been selected by the Decision Maker.
        /// </summary>
        public CardController SelectedCard => Selected;

        /// <summary>
        /// Cards which are not currently selected by this CardsActivation
        /// </summary>
        public IEnumerable<CardController> UnselectedCards => Unselected;

        public SelectCardReason SelectCardReason { get; private set; }

        public override string ActivationString
        {
            get
            {
                string format = "SelectCard-{0}-{1}-{2}";
                // Source and decision makers may be null. The null-conditional chains then yield
                // null, which string.Format writes as empty text instead of throwing, and null
                // spirits are dropped from the list.
                string identifier = SourceController?.Identifier;
                string identifiers = DecisionMakers?.Where((SpiritController d) => d != null).Select((SpiritController d) => d.Identifier).ToCommaList();
                // Joins the source identifier, the decision makers' identifiers and the reason
                // name. Two activations with the same source, spirits and reason therefore share
                // an ActivationString.
                return string.Format(format, identifier, identifiers, SelectCardReason);
            }
        }

        public override bool ShouldConfigureWithUseActivationJournalEntry => true;

        public SelectCardActivation(GameController gameController, BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<CardController> cardControllerChoices, SelectCardReason reason, bool isOptional, int? amount = null, Func<Activation, IEnumerator> response = null) : base(gameController: gameController, source: source, decisionMakers: decisionMakers, choices: cardControllerChoices, isExclusive: true, isOptional: isOptional, amount: amount)
        {
            SelectCardReason = reason;
            if (response != null)
            {
                AddResponse(response);
            }
        }
        
        public override string ToFriendlyString()
        {
            string response = "";
            switch (SelectCardReason)
            {
                case SelectCardReason.RepeatPower: response = "Select a power card to repeat..."; break;
                case SelectCardReason.GainPower: response = "Select a power card to gain..."; break;
                case SelectCardReason.ForgetPower: response = "Select a power card to forget..."; break;
                case SelectCardReason.ReclaimCard: response = "Select a power card to reclaim..."; break;
                case SelectCardReason.FlipCard: response = "Select a card to flip..."; break;
                // Unlisted reasons return this warning at once, so the choices and selection
                // suffix is never added for them.
                default: return $"WARNING: Incoming SelectCardActivation has unhandled CardsActivationReason: " + SelectCardReason.ToString();
            }

            response += $" [Choices: {CardChoices.Select((CardController c) => c.Title).ToCommaList()}]";
            if (HasSelectionBeenMade)
            {
                // A selection counts as made even when nothing was picked, which an optional
                // choice allows, and that case is shown as "nothing".
                string selectedString = SelectedCard != null ? SelectedCard.Title : "nothing";
                response += $" [Selected: {selectedString}]";
            }

            return response;
        }

        public override string ToString()
        {
            return String.Format("[{0}: CardChoices={1}, SelectedCard={2}, SelectCardReason={3}]", GetType().Name, CardChoices?.Select((CardController c) => c.Identifier).ToRecursiveString(", "), SelectedCard, SelectCardReason);
        }
    }
}
