/*
 * Animates one piece moving between locations and, once the animation has finished, refreshes the
 * land views at both ends.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class MovePieceActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction
        {
            get
            {
                return true;
            }
        }
        public override IEnumerator DidPerformAction(GameAction action)
        {
            MovePieceAction move = action as MovePieceAction;

            yield return StartCoroutine(AnimateMovingPiece(move, move.PieceBeingMoved, move.FromLocationController, move.ToLocationController));

            // Both ends are refreshed only after the move animation has returned.
            UpdateLandViewIfNecessary(move.FromLocationController);
            UpdateLandViewIfNecessary(move.ToLocationController);
        }
    }
}
