/*
 * Menu panel that hides itself while help or the feedback report is open and reappears afterwards.
 * Help brings it back through a one-shot sceneUnloaded handler. Feedback brings it back only when
 * FeedbackDone or FeedbackCancelled is called. As a blocking panel it holds up game actions,
 * intents and state changes unless the debug panel is running an action.
 */
using Handelabra.SpiritIsland.Engine;
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Handelabra.SpiritIsland.View
{
    public class MenuPanel : BlockingPanel
    {
        public GameViewController GameViewController;
        public CanvasGroup CanvasGroup;
        public UserReportingPanel ReportingPanel;
        public DebugPanel DebugPanel;
        
        public void QuitClicked()
        {
            AnalyticsHelper.LogEvent("Quit", true, true);
            MenuController.PopToRootViewController();
        }

        public void HelpClicked()
        {
            ShowCanvasGroup(false);
            // Subscribed before help is shown. The handler shows the panel on the next unload of
            // any scene and then unsubscribes itself.
            SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;
            HelpViewController.ShowForGameState(GameViewController.StateController);
        }

        private void SceneManager_sceneUnloaded(Scene arg0)
        {
            ShowCanvasGroup(true);
            SceneManager.sceneUnloaded -= SceneManager_sceneUnloaded;
        }

        public void FeedbackClicked()
        {
            ShowCanvasGroup(false);
            StartCoroutine(ShowFeedback());
        }

        private IEnumerator ShowFeedback()
        {
            // Waits until the current frame has finished rendering, so the report is created after
            // a frame drawn with the panel hidden.
            yield return new WaitForEndOfFrame();
            ReportingPanel.CreateUserReport();
        }

        public void FeedbackDone()
        {
            ShowCanvasGroup(true);
        }

        public void FeedbackCancelled()
        {
            ShowCanvasGroup(true);
        }

        private void ShowCanvasGroup(bool show)
        {
            // Clearing interactable and blocksRaycasts as well as alpha stops the hidden panel
            // from catching clicks.
            CanvasGroup.alpha = show ? 1 : 0;
            CanvasGroup.interactable = show;
            CanvasGroup.blocksRaycasts = show;
        }

        public override bool ShouldBlockGameAction(GameAction action)
        {
            // Blocks only when the base panel would and the debug panel is not mid-action, so
            // debug actions still go through while the menu is open.
            return base.ShouldBlockGameAction(action) && !DebugPanel.IsDoingAction;
        }

        public override bool ShouldBlockIntent(Intent intent)
        {
            return  base.ShouldBlockIntent(intent) && !DebugPanel.IsDoingAction;
        }

        public override bool ShouldBlockNextState(GameController gc)
        {
            return base.ShouldBlockNextState(gc) && !DebugPanel.IsDoingAction;
        }
    }
}
