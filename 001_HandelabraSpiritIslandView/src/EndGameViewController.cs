using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// The end-game screen: records the finished game that EndGameDataContainer carries once, and
    /// shows its statistics beside the all-time ones.
    /// </summary>
    public class EndGameViewController : ViewController
    {
        public StatisticsPanel StatisticsPanel;

        private GameController _game;

        void Start()
        {
            var carrier = EndGameDataContainer.Instance;
            _game = carrier.GameOverAction.GameController;

            // The carrier outlives this screen, so coming back to it does not record the game again.
            if (!carrier.SocialRecorded)
            {
                SISocialHelper.RecordEndGame(_game, carrier.IsTutorialEnabled);
                carrier.SocialRecorded = true;
            }

            StatisticsPanel.Configure(_game, true, true);
        }

        public void MainMenuClicked()
        {
            // The main menu destroys the carrier.
            MenuController.PopToRootViewController();
        }

        public void PlayAgainClicked()
        {
            NewGameDataContainer.CreateInstance(true).ConfigureFromGame(_game.Game);
            MenuController.PushViewController("Loading");
        }
    }
}
