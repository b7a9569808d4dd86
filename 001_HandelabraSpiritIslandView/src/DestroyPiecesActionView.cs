/*
 * After the engine destroys pieces, plays each piece's destruction animation in turn and waits for
 * it before handling the next piece. Each piece's view is then removed from its land and
 * destroyed, and the slot that held it refreshes its count. For presence pieces, the land's other
 * piece views and its defend indicator are also refreshed. Pieces with no view only log a warning,
 * and the whole action is passed to the social helper at the end.
 */
using System.Collections;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class DestroyPiecesActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction => true;

        public override IEnumerator DidPerformAction(Engine.Controller.GameAction action)
        {
            Engine.Controller.DestroyPiecesAction destroy = action as Engine.Controller.DestroyPiecesAction;
            foreach (var piece in destroy.PiecesBeingDestroyed)
            {
                var view = IslandView.FindPieceView(piece);
                if (view != null)
                {
                    if (piece.IsPresence)
                    {
                        EffectsHelper.PlayEffect("Presence-Destroy");
                    }
                    yield return StartCoroutine(view.AnimateDestruction());
                    var landView = view.FindLandView();
                    landView.RemovePieceView(view);
                    // The slot is looked up before SetParent(null), because detaching cuts the
                    // view out of the hierarchy at once. Destroy only takes effect later in the
                    // frame, so without the detach the slot's count could still include the view.
                    var slot = view.GetComponentInParent<PlacementSlot>();
                    view.transform.SetParent(null);
                    Destroy(view.gameObject);
                    if (slot != null)
                    {
                        slot.UpdateCountLabel();
                    }
                    if (piece is PresenceController)
                    {
                        landView.UpdateAllPieceViews();
                        landView.UpdateDefendIndicator();
                    }
                }
                else
                {
                    Debug.LogWarning("DestroyPiecesActionView could not find piece view for " + piece.Identifier);
                }
            }
            SISocialHelper.CheckDestroyPiecesAction(destroy);
        }
    }
}
