/*
 * Builds and drives a spirit's presence panel. Configure lays out one grid row group per presence
 * track from the spirit's track node controllers, sizes the track images and background to fit,
 * and lists out-of-game presence in a separate grid. During a move-presence activation the panel
 * stores one handler per activation, enables the matching presence views and may offer a
 * reposition toggle. Deactivation removes the handler, and the panel hides once no move for that
 * spirit remains. TransferActivations hands every stored activation to another PresencePanel, with
 * show/hide animation muted on both panels.
 */
using DG;
using DG.Tweening;
using Handelabra;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Extends SpiritSubPanel, so Configure must run before UpdateDestroyedPresence, which reads
    /// the _spirit that Configure stores.
    /// </summary>
    public class PresencePanel : SpiritSubPanel
    {
        [SerializeField] public RectTransform Background;
        [SerializeField] public GridLayoutGroup Grid;
        [SerializeField] public PresenceTrackNodeView PresenceTrackNodeViewPrefab;
        [SerializeField] public Image[] TrackImages;
        [SerializeField] public SpriteAtlas SupportAtlas;
        [SerializeField] public GridLayoutGroup DestroyedGrid;
        [SerializeField] public PresenceView PresenceViewPrefab;
        [SerializeField] public bool AdjustBackgroundSize;
        [SerializeField] public Button RepositionButton;
        [SerializeField] public TextMeshProUGUI RepositionButtonLabel;

        /// <summary>
        /// Keyed by activation, so each move-presence activation has at most one handler here;
        /// RepositionClicked walks the values and TransferActivations hands each key to another
        /// panel.
        /// </summary>
        [NonSerialized]
        Dictionary<MovePresenceActivation, ActivationHandler<MovePresenceActivation, MovePresenceActivationView, PresenceController, LocationController>> _movePresenceActivationHandlers = new Dictionary<MovePresenceActivation, ActivationHandler<MovePresenceActivation, MovePresenceActivationView, PresenceController, LocationController>>();

        public override void Configure(SpiritController spirit)
        {
            base.Configure(spirit);

            name = spirit.ShortTitle + " Presence Panel";
            // The grid is emptied before the loop, so each Configure lays the node views out from
            // scratch.
            Grid.transform.DestroyAllChildren();
            var numToAdd = 0;
            var trackIndex = 0;
            // Starts at the current background width, so the background can only grow later and
            // never shrink.
            var largestX = Background.sizeDelta.x;
            foreach (var node in spirit.PresenceTrackNodeControllers)
            {
                var nodeView = Instantiate(PresenceTrackNodeViewPrefab, Grid.transform);
                nodeView.name = node.Identifier;
                nodeView.Configure(node);
                numToAdd++;

                // A node with null or empty NextNodes ends a track; numToAdd counts only that
                // track's nodes because it resets to zero after each track.
                if (!(node.NextNodes?.Any() ?? false))
                {
                    // On the last node, increase numToAdd until we fill a row.
                    if (TrackImages != null)
                    {
                        var image = TrackImages[trackIndex];
                        // The track image width is the padding plus the cells plus the gaps
                        // between them: with padding 10 and 10, cell width 50, spacing 5 and four
                        // nodes, x = 20 + 200 + 15 = 235.
                        float x = Grid.padding.left + Grid.padding.right;
                        x += numToAdd * Grid.cellSize.x;
                        x += (numToAdd - 1) * Grid.spacing.x;
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
                        if (x > largestX)
                            largestX = x;
                    }
                    // Empty RectTransform objects pad the row up to constraintCount cells so the
                    // next track starts on a fresh row; a 3-node track with a constraint count of
                    // 5 gets 2 fillers, while a track at or over the count gets none.
                    while (numToAdd < Grid.constraintCount)
                    {
                        var dummy = new GameObject("Dummy", new Type[] { typeof(RectTransform) }) { transform = { parent = Grid.transform } };
                        numToAdd++;
                    }

                    numToAdd = 0;
                    trackIndex++;
                }
            }

            // Only widens the background, and only when the panel opts in through
            // AdjustBackgroundSize.
            if (AdjustBackgroundSize && largestX > Background.sizeDelta.x)
            {
                Background.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, largestX);
            }

            if (TrackImages != null && SupportAtlas != null)
            {
                // One sprite, looked up by the spirit's Identifier, is applied to every track
                // image.
                var sprite = SupportAtlas.GetSprite("Track-" + spirit.Identifier);
                foreach (var trackImage in TrackImages)
                {
                    trackImage.sprite = sprite;
                }
            }

            UpdateDestroyedPresence();
        }

        public PresenceView FindPresenceView(PresenceController presence)
        {
            // Searches every descendant PresenceView, in track nodes and the destroyed grid alike,
            // comparing Piece with ==. Returns null when nothing matches, and this
            // GetComponentsInChildren overload skips inactive views.
            return GetComponentsInChildren<PresenceView>().FirstOrDefault(p => p.Piece == presence);
        }

        public void UpdateDestroyedPresence()
        {
            // Rebuilds the destroyed grid with one view per presence controller in the spirit's
            // OutOfGame, so calling it again after a change does not duplicate views.
            DestroyedGrid.transform.DestroyAllChildren();
            foreach (var presence in _spirit.OutOfGame.AllPresenceControllers)
            {
                Instantiate(PresenceViewPrefab, DestroyedGrid.transform).Configure(presence, true);
            }
        } 
        #region Activations

        public void ActivateForMovePresence(MovePresenceActivation activation, MovePresenceActivationView activationView, string restrictedChoice, Action<PresenceController, LocationController> completionHandler)
        {
            var handler = new ActivationHandler<MovePresenceActivation, MovePresenceActivationView, PresenceController, LocationController>(activation, activationView, completionHandler);
            // Indexer assignment replaces any handler already stored for the same activation
            // instead of throwing.
            _movePresenceActivationHandlers[activation] = handler;

            // Show the panel when moving presence, or minimize it if a sister panel is already open.
            if (CanShow())
                Show(true);
            else
                Minimize();
                
            
            
            foreach (var presence in activation.PresenceChoices)
            {
                // A null restrictedChoice enables every presence choice; otherwise only the choice
                // whose Identifier matches is enabled, and choices with no view in this panel are
                // skipped.
                if (restrictedChoice == null || restrictedChoice == presence.Identifier)
                {
                    var view = FindPresenceView(presence);
                    if (view != null)
                        view.ActivateForMovePresence(activation, activationView, completionHandler);
                }
            }

            // The label is reset here because RepositionClicked may have left it showing the other
            // state.
            RepositionButtonLabel.text = "Reposition on Island";
            // The reposition toggle appears only if the view can use the activation, at least one
            // choice has an OwnerLandController, and no choice is restricted.
            RepositionButton.gameObject.SetActive(activation.CanBeUsedByView && activation.PresenceChoices.Any(p => p.OwnerLandController != null) && restrictedChoice == null);
        }

        public void UpdateDisplayForMovePresence(MovePresenceActivation activation, MovePresenceActivationView activationView, string restrictedChoice, Action<PresenceController, LocationController> completionHandler)
        {
            // Unlike activation, every presence view in the panel receives the call along with
            // restrictedChoice, and any filtering is left to the view.
            foreach (PresenceView view in GetComponentsInChildren<PresenceView>())
            {
                view.UpdateDisplayForMovePresence(activation, activationView, restrictedChoice, completionHandler);
            }

            // Button visibility is recomputed with the same rule as in ActivateForMovePresence.
            RepositionButton.gameObject.SetActive(activation.CanBeUsedByView && activation.PresenceChoices.Any(p => p.OwnerLandController != null) && restrictedChoice == null);
        }

        public void DeactivateForMovePresence(MovePresenceActivation activation)
        {
            // Removing the handler first keeps RepositionClicked and TransferActivations from
            // seeing this activation again.
            _movePresenceActivationHandlers.Remove(activation);



            foreach (var presence in activation.PresenceChoices)
            {
                var view = FindPresenceView(presence);
                if (view != null)
                    view.DeactivateForMovePresence(activation);
            }

            // The panel stays open while GameController.Activations still holds any
            // MovePresenceActivation for the same SpiritMovingPresence. Only when none does is it
            // hidden and the restore button turned off, so a minimized panel offers no restore.
            if (!activation.GameController.Activations.Any(a => a is MovePresenceActivation move && move.SpiritMovingPresence == activation.SpiritMovingPresence))
            {
                Show(false);
                if (RestoreButton != null)
                    RestoreButton.gameObject.SetActive(false);
            }
        }

        public void RepositionClicked()
        {
            // Toggle moving presence on the board for each activation.
            var result = false;
            // Every handler's view toggles, but result keeps only the last handler's return value;
            // with no handlers it stays false and the label reads Reposition on Island.
            foreach (var handler in _movePresenceActivationHandlers.Values)
            {
                result = handler.ActivationView.ToggleMovingPresenceOnBoard(handler.Activation);
            }
            RepositionButtonLabel.text = result ? "Place from Panel" : "Reposition on Island";
        }
        #endregion Activations

        public void TransferActivations(PresencePanel toOtherView)
        {
            // With AnimateShowHide off on both panels, every Show made during the transfer,
            // including those inside Activate and Deactivate, switches visibility at once.
            AnimateShowHide = false;
            toOtherView.AnimateShowHide = false;
            var transferredActivations = false;

            // Keys are copied with ToList because DeactivateForMovePresence removes entries, and
            // changing a Dictionary while enumerating it throws.
            foreach (var activation in _movePresenceActivationHandlers.Keys.ToList())
            {
                var button = _movePresenceActivationHandlers[activation];
                // The target panel is activated before this one deactivates, always unrestricted
                // because null is passed, and it reuses the stored view and completion handler.
                toOtherView.ActivateForMovePresence(activation, button.ActivationView, null, button.CompletionHandler2);
                DeactivateForMovePresence(activation);

                transferredActivations = true;
            }

            // Final visibility is set explicitly here: this panel hides and the target shows,
            // overriding whatever the per-activation calls left.
            if (transferredActivations)
            {
                Show(false);
                toOtherView.Show(true);
            }
            // Both flags are set back to true whatever their earlier values were.
            AnimateShowHide = true;
            toOtherView.AnimateShowHide = true;
        }
    }
}
