/*
 * Before a game state change, reconfigures the music for the incoming state, clears any tutorial
 * popups, and plays the state panel's display for the new state. It waits for that display to
 * finish before notifying the social helper. After the change, the HUD state display is updated.
 * When the new state is the spirit phase, every spirit's energy-per-turn display is also
 * refreshed.
 */
using System.Collections;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class ChangeStateActionView : GameActionView
    {
        public override bool ImplementsWillPerformAction
        {
            get
            {
                return true;
            }
        }

        public override bool ImplementsDidPerformAction
        {
            get
            {
                return true;
            }
        }

        public override IEnumerator WillPerformAction(GameAction action)
        {
            ChangeStateAction csa = action as ChangeStateAction;

            // Music is not reconfigured when entering a None state.
            if(csa.ToStateController.StateType != StateType.None)
            {
                // Spirit activity is reset before the switch points are configured for the new
                // state.
                GameViewController.MusicSwitchPoints.ResetSpiritActivity();
                GameViewController.MusicSwitchPoints.ConfigureForState(csa.ToStateController);
            }

            if (GameViewController.IsTutorialEnabled)
            {
                GameViewController.TutorialManager.TutorialPanel.ClearPopups();
            }

            // Prepare runs just before ShowForState, and the panel's coroutine is awaited, so the
            // state change waits for the panel.
            GameViewController.StatePanel.Prepare();
            yield return StartCoroutine(GameViewController.StatePanel.ShowForState(csa.ToStateController));

            SISocialHelper.CheckChangeStateAction(csa);
        }

        public override IEnumerator DidPerformAction(GameAction action)
        {
            ChangeStateAction csa = action as ChangeStateAction;
            // The HUD reads the new state from the action itself.
            HUDView.UpdateState(csa, true);

            // Energy per turn is redrawn for every spirit when the SpiritPhase state is entered.
            if (csa.ToStateController.StateType == StateType.SpiritPhase)
            {
                foreach (var spiritController in action.GameController.SpiritControllers)
                {
                    GameViewController.FindSpiritView(spiritController).UpdateEnergyPerTurn(null, true);
                }
            }

            yield return null;
        }
    }
}
