/*
 * Before a fear card resolves, plays an animation only when the card is flipped. A temporary full
 * card is shown from a small card back, with the HUD's earned-fear view given as both view
 * arguments and the offset and factor shown. An unflipped card passes straight through with no
 * animation.
 */
using System.Collections;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class ResolveFearCardActionView : GameActionView
    {
        public override bool ImplementsWillPerformAction { get { return true; } }
        public override IEnumerator WillPerformAction(GameAction action)
        {
            ResolveFearCardAction effectAction = action as ResolveFearCardAction;
            FearCardController fearCardController = effectAction.FearCardBeingResolved;

            if(fearCardController.IsFlipped)
            {
                yield return StartCoroutine(AnimateShowingTemporaryFullCardFromSmallCard(fearCardController,
                    CardViewFactory.CardViewType.SmallCardBack, 
                    HUDView.EarnedFearView, 
                    HUDView.EarnedFearView, 
                    Vector3.down * 90.0f, 
                    0.58f));
            }
        }
    }
}
