/*
 * Lets the player pick one card from the activation's choices, narrowed by any restriction list.
 * Activate first reveals the choices to their spirit if all are revealed cards. It then arms each
 * found card view with a callback that intends the activation with that card. Finally it opens the
 * fear inspector or a discard pile panel so the choices can be seen. Choices with no view, or
 * whose view sits in the inspector panel, are recorded as unhandled. Deactivate disarms the
 * choices, clears that record and resets the full card panel.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class SelectCardActivationView : ActivationView
    {
        public override void Activate(Activation activation, bool allowProceed)
        {
            base.Activate(activation, allowProceed);
            SelectCardActivation selectCard = activation as SelectCardActivation;

            Debug.Log("SelectCardActivationView: " + selectCard.CardChoices.Select(c => c.Identifier).ToRecursiveString(", "));

            bool inspectFearCardPanel = false;
            bool activatedCardView = false;
            IEnumerable<CardController> cards = selectCard.CardChoices;
            var restrictedChoices = GetRestrictedChoiceList(activation);
            if (restrictedChoices != null)
            {
                // Where is lazy, so cards re-applies the restriction each time it is enumerated
                // below.
                cards = cards.Where(c => restrictedChoices.Contains(c.Identifier));
            }

            // This applies only when every choice is in a reveal location. The owner of the first
            // choice's location is taken as the spirit for all of them.
            if (cards.All(c => c.OwnerLocationController.LocationType == LocationType.Reveal))
            {
                // If they are all revealed cards, reveal them to the spirit immediately.
                Debug.Log("All choices are revealed");
                var owner = cards.First().OwnerLocationController.Owner as SpiritController;
                bool alreadyShowing = GameViewController.RevealedCardsArea.IsShowingCards(owner, cards);
                Debug.Log($"Spirit showing: {owner} {alreadyShowing}");
                // Skipped when the revealed area already shows these cards for this owner, so the
                // area is not refilled.
                if (!alreadyShowing)
                {
                    Debug.Log("Revealing cards immediately");
                    GameViewController.RevealedCardsArea.gameObject.SetActive(true);

                    GameViewController.RevealedCardsArea.RevealCardsImmediate(cards, owner);
                }
            }

            foreach (CardController card in cards)
            {
                CardView cardView = GameViewController.FindCardView(card);
                if (cardView != null)
                {
                    activatedCardView = true;

                    cardView.ActivateForSelectCard(selectCard, delegate ()
                    {
                        IntendActivation(selectCard, allowProceed, card);
                    });
                    // Such a view is still armed, but the activation is also recorded as
                    // unhandled, as when no view exists.
                    if (cardView.FindLocationView() == GameViewController.InspectorPanel.LocationView)
                    {
                        RecordUnhandledActivation(activation, allowProceed);
                    }
                }
                else
                {
                    Debug.LogWarning("SelectCardActivationView could not find card view for " + card.Identifier);
                    RecordUnhandledActivation(activation, allowProceed);
                }
                // Fear cards are noted whether or not a view was found.
                if (card.IsFearCard)
                {
                    inspectFearCardPanel = true;
                }
            }
            // The fear inspector takes precedence. The discard panel is considered only when no
            // choice had a card view and none is a fear card, and then only if every choice is in
            // a discard.
            if (inspectFearCardPanel)
            {
                HUDView.ShowFearInspector(true);
            }
            else if (!activatedCardView)
            {
                // Show the discard pile panel if all card choices are in it.
                if (cards.All(c => c.OwnerLocationController.IsDiscard))
                {
                    // The first choice's discard stands for all of them. Its panel opens only if a
                    // location view exists and its inspector is not already active.
                    var discard = cards.First().OwnerLocationController;
                    var locationView = GameViewController.FindLocationView(discard);
                    if (locationView != null && !locationView.InspectorPanel.isActiveAndEnabled)
                    {
                        locationView.ShowInspectorPanel();
                    }
                }
            }

            // When forgetting a power, the revealed area is hidden at the end, even if it was
            // opened earlier in this call.
            if (selectCard.SelectCardReason == SelectCardReason.ForgetPower)
            {
                GameViewController.RevealedCardsArea.gameObject.SetActive(false);
            }
        }

        public override bool Deactivate(Activation activation)
        {
            bool result = base.Deactivate(activation);

            SelectCardActivation selectCard = activation as SelectCardActivation;

            // Walks the unrestricted CardChoices, so views skipped by the restriction in Activate
            // are deactivated as well.
            foreach (CardController card in selectCard.CardChoices)
            {
                CardView cardView = GameViewController.FindCardView(card);
                if (cardView != null)
                {
                    cardView.DeactivateForSelectCard(selectCard);
                }
            }
            
            ClearUnhandledActivation(activation);

            GameViewController.FullCardPanel.DeactivateForSelectCard(selectCard);

            return result;
        }

        protected override string GetHintText(Activation activation)
        {
            SelectCardActivation selectCard = activation as SelectCardActivation;
            var locations = new List<string>();
            // Each location is added once, in the order hand, discard, play, however many cards
            // sit there. ToCommaList then joins them with an "or".
            if (selectCard.CardChoices.Any(c => c.OwnerLocationController.IsHand))
            {
                locations.Add("in hand");
            }
            if (selectCard.CardChoices.Any(c => c.OwnerLocationController.IsDiscard))
            {
                locations.Add("in discard");
            }
            if (selectCard.CardChoices.Any(c => c.OwnerLocationController.IsPlayArea))
            {
                locations.Add("in play");
            }
            string locationList = locations.ToCommaList(includeOr: true);

            string hint;
            switch (selectCard.SelectCardReason)
            {
                // Any reason without its own case gets a generic hint and logs a warning.
                default:
                    hint = "Click a card to select it.";
                    Debug.LogWarning(string.Format("Unhandled SelectCardReason: {0}", selectCard.SelectCardReason));
                    Debug.Break();
                    break;
                case SelectCardReason.ReclaimCard:
                    hint = "Click a card " + locationList + " to reclaim it.";
                    break;
                case SelectCardReason.ForgetPower:
                    hint = "Click a card " + locationList + " to forget it.";
                    break;
                case SelectCardReason.GiftPower:
                    hint = "Click a card " + locationList + " to gift it to the other spirit.";
                    break;
                case SelectCardReason.GainPower:
                    // Show this above the Revealed Cards area
                    hint = null;
                    break;
                case SelectCardReason.FlipCard:
                    hint = "Click below to show the fear cards, then click a card to flip it.";
                    break;
            }

            return hint;
        }

        /// <summary>
        /// Intends the activation with the card of the supplied view; allowProceed is true only for
        /// a non-exclusive activation.
        /// </summary>
        public void ActivateOnFullCardView(SelectCardActivation activation, CardView view)
        {
            view.ActivateForSelectCard(activation, delegate ()
            {
                IntendActivation(activation, !activation.IsExclusive, view.Card);
            });
        }
    }
}
