/*
 * After cards are revealed, activates the revealed cards area and looks up the view of the
 * location the cards held before the reveal. It then runs the area's animated reveal of those
 * cards for the revealing spirit, and waits until the animation finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class RevealCardsActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction { get { return true; } }
        public override IEnumerator DidPerformAction(GameAction action)
        {
            RevealCardsAction revealCardsAction = action as RevealCardsAction;

            Debug.Log("RevealCardsActionView: location = " + revealCardsAction.LocationBeforeBeingRevealed);
            RevealedCardsArea.gameObject.SetActive(true);

            LocationView locationView = GameViewController.FindLocationView(revealCardsAction.LocationBeforeBeingRevealed);
            yield return StartCoroutine(RevealedCardsArea.RevealCardsAnimated(revealCardsAction.CardsBeingRevealed,
                revealCardsAction.SpiritRevealingCards, locationView));
        }
    }
}
