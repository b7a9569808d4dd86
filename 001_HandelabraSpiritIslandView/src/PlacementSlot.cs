/*
 * Groups piece views under one container and keeps a count label that shows only when more than
 * one view is present. The label is either recounted from the container's children or nudged by
 * adjustments. A running total of adjustments marked as coming from activations lets later
 * non-activation adjustments be absorbed rather than applied a second time.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class PlacementSlot : MonoBehaviour
    {

        public RectTransform PieceContainer;

        public TextMeshProUGUI CountLabel;

        /// <summary>
        /// Net adjustment applied on behalf of activations since the last recount; UpdateCountLabel
        /// resets it to 0.
        /// </summary>
        int _adjustmentsFromActivations;

        public void FixRotation()
        {
            transform.rotation = Quaternion.identity;
        }

        public PieceView AddPieceView(PieceController piece, bool updateCountLabel)
        {
            // Always builds the 2D variant of the piece view.
            PieceView view = PieceViewFactory.CreatePieceView(piece, PieceContainer, false);
            if (updateCountLabel)
                UpdateCountLabel();
            return view;
        }

        public void AddPieceView(PieceView view, bool updateCountLabels)
        {
            // Looked up before reparenting, so this is the slot the view is leaving, whose label
            // is refreshed too.
            PlacementSlot oldSlot = view.GetComponentInParent<PlacementSlot>();
            view.transform.SetParent(PieceContainer);
            if (updateCountLabels)
            {
                if (oldSlot != null)
                    oldSlot.UpdateCountLabel();
                UpdateCountLabel();
            }
        }

        public void UpdateCountLabel()
        {
            int count = PieceContainer.childCount;
            CountLabel.text = count.ToString();
            CountLabel.gameObject.SetActive(count > 1);
            _adjustmentsFromActivations = 0;
        }

        public void AdjustCountLabel(int adjustment, bool isFromActivation)
        {
            bool doAdjustment = true;

            if (isFromActivation)
            {
                _adjustmentsFromActivations += adjustment;
            }
            else if (_adjustmentsFromActivations != 0)
            {
                _adjustmentsFromActivations -= adjustment;
                doAdjustment = false;
            }

            if (doAdjustment)
            {
                // The returned number is the label's new total, used to hide the label at 1 or
                // below.
                int total = CountLabel.AdjustNumber(adjustment);
                CountLabel.gameObject.SetActive(total > 1);
            }
        }

    }
}
