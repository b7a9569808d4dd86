/*
 * Plays out blight being removed from a land. It first refreshes the HUD's blight count, then
 * handles each piece the action moves, one at a time. For each piece it finds the view in that
 * land, waits for its removal animation, then detaches and destroys the view and refreshes the
 * count label of the slot that held it. A missing land view or piece view only logs a warning. The
 * action then goes to the social helper.
 */
using System.Collections;
using UnityEngine;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class RemoveBlightActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction { get { return true; } }
        public override IEnumerator DidPerformAction(GameAction action)
        {
            RemoveBlightAction removeBlightAction = action as RemoveBlightAction;

            // Update HUD
            HUDView.UpdateBlight(action.GameController.BlightCardController);

            // Update view
            LandView landView = IslandView.FindLandView(removeBlightAction.LandRemovingBlight);

            if(landView != null)
            {
                foreach (PieceController piece in removeBlightAction.PiecesBeingMoved)
                {
                    PieceView pieceView = landView.FindPieceView(piece);
                    if(pieceView != null)
                    {
                        // Placement slot
                        PlacementSlot parentSlot = pieceView.GetComponentInParent<PlacementSlot>();
                        Debug.Log("Slot: " + parentSlot);

                        // Animation
                        yield return StartCoroutine(pieceView.AnimateRemoval());

                        // Remove view
                        landView.RemovePieceView(pieceView);
                        // Detaching takes the piece out of the hierarchy at once, whereas Destroy
                        // only takes effect at the end of the frame.
                        pieceView.transform.SetParent(null);
                        Destroy(pieceView.gameObject);

                        if(parentSlot != null)
                        {
                            parentSlot.UpdateCountLabel();
                        }
                    }
                    else
                    {
                        Debug.LogWarning("RemoveBlightActionView could not find piece view: " + piece.Identifier);
                    }
                }
            }
            else
            {
                Debug.LogWarning("RemoveBlightActionView could not find land view: " + removeBlightAction.LandRemovingBlight.Identifier);
            }

            // Log Social
            SISocialHelper.CheckRemoveBlightAction(action as RemoveBlightAction);
        }
    }
}
