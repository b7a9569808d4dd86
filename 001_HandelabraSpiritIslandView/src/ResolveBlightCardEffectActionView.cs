/*
 * Before a blight card's effect resolves, shows that card in the temporary full card panel and
 * passes the inverse of its flipped flag. It then keeps a dimmer up for the blight display
 * duration and hides the card. The action goes ahead only after the whole sequence finishes.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class ResolveBlightCardEffectActionView : GameActionView
    {
        public override bool ImplementsWillPerformAction { get { return true; } }
        public override IEnumerator WillPerformAction(GameAction action)
        {
            ResolveBlightCardEffectAction effectAction = action as ResolveBlightCardEffectAction;
            BlightCardController blightCardController = effectAction.BlightCardBeingResolved;

            TemporaryFullCardPanel.ShowSingleFullCard(blightCardController, !blightCardController.IsFlipped);

            // Show dimmer
            yield return StartCoroutine(DimmingPanel.ShowForDuration(GameConstants.BlightCardDisplayDuration));

            TemporaryFullCardPanel.HideCard();
        }
    }
}
