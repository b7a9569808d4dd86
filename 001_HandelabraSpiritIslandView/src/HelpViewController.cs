using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine.SceneManagement;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// The help screen ("Help"), its own scene. From a game it is opened over the game for the
    /// state being played, and the game's menu comes back when the scene unloads.
    /// </summary>
    public class HelpViewController : ViewController
    {
        /// <summary>
        /// The state the help was opened for, or null when opened from the main menu.
        /// </summary>
        public static StateController GameState { get; private set; }

        public static void ShowForGameState(StateController gameState)
        {
            GameState = gameState;
            SceneManager.LoadScene("Help", LoadSceneMode.Additive);
        }
    }
}
