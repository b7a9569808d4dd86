/*
 * Shows card flips in two stages around the engine's flip. Before the flip, it may show a state
 * panel message and wait for the panel. For a Fear card in the earned-fear location, this happens
 * only if a fear card was already resolved in the current state; for a Blight card it always
 * happens. After the flip, Invader cards are turned face up in their location, then shown in the
 * inspector. Fear cards flipped while resolving get a full-card reveal and an inspector update.
 * Blight cards are flipped on the HUD, and any other card only logs a warning.
 */
using System.Collections;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class FlipCardActionView : GameActionView
    {
        public override bool ImplementsWillPerformAction => true;

        public override IEnumerator WillPerformAction(Engine.Controller.GameAction action)
        {
            Engine.Controller.FlipCardAction flip = action as Engine.Controller.FlipCardAction;
            Engine.Controller.CardController card = flip.CardBeingFlipped;
            string text = null;
            string header = null;
            string footer = null;
            string stackAlias = "PhaseInvader";
            if (card is FearCardController && card.OwnerLocationController == action.GameController.FearEarned)
            {
                // The message appears only if the journal already holds a resolved-fear-card entry
                // for this state. A flip with no such entry shows no panel.
                if (action.GameController.Journal.FindJournalEntriesThisState<ResolveFearCardJournalEntry>(e => true).Any())
                {
                    text = "The effects of fear continue to be felt by the Invaders...";
                    header = "Invader Phase";
                    footer = "(click to flip Fear card)";
                }
            }
            else if (card is BlightCardController)
            {
                text = "The once-healthy island has become blighted...";
                header = "Blight";
                footer = "(click to flip Blight card)";
            }
            // Text stays null for cards that match neither case, so nothing is shown and the
            // coroutine ends at once.
            if (text != null)
            {
                GameViewController.StatePanel.Prepare();
                yield return StartCoroutine(GameViewController.StatePanel.Show(text, header, footer, true, stackAlias));
            }
            yield break;
        }

        public override bool ImplementsDidPerformAction => true;

        public override IEnumerator DidPerformAction(Engine.Controller.GameAction action)
        {
            Engine.Controller.FlipCardAction flip = action as Engine.Controller.FlipCardAction;
            Engine.Controller.CardController card = flip.CardBeingFlipped;
            if (card is InvaderCardController invaderCard)
            {
                LocationView locationView = GameViewController.FindLocationView(flip.CardBeingFlipped.OwnerLocationController);
                var cardView = locationView.FindCardView(flip.CardBeingFlipped);
                yield return StartCoroutine(locationView.FlipCardView(cardView, CardViewFactory.CardViewType.SmallCardFront, true));
                // The null-conditional access means that a missing state controller simply skips
                // the starting-explore panel.
                if (action.GameController.StateController?.StateType == StateType.InvadersStartingAction)
                {
                    GameViewController.StatePanel.Prepare();
                    yield return StartCoroutine(GameViewController.StatePanel.ShowForStartingExplore(invaderCard));
                }
                yield return StartCoroutine(HUDView.FlipCardInInspector(flip.CardBeingFlipped));
            }
            else if (card is FearCardController fearCard)
            {
                if (flip.SourceGameAction is Engine.Controller.ResolveFearCardAction)
                {
                    Debug.Log("Flipping for resolve!");
                    // The reveal grows a temporary full card out of a small card back in the
                    // earned-fear HUD area. The small card starts offset 90 units down at 0.58
                    // scale, and the full card shrinks back into the same area afterwards.
                    yield return StartCoroutine(AnimateShowingTemporaryFullCardFromSmallCard(card, CardViewFactory.CardViewType.SmallCardBack, HUDView.EarnedFearView, HUDView.EarnedFearView, Vector3.down * 90f, 0.58f));
                }
                yield return StartCoroutine(HUDView.FlipCardInInspector(flip.CardBeingFlipped));
            }
            else if (card is BlightCardController blightCard)
            {
                yield return StartCoroutine(HUDView.FlipBlightCard(blightCard));
            }
            else
            {
                Debug.LogWarning("Unhandled FlipCardAction: " + action);
            }
            yield break;
        }
    }
}
