using System.Collections.Generic;
using System.Linq;
using Handelabra;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.View;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

namespace Handelabra.SpiritIsland.Tests.View
{
    /// <summary>
    /// What is recorded when a game ends, and what the statistics panel reads back.
    /// </summary>
    [Collection("View")]
    public class EndGameRecordsTests
    {
        public EndGameRecordsTests(PersistentDataFolder folder)
        {
            folder.Clear();
        }

        private static List<string> Texts(GridLayoutGroup grid)
        {
            return grid.GetComponentsInChildren<StatisticsCell>().Select(c => c.Label.text).ToList();
        }

        /// <summary>
        /// A won game is logged to analytics and gives its spirit a win stat and progress towards
        /// winning with every core spirit, kept in prefs across a reload; the statistics panel
        /// shows this game's result and the all-time record, and no global column while not
        /// signed in to Steam.
        /// </summary>
        [Fact]
        public void WinRecordedAndReadBack()
        {
            AnalyticsHelper.Initialize(true);
            SocialHelper.SetInstanceIfNull(new SISocialHelper());
            SocialHelper.InitializeStuff();
            GameController gc = ViewGames.NewStartedGame(c =>
            {
                c.Spirits.Add("RiverSurgesInSunlight");
                c.Boards.Add("A");
            });
            Coroutines.Run(gc.DoAction(gc.GameOver(null, EndingResult.WinInvadersDestroyed)));
            Assert.True(gc.IsGameOver);

            SIAnalyticsHelper.LogGameOver(gc.Game, gc.EndingResult.Value);
            SISocialHelper.RecordEndGame(gc, false);
            PlayerPrefsStandIn.Reload();

            Assert.Contains(AnalyticsEvent.StandInRecordedEvents, e => e.Key == "game_over" && (string)e.Value["EndingResult"] == "WinInvadersDestroyed");
            Assert.Equal(1, SocialHelper.GetStat("Wins_RiverSurgesInSunlight"));
            Assert.Equal(new[] { "RiverSurgesInSunlight" }, SocialHelper.GetProgressHashset(SISocialHelper.Achievement_WinCoreSpirits));

            StatisticsPanel panel = Handelabra.SpiritIsland.Host.Program.NewStatisticsPanel();
            panel.Configure(gc, true, true);

            Assert.Equal(new[] { "Statistic", "This Game", "All Time" }, Texts(panel.HeaderGrid));
            Assert.Equal(new[] { "River Surges in Sunlight Record", "Won", "1-0" }, Texts(panel.Grid).Take(3));
        }
    }
}
