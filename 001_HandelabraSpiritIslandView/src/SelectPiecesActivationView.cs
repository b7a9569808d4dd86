/*
 * Lets the player pick several pieces for one activation. Picks are tracked per activation and
 * submitted either automatically once the count is complete or through the Finished button.
 * Activate stores a fresh state before calling the base class, gives each offered piece view a
 * toggle callback, and wires up the button. Deactivate disables the views, clears the button's
 * listeners and drops the state. UpdateFinishButton, ToggleSelectingPiece and IntendIfReady all
 * read the state from _states, so they need an entry created by Activate and not yet removed by
 * Deactivate.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Handelabra.SpiritIsland.View
{
    public class SelectPiecesActivationView : ActivationView
    {
        /// <summary>
        /// Holds the picks for each activation. An entry exists only from Activate until
        /// Deactivate, and Unity does not serialize this field.
        /// </summary>
        [NonSerialized]
        private Dictionary<SelectPiecesActivation, SelectPiecesActivationState> _states = new Dictionary<SelectPiecesActivation, SelectPiecesActivationState>();

        public ActivationButton FinishedButton;

        public override void Activate(Activation activation, bool allowProceed)
        {
            var sp = activation as SelectPiecesActivation;
            // A new empty state replaces any earlier one for this activation. It is stored before
            // the base call, so every later lookup in _states finds it.
            var state = new SelectPiecesActivationState();
            _states[sp] = state;
            base.Activate(activation, allowProceed);

            Debug.Log($"SelectPiecesActivationView.Activate, optional: {sp.IsOptional}");

            foreach (var piece in sp.PieceChoices)
            {
                var view = IslandView.FindPieceView(piece);
                if (view != null)
                {
                    view.ActivateForSelectPieces(sp, () =>
                    {
                        ToggleSelectingPiece(view, sp);
                        IntendIfReady(sp, allowProceed);
                    });
                }
                else
                {
                    Debug.LogWarning($"SelectPiecesActivationView could not find piece: {piece} location: {piece.OwnerLocationController}");
                    Debug.Break();
                }
            }

            UpdateFinishButton(sp);
            // The handler removes itself and all other listeners before submitting the current
            // picks, so further clicks no longer reach it.
            FinishedButton.Button.onClick.AddListener(delegate ()
            {
                FinishedButton.Button.onClick.RemoveAllListeners();
                IntendActivation(sp, allowProceed, state.SelectedPieces.ToArray());
            });
        }

        public override bool Deactivate(Activation activation)
        {
            var oldCanBeUsedByView = base.Deactivate(activation);

            var sp = activation as SelectPiecesActivation;
            foreach (var piece in sp.PieceChoices)
            {
                var view = IslandView.FindPieceView(piece);
                if (view != null)
                {
                    view.DeactivateForSelectPieces(sp);
                }
            }

            UpdateFinishButton(sp);

            FinishedButton.Button.onClick.RemoveAllListeners();
            _states.Remove(sp);

            return oldCanBeUsedByView;
        }

        private void UpdateFinishButton(SelectPiecesActivation sp)
        {
            var state = _states[sp];
            // The button shows only when the player may stop early. A null minimum counts as 0 and
            // a null maximum as no limit, so if both are equal the button is hidden.
            var isOptional = (sp.CanBeUsedByView && sp.MinNumberOfPieces.GetValueOrDefault() < sp.MaxNumberOfPieces.GetValueOrDefault(int.MaxValue));
            FinishedButton.gameObject.SetActive(isOptional);
            if (isOptional)
            {
                bool isEnabled = true;
                // Inside an optional range, the button is interactable only while the count lies
                // within the bounds. For example, with a minimum of 1 and a maximum of 3, it is
                // disabled at 0 picks.
                if (sp.MinNumberOfPieces != null && state.SelectedPieces.Count < sp.MinNumberOfPieces)
                {
                    isEnabled = false;
                }
                if (sp.MaxNumberOfPieces != null && state.SelectedPieces.Count > sp.MaxNumberOfPieces)
                {
                    isEnabled = false;
                }
                FinishedButton.Button.interactable = isEnabled;
            }

            var pieceText = GetPieceText(sp.PieceChoices, useA: false);
            // The label shows the current count, for example "Move 2" followed by the piece
            // wording, and then has its templates replaced.
            var text = $"Move {state.SelectedPieces.Count} {pieceText}";
            FinishedButton.Label.text = TextHelper.ReplaceTemplates(text);
        }

        private void ToggleSelectingPiece(PieceView pieceView, SelectPiecesActivation sp)
        {
            var state = _states[sp];
            // Clicking toggles membership. A newly picked piece is marked selected and its view is
            // deactivated for this activation; unpicking only clears the selected mark.
            if (state.SelectedPieces.Contains(pieceView.Piece))
            {
                state.SelectedPieces.Remove(pieceView.Piece);
                pieceView.SetSelected(false, null);
            }
            else
            {
                state.SelectedPieces.Add(pieceView.Piece);
                pieceView.SetSelected(true, null);
                pieceView.DeactivateForSelectPieces(sp);
            }
        }

        private void IntendIfReady(SelectPiecesActivation sp, bool allowProceed)
        {
            var state = _states[sp];
            var enoughChosen = false;
            // Automatic submission needs the minimum to be met and the count to equal the
            // available total, capped by the maximum. With 5 choices and a maximum of 3, the third
            // pick submits; with no maximum, every choice must be picked.
            if (sp.MinNumberOfPieces == null || state.SelectedPieces.Count >= sp.MinNumberOfPieces)
            {
                var availableCount = sp.PieceChoices.Count();
                if (sp.MaxNumberOfPieces != null)
                {
                    availableCount = Math.Min(sp.MaxNumberOfPieces.Value, availableCount);
                }
                if (state.SelectedPieces.Count == availableCount)
                {
                    enoughChosen = true;
                }
            }
            if (enoughChosen)
            {
                IntendActivation(sp, allowProceed, state.SelectedPieces.ToArray());
            }
            // The button is refreshed after every toggle, whether or not the picks were submitted.
            UpdateFinishButton(sp);
        }

        protected override string GetHintText(Activation activation)
        {
            var sp = activation as SelectPiecesActivation;

            var pieceText = GetPieceText(sp.PieceChoices, useA: false);
            return $"Click {pieceText} to move it.";
        }

        private class SelectPiecesActivationState
        {
            [NonSerialized]
            public HashSet<PieceController> SelectedPieces = new HashSet<PieceController>();
        }
    }
}
