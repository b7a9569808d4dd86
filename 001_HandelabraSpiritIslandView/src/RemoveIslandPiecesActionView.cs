/*
 * Clears the views of the island pieces the action removes. Each piece that has a view slides back
 * by half a unit over one second, and only after that wait is it dropped from its land, detached
 * and destroyed, and its slot's count label refreshed. Pieces are handled in turn, so three pieces
 * take about three seconds. Pieces with no view are skipped without a warning.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class RemoveIslandPiecesActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction { get { return true; } }
        public override IEnumerator DidPerformAction(GameAction action)
        {
            RemoveIslandPiecesAction removeIslandPiecesAction = action as RemoveIslandPiecesAction;

            foreach (PieceController piece in removeIslandPiecesAction.IslandPiecesBeingRemoved)
            {
                PieceView pieceView = IslandView.FindPieceView(piece);
                if(pieceView != null)
                {
                    LandView landView = pieceView.GetComponentInParent<LandView>();

                    float duration = 1.0f;

                    // Move Piece
                    pieceView.transform.DOBlendableLocalMoveBy(Vector3.back * 0.5f, duration, false);

                    // Wait
                    yield return new WaitForSeconds(duration);

                    // Placement slot
                    PlacementSlot parentSlot = pieceView.GetComponentInParent<PlacementSlot>();

                    // Remove view
                    landView.RemovePieceView(pieceView);
                    pieceView.transform.SetParent(null);
                    Destroy(pieceView.gameObject);

                    if (parentSlot != null)
                    {
                        parentSlot.UpdateCountLabel();
                    }
                }
            }

            yield return null;
        }
    }
}
