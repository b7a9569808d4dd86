using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Xunit;

namespace Handelabra.SpiritIsland.Tests
{
    /// <summary>
    /// The jobs a game rests on, run through the engine's states as the view drives them, with
    /// the game state set up through the game controller's own actions.
    /// </summary>
    [Collection("Log")]
    public class GameJobTests
    {
        /// <summary>
        /// Fear earned past a terror level card: the earned cards go to the Fear state, which
        /// resolves each at the terror level then in force and discards it.
        /// </summary>
        [Fact]
        public void EarnedFearCardsResolveAtTheirTerrorLevel()
        {
            using (LogCapture log = new LogCapture())
            {
                Table t = Table.Start(Table.OneBoardGame());
                GameController gc = t.GC;
                SpiritController spirit = gc.SpiritControllers.First();

                t.Run(gc.GenerateFear(spirit, gc.Game.FearRequiredForFearCard * 4, null));
                Assert.Equal(2, gc.TerrorLevel);
                List<FearCardController> earned = gc.FearEarned.FearCardControllers.ToList();
                Assert.Equal(4, earned.Count);

                t.PlayUntil(() => gc.IsCurrentState(StateType.Fear));

                Assert.Empty(gc.FearEarned.CardControllers);
                Assert.All(earned, c => Assert.Equal(2, c.ResolvedAtTerrorLevel));
                Assert.All(earned, c => Assert.Contains(c, gc.FearDiscard.CardControllers));
                Assert.Empty(log.Messages);
            }
        }

        /// <summary>
        /// A power card played in the spirit phase is paid for with its energy cost and lies in
        /// the spirit's play area.
        /// </summary>
        [Fact]
        public void PlayedPowerCardIsPaidAndInPlay()
        {
            Table t = Table.Start(Table.OneBoardGame());
            GameController gc = t.GC;
            SpiritController spirit = gc.SpiritControllers.First();
            t.PlayUntil(() => t.Waiting.OfType<PlayPowerCardActivation>().Any());
            t.Run(gc.DoAction(gc.GainEnergy(spirit, spirit, 5)));
            PlayPowerCardActivation play = t.Waiting.OfType<PlayPowerCardActivation>().Where(a => a.IsEnabled).OrderByDescending(a => a.PowerCardToPlay.EnergyCost).First();
            PowerCardController card = play.PowerCardToPlay;
            int energy = spirit.Energy;
            Assert.True(card.EnergyCost > 0);

            t.Use(play);

            Assert.Equal(energy - card.EnergyCost, spirit.Energy);
            Assert.Contains(card, spirit.PlayArea.CardControllers);
            Assert.DoesNotContain(card, spirit.Hand.CardControllers);
        }

        /// <summary>
        /// In the invader phase the cards in the slots name the lands: the ravage card's lands
        /// with invaders take blight, the build card's lands with invaders get a town or city and
        /// the explore card's lands next to a town get an explorer; other lands stay as they were.
        /// </summary>
        [Fact]
        public void InvaderPhaseActsOnTheLandsItsCardsName()
        {
            Table t = Table.Start(Table.OneBoardGame());
            GameController gc = t.GC;
            SpiritController spirit = gc.SpiritControllers.First();
            t.PlayUntil(() => gc.RavageSlot.NumberOfCards > 0 && gc.IsCurrentState(StateType.Fear));
            LandType ravage = ((InvaderCardController)gc.RavageSlot.TopCard).LandTypes.Single();
            LandType build = ((InvaderCardController)gc.BuildSlot.TopCard).LandTypes.Single();
            LandType explore = ((InvaderCardController)gc.ExploreSlot.TopCard).LandTypes.Single();
            Assert.Equal(3, new[] { ravage, build, explore }.Distinct().Count());
            List<LandController> lands = gc.FindLandControllers(spirit, l => !l.IsOcean).ToList();
            // A town in every land of the three types: each ravage deals 2 or more damage, each
            // build land has invaders and each explore land is a source of exploring.
            t.Run(gc.DoAction(gc.AddIslandPieces(spirit, IslandPieceType.Town, lands.Where(l => new[] { ravage, build, explore }.Contains(l.LandType)))));
            Dictionary<LandController, int[]> before = lands.ToDictionary(l => l, l => new[] { l.NumberOfBlight, l.NumberOfTownsAndCities, l.NumberOfExplorers });

            t.PlayUntil(() => gc.IsCurrentState(StateType.AdvanceInvaderCards));

            foreach (LandController land in lands)
            {
                if (land.LandType == ravage)
                {
                    Assert.True(land.NumberOfBlight > before[land][0], land.Identifier + " was not ravaged");
                }
                else
                {
                    Assert.Equal(before[land][1] + (land.LandType == build ? 1 : 0), land.NumberOfTownsAndCities);
                    Assert.Equal(before[land][2] + (land.LandType == explore ? 1 : 0), land.NumberOfExplorers);
                }
            }
        }

        /// <summary>
        /// Ravages in a land with blight cascade it to a neighbour; when the blight card runs out
        /// it flips to the blighted island, and when that runs out too the game is lost.
        /// </summary>
        [Fact]
        public void CascadingBlightRunsOutAndLosesTheGame()
        {
            Table t = Table.Start(Table.OneBoardGame());
            GameController gc = t.GC;
            SpiritController spirit = gc.SpiritControllers.First();
            t.PlayUntil(() => gc.IsCurrentState(StateType.FastPower));
            // Cascades go to lands without presence, so the spirit is not destroyed first.
            t.Choose = a => a is SelectLocationActivation s && s.SelectLocationReason == SelectLocationReason.CascadingBlight
                ? new object[] { s.GetChoices().OrderBy(l => ((LandController)l).NumberOfPresence).First() } : null;
            LandController land = gc.FindLandController(spirit, l => !l.IsOcean && l.NumberOfPresence == 0 && l.NumberOfDahan == 0 && l.GetAdjacentLands(spirit).Any(a => !a.IsOcean && a.NumberOfPresence == 0));
            t.Run(gc.DoAction(gc.AddIslandPieces(spirit, IslandPieceType.City, new[] { land }, 2)));

            for (int i = 0; i < 30 && !gc.IsGameOver; i++)
            {
                t.Run(gc.DoAction(gc.RavageLand(spirit, land)));
                if (i == 1)
                {
                    Assert.Contains(land.GetAdjacentLands(spirit), l => l.HasBlight);
                }
            }

            Assert.True(gc.BlightCardController.IsFlipped);
            Assert.Equal(0, gc.BlightCardController.BlightLocation.NumberOfBlight);
            Assert.Equal(EndingResult.LoseTooMuchBlight, gc.EndingResult);
        }

        /// <summary>
        /// Victory follows the terror level's conditions: at terror level 1 explorers left on the
        /// island keep the game going; at terror level 2 only towns and cities count, and the next
        /// rule action ends the game with the win.
        /// </summary>
        [Fact]
        public void TerrorLevelConditionsMetWinTheGame()
        {
            Table t = Table.Start(Table.OneBoardGame());
            GameController gc = t.GC;
            SpiritController spirit = gc.SpiritControllers.First();
            t.PlayUntil(() => gc.IsCurrentState(StateType.FastPower));
            LandController land = gc.FindLandController(spirit, l => !l.IsOcean);
            t.Run(gc.DoAction(gc.AddIslandPieces(spirit, IslandPieceType.Explorer, new[] { land })));

            t.Run(gc.PerformRuleAction(spirit, s => gc.DoAction(gc.DestroyPieces(s, p => p is IslandPieceController ip && (ip.IsTown || ip.IsCity))), RuleActionType.SpiritAction));
            Assert.False(gc.IsGameOver);

            t.Run(gc.GenerateFear(spirit, gc.Game.FearRequiredForFearCard * 3, null));
            Assert.Equal(2, gc.TerrorLevel);
            t.Run(gc.PerformRuleAction(spirit, s => gc.DoAction(gc.DestroyPieces(s, p => false)), RuleActionType.SpiritAction));

            Assert.Equal(EndingResult.WinInvadersDestroyed, gc.EndingResult);
            Assert.True(land.NumberOfExplorers > 0);
        }
    }
}
