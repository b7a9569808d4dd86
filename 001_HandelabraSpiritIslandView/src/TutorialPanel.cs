/*
 * Shows queued tutorial popups one at a time, on either a modal panel or a non-modal panel that
 * slides into place, and blocks game input while a popup is waiting to be acknowledged.
 * EnqueuePopup fills in the popup's text templates and queues it. Update dequeues the head popup
 * when its panel is free. ShowPopup then configures and shows the panel, moves the camera, applies
 * highlights and allows activations. The click handlers hide the panel and mark the popup as
 * closed, and ClearPopups empties the queue and hides both panels.
 */
using DG.Tweening;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class TutorialPanel : BlockingPanel
    {
        public TutorialManager TutorialManager;
        public GameViewController GameViewController;
        public TutorialPopupView PopupPanel;
        public TutorialPopupView ModalPopupPanel;
        public Button HelpButton;
        public TMPro.TextMeshProUGUI DebugMomentLabel;
        public Vector2 DefaulPopupPosition;
        /// <summary>
        /// Popups are shown in the order they were enqueued. Only Update removes them, one per
        /// frame at most, and ClearPopups empties the queue.
        /// </summary>
        private Queue<TutorialPopup> _thingsToShow = new Queue<TutorialPopup>();
        /// <summary>
        /// Set by ShowPopup and cleared by the click handlers or ClearPopups. The click handlers
        /// dereference it, so they expect a popup to be showing.
        /// </summary>
        private TutorialPopup _showingPopup;

        private void Update()
        {
            int scenesLoaded = SceneManager.sceneCount;
            // A visible modal panel holds back every queued popup, including non-modal ones.
            // Nothing is shown while more than one scene is loaded.
            if (!ModalPopupPanel.isActiveAndEnabled && _thingsToShow.Any() && scenesLoaded == 1)
            {
                var popup = _thingsToShow.Peek();
                var panel = popup.IsModal ? ModalPopupPanel : PopupPanel;
                // Peek comes before Dequeue, so the head popup stays queued until its panel is
                // free. For example, a second non-modal popup waits while PopupPanel is still
                // active, and that includes its 0.3 second fade-out.
                if (!panel.isActiveAndEnabled)
                {
                    _thingsToShow.Dequeue();
                    ShowPopup(popup);
                }
            }
        }

        public void EnqueuePopup(TutorialPopup popup, string overrideText)
        {
            _thingsToShow.Enqueue(popup);
            // A non-null overrideText replaces both Text and PortraitText.
            popup.Text = TextHelper.ReplaceTemplates(overrideText ?? popup.Text, null, false, false);
            popup.PortraitText = TextHelper.ReplaceTemplates(overrideText ?? popup.PortraitText ?? popup.Text, null, false, false);
            // WillBeShown is set at enqueue time, not when the popup actually appears.
            popup.WillBeShown = true;
        }

        public void ClearPopups()
        {
            Debug.Log("TutorialPanel.ClearPopups");
            _thingsToShow.Clear();
            ModalPopupPanel.Hide(true);
            PopupPanel.Hide(true);
            _showingPopup = null;
        }

        private void ShowPopup(TutorialPopup popup)
        {
            var panel = popup.IsModal ? ModalPopupPanel : PopupPanel;
            panel.Configure(popup);
            _showingPopup = popup;

            if (!popup.IsModal)
            {
                // animate the pop-up sliding in
                Vector2 popupPosition = DefaulPopupPosition;
                // Only the vertical position can be overridden. X always comes from
                // DefaulPopupPosition.
                if (popup.Y is float y)
                {
                    popupPosition.y = y;
                }
                panel.RectTransform.DOAnchorPos(popupPosition, 0.3f);
            }
            panel.Show(true);
            popup.HasBeenShown = true;
            // Only popups with no Moment are recorded as shown in player prefs.
            if (popup.Moment == null)
            {
                popup.SetShownInPlayerPrefs(true);
            }
            // ResetZoom takes precedence, so ZoomToLand is ignored when both are set.
            if (popup.ResetZoom)
            {
                StartCoroutine(GameViewController.IslandView.ResetCamera(true));
            }
            else if (!string.IsNullOrEmpty(popup.ZoomToLand))
            {
                StartCoroutine(GameViewController.ZoomToLand(popup.ZoomToLand));
            }
            if (popup.HighlightLands != null)
            {
                foreach (var landId in popup.HighlightLands)
                {
                    // A land id that is not found is logged as a warning and skipped, so the
                    // remaining ids are still processed.
                    var landView = GameViewController.FindLandView(landId);
                    if (landView != null)
                    {
                        landView.SetHighlighted(true, LocationView.TutorialHighlightIndex, true);
                    }
                    else
                    {
                        Debug.LogWarning($"Could not find land view to highlight: {landId}");
                    }
                }
            }

            if (popup.UnhighlightLands != null)
            {
                foreach (var landId in popup.UnhighlightLands)
                {
                    var landView = GameViewController.FindLandView(landId);
                    if (landView != null)
                    {
                        landView.SetHighlighted(false, LocationView.TutorialHighlightIndex, true);
                    }
                    else
                    {
                        Debug.LogWarning($"Could not find land view to highlight: {landId}");
                    }
                }
            }
            if (popup.HighlightPieces != null)
            {
                foreach (var pieceId in popup.HighlightPieces)
                {
                    var pieceView = GameViewController.FindPieceView(pieceId);
                    if (pieceView != null)
                    {
                        pieceView.SetHighlighted(true, PieceView.TutorialHighlightIndex, true);
                    }
                    else
                    {
                        Debug.LogWarning($"Could not find piece view to highlight: {pieceId}");
                    }
                }
            }

            if (popup.UnhighlightPieces != null)
            {
                foreach (var pieceId in popup.UnhighlightPieces)
                {
                    var pieceView = GameViewController.FindPieceView(pieceId);
                    if (pieceView != null)
                    {
                        pieceView.SetHighlighted(false, PieceView.TutorialHighlightIndex, true);
                    }
                    else
                    {
                        Debug.LogWarning($"Could not find piece view to highlight: {pieceId}");
                    }
                }
            }
            if (popup.AllowActivations != null && popup.AllowActivations.Any())
            {
                foreach (var aaid in popup.AllowActivations)
                {
                    // Each listed activation id is passed on to GameViewController.
                    GameViewController.AllowActivations(aaid);
                }
            }
            if (popup.HighlightInterface != null)
            {
                GameViewController.HighlightInterfaceForTutorial(popup.HighlightInterface, true);
            }
            if (popup.UnhighlightInterface != null)
            {
                GameViewController.HighlightInterfaceForTutorial(popup.UnhighlightInterface, false);
            }
        }

        public void StopTutorialClicked()
        {
            TutorialManager.EnableTutorial(false);
        }

        public void ModalPopupClicked()
        {
            ModalPopupPanel.Hide(false);
            // This runs without a null check, so it must only be called while a modal popup is
            // showing.
            _showingPopup.HasBeenClosed = true;
            _showingPopup = null;
        }

        public void NextPopupClicked()
        {
            PopupPanel.Hide(false);
            // Hide(false) deactivates the panel at once, so Update can show the next non-modal
            // popup on the following frame.
            _showingPopup.HasBeenClosed = true;
            _showingPopup = null;
        }

        public override bool ShouldBlockGameAction(GameAction action)
        {
            // A non-modal popup blocks input only while its Next button is active, which Configure
            // sets when the popup is modal or RequireClick is true. Popups that close without a
            // click never block.
            bool block = ModalPopupPanel.gameObject.activeInHierarchy || PopupPanel.NextButton.gameObject.activeInHierarchy;
            if (block)
            {
                DebugX.LogInfrequent("TutorialPanel.ShouldBlockGameAction", $"TutorialPanel is blocking action: {action.Identifier}", null);
            }
            return block;
        }

        public override bool ShouldBlockIntent(Intent intent)
        {
            bool block = ModalPopupPanel.gameObject.activeInHierarchy || PopupPanel.NextButton.gameObject.activeInHierarchy;
            if (block)
            {
                DebugX.LogInfrequent("TutorialPanel.ShouldBlockIntent", $"TutorialPanel is blocking intent: {intent.Activation.Identifier}", null);
            }
            return block;
        }

        public override bool ShouldBlockNextState(GameController gc)
        {
            // On top of the popup checks, TutorialManager can also hold the game at its current
            // state.
            return ModalPopupPanel.gameObject.activeInHierarchy ||
                PopupPanel.NextButton.gameObject.activeInHierarchy ||
                TutorialManager.ShouldBlockNextState(gc);
        }

        public override bool ShouldBlockMapInteraction()
        {
            // Only the modal panel blocks map interaction. A non-modal popup with a Next button
            // blocks actions and intents but still allows map input.
            return ModalPopupPanel.gameObject.activeInHierarchy;
        }
    }
}
