/*
 * Holds a spot on a land where piece views sit, split into slots, and routes each piece to a slot.
 * Island pieces go by damage taken, presence goes by its owner's index among the game's spirits,
 * and all others go to the first slot. Views can be created here or moved in from elsewhere.
 * UpdatePieceView reparents a view when its piece now maps to a different slot and refreshes both
 * slots' count labels.
 */
using DG.Tweening;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class Placement : MonoBehaviour
    {

        public PlacementSlot[] Slots;

        public void FixRotation()
        {
            foreach (PlacementSlot slot in Slots)
            {
                slot.FixRotation();
            }
        }

        /// <summary>
        /// Creates the view inside the slot picked for the piece.
        /// </summary>
        public PieceView AddPieceView(PieceController piece, bool updateCountLabel)
        {
            return GetSlotForPiece(piece).AddPieceView(piece, updateCountLabel);
        }

        public void AddPieceView(PieceView view, bool updateCountLabels)
        {
            PlacementSlot slot = GetSlotForPiece(view.Piece);
            // Without any slot, the view is parented directly to this placement.
            if (slot != null)
                slot.AddPieceView(view, updateCountLabels);
            else
                view.transform.SetParent(this.transform);
        }

        /// <summary>
        /// Returns null only when there are no slots. Damage 2 with three slots picks Slots[2].
        /// Damage 3 with three slots logs a warning, pauses the editor through Debug.Break and
        /// keeps Slots[0]. Presence is checked last, so the owner index replaces any damage choice.
        /// </summary>
        PlacementSlot GetSlotForPiece(PieceController piece)
        {
            PlacementSlot slot = null;
            if (Slots.Length > 0)
            {
                slot = Slots[0];
                if (piece is IslandPieceController islandPiece &&
                    islandPiece.DamageTaken > 0)
                {
                    if (islandPiece.DamageTaken < Slots.Length)
                    {
                        slot = Slots[islandPiece.DamageTaken];
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Piece {0} has damage {1} and there is no slot for it!", islandPiece.Identifier, islandPiece.DamageTaken), this);
                        Debug.Break();
                    }
                }
                if (piece is PresenceController presence)
                {
                    // IndexOf yields a nullable index here. .Value requires the owner spirit to be
                    // in the list, and the index must be below Slots.Length; the second spirit
                    // uses Slots[1].
                    int index = presence.GameController.SpiritControllers
                        .IndexOf(presence.OwnerSpiritController)
                        .Value;
                    slot = Slots[index];
                }
            }
            return slot;
        }

        public void UpdatePieceView(PieceView view, bool animated)
        {
            if (Slots.Length > 0)
            {
                // The current slot is found from the view's parents before any reparenting.
                PlacementSlot oldSlot = view.GetComponentInParent<PlacementSlot>();
                PlacementSlot newSlot = GetSlotForPiece(view.Piece);
                if (oldSlot != newSlot)
                {
                    view.transform.SetParent(newSlot.PieceContainer);
                    // Animated moves tween to the new slot's origin over 0.3 seconds; otherwise
                    // the view snaps there at once.
                    if (animated)
                        view.transform.DOLocalMove(Vector3.zero, 0.3f);
                    else
                        view.transform.localPosition = Vector3.zero;

                    // Both labels are recounted from child counts after the reparent, so the old
                    // slot drops this view and the new slot gains it.
                    oldSlot.UpdateCountLabel();
                    newSlot.UpdateCountLabel();
                }
            }

        }
    }
}
