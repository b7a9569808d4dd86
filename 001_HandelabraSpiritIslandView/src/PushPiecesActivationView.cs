/*
 * Lets the player push pieces in two clicks: first an eligible piece, then a destination land,
 * which toggles that piece's selection toward the land. Per-activation state lives in _states from
 * Activate until Deactivate and holds the piece awaiting a land and the chosen piece-to-land map.
 * After each land click the activation is intended automatically once the selection reaches the
 * most that can be pushed. Otherwise a Finish button, shown only when the count is a range,
 * submits the current map.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class PushPiecesActivationView : ActivationView
    {
        /// <summary>
        /// Entries are keyed by activation, so each push activation keeps its own selection. The
        /// helpers index this dictionary directly and throw KeyNotFoundException for an activation
        /// with no entry.
        /// </summary>
        [NonSerialized]
        private Dictionary<PushPiecesActivation, PushActivationState> _states = new Dictionary<PushPiecesActivation, PushActivationState>();

        private class PushActivationState
        {
            [NonSerialized]
            public PieceController ClickedPiece = null;
            [NonSerialized]
            public Dictionary<PieceController, LocationController> SelectedPieces = new Dictionary<PieceController, LocationController>();
        }

        public ActivationButton FinishedButton;

        public override void Activate(Activation activation, bool allowProceed)
        {
            PushPiecesActivation push = activation as PushPiecesActivation;

            var state = new PushActivationState();
            // The state is stored before base.Activate runs, so it is present for any lookup
            // during that call.
            _states[push] = state;

            base.Activate(activation, allowProceed);

            Debug.Log(string.Format("Push min: {0} max: {1}",
                push.MinNumberOfPiecesToPush, push.MaxNumberOfPiecesToPush));

            // A null restriction list means no restriction; otherwise only pieces whose identifier
            // is listed are offered. A non-null restricted destination limits the lands to that
            // one identifier.
            var restrictedChoices = GetRestrictedChoiceList(push);
            var restrictedDestination = GetRestrictedDestination(push);
            foreach (PieceController piece in push.PieceChoices)
            {
                if (restrictedChoices == null || restrictedChoices.Contains(piece.Identifier))
                {
                    PieceView pieceView = IslandView.FindPieceView(piece);
                    if (pieceView != null)
                    {
                        Debug.Log("Push piece: " + piece.Identifier, pieceView);
                        Debug.Log("Can go to: " + push.PushDestinationChoices.ToRecursiveString(", "));
                        
                        // A piece click makes this piece the pending one and activates every
                        // allowed land with its own callback. Clicking another piece first makes
                        // that piece pending and calls ActivateForPushPieces on the lands again.
                        pieceView.ActivateForPushPieces(push, delegate ()
                        {
                            state.ClickedPiece = piece;
                            UpdateHint(activation);

                            foreach (LandController dest in push.PushDestinationChoices)
                            {
                                if (restrictedDestination == null || dest.Identifier == restrictedDestination)
                                {
                                    IslandView.FindLandView(dest).ActivateForPushPieces(push, delegate ()
                                    {
                                        // If the piece is already selected it is deselected,
                                        // whichever land was clicked; otherwise it is selected
                                        // toward this land.
                                        TogglePushingPiece(push, pieceView, dest);

                                        // All destination lands are deactivated after one land
                                        // click, so each land click uses up one piece click.
                                        foreach (LandController land2 in push.PushDestinationChoices)
                                        {
                                            IslandView.FindLandView(land2).DeactivateForPushPieces(push);
                                        }

                                        state.ClickedPiece = null;
                                        UpdateHint(activation);

                                        IntendIfReady(push, allowProceed);
                                    });
                                }
                            }
                        });
                    }
                    else
                    {
                        Debug.LogWarning("Could not find piece view: " + piece.Identifier);
                        Debug.Break();
                    }
                }
            }

            FinishedButton.Label.text = "Finish Pushing";
            UpdateFinishButton(push);
            // The listener removes all listeners before intending, so a second click cannot intend
            // the activation twice. It submits whatever map is selected at that moment.
            FinishedButton.Button.onClick.AddListener(delegate ()
            {
                FinishedButton.Button.onClick.RemoveAllListeners();
                IntendActivation(push, allowProceed, state.SelectedPieces);
            });
        }

        public override bool Deactivate(Activation activation)
        {
            bool result = base.Deactivate(activation);

            PushPiecesActivation push = activation as PushPiecesActivation;

            foreach (PieceController piece in push.PieceChoices)
            {
                PieceView pieceView = IslandView.FindPieceView(piece);
                if (pieceView != null)
                {
                    pieceView.DeactivateForPushPieces(push);
                }
            }

            foreach (LandController land in push.PushDestinationChoices)
            {
                IslandView.FindLandView(land).DeactivateForPushPieces(push);
            }

            UpdateFinishButton(push);
            FinishedButton.Button.onClick.RemoveAllListeners();

            _states.Remove(push);
            return result;
        }

        private void UpdateFinishButton(PushPiecesActivation push)
        {
            var state = _states[push];
            var restrictedChoices = GetRestrictedChoiceList(push);
            // The button shows only when the view may use the activation, the count is a range (a
            // bound is null, or min is below max), and any restriction list allows "skip". With
            // min 2 and max 2 there is no button, and only IntendIfReady submits.
            bool showFinishButton = push.CanBeUsedByView &&
                (push.MinNumberOfPiecesToPush == null || push.MaxNumberOfPiecesToPush == null || push.MinNumberOfPiecesToPush < push.MaxNumberOfPiecesToPush) &&
                (restrictedChoices == null || restrictedChoices.Contains("skip"));
            FinishedButton.gameObject.SetActive(showFinishButton);
            if (showFinishButton)
            {
                // When shown, the button is enabled only while the count lies within min and max.
                // For example, with min 1 and max 3 it is disabled at 0 selected and enabled at 1
                // to 3.
                bool canFinish = true;
                if (push.MinNumberOfPiecesToPush != null && state.SelectedPieces.Count < push.MinNumberOfPiecesToPush && push.MinNumberOfPiecesToPush != null)
                {
                    Debug.Log("Not enough pieces pushed yet");
                    canFinish = false;
                }
                else if (push.MaxNumberOfPiecesToPush != null && state.SelectedPieces.Count > push.MaxNumberOfPiecesToPush && push.MaxNumberOfPiecesToPush != null)
                {
                    Debug.Log("Too many pieces pushed");
                    canFinish = false;
                }
                FinishedButton.Button.interactable = canFinish;
            }
        }

        private void TogglePushingPiece(PushPiecesActivation push, PieceView pieceView, LandController land)
        {
            var state = _states[push];
            // Re-clicking a selected piece removes it rather than calling Add again, which would
            // throw on the duplicate key.
            if (state.SelectedPieces.ContainsKey(pieceView.Piece))
            {
                state.SelectedPieces.Remove(pieceView.Piece);
                pieceView.SetSelected(false, land);
            }
            else
            {
                state.SelectedPieces.Add(pieceView.Piece, land);
                pieceView.SetSelected(true, land);
            }
        }

        private void IntendIfReady(PushPiecesActivation push, bool allowProceed)
        {
            // Intend activation if the selection is synced
            bool pushedEnough = false;
            var state = _states[push];
            int selectedCount = state.SelectedPieces.Count;
            // The target is the smaller of max and the number of pieces offered. With min 1, max 3
            // and 2 pieces, the activation is intended at the second selection. With no max, every
            // offered piece must be chosen. A count below the target waits for the Finish button.
            if (push.MinNumberOfPiecesToPush == null || selectedCount >= push.MinNumberOfPiecesToPush)
            {
                int maxCanBePushed = push.PieceChoices.Count();
                if (push.MaxNumberOfPiecesToPush != null)
                {
                    maxCanBePushed = Math.Min((int)push.MaxNumberOfPiecesToPush, maxCanBePushed);
                }
                if (selectedCount == maxCanBePushed)
                {
                    pushedEnough = true;
                }
            }

            if (pushedEnough)
            {
                IntendActivation(push, allowProceed, state.SelectedPieces);
            }

            // The button is refreshed even after intending, so its enabled state follows the new
            // count.
            UpdateFinishButton(push);
        }

        protected override string GetHintText(Activation activation)
        {
            var restrictedChoices = GetRestrictedChoiceList(activation);
            // All is true on an empty list, so an empty restriction also returns null. This check
            // runs before the _states lookup.
            if (restrictedChoices != null && restrictedChoices.All(c => c == "skip"))
            {
                // We only need it to show the button
                return null;
            }

            PushPiecesActivation push = activation as PushPiecesActivation;

            var state = _states[push];
            string hint;
            // While a land is awaited, the hint names the pending piece; otherwise it lists every
            // piece on offer.
            if (state.ClickedPiece != null)
            {
                string pieceText = GetPieceText(new[] { state.ClickedPiece }, true, true);
                hint = "Click a land to push " + pieceText + " there.";
            }
            else
            {
                string pieceList = GetPieceText(push.PieceChoices, false, true);
                hint = "Click " + pieceList + " to push it.";
            }

            return hint;
        }

        public override void ShowTutorialEffect(Activation activation, bool show)
        {
            base.ShowTutorialEffect(activation, show);

            // The Finish button gets the tutorial highlight alongside whatever the base view
            // shows.
            FinishedButton.ShowTutorialEffects(show);
        }
    }
}
