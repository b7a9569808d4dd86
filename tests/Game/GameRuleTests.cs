using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Controller.FearCards;
using Handelabra.SpiritIsland.Engine.Model;
using Xunit;

namespace Handelabra.SpiritIsland.Tests
{
    /// <summary>
    /// The rules the game's jobs rest on, in a started game at its first fast power phase.
    /// </summary>
    [Collection("Log")]
    public class GameRuleTests
    {
        private readonly Table _t;
        private readonly GameController _gc;
        private readonly SpiritController _spirit;

        public GameRuleTests()
        {
            _t = Table.Start(Table.OneBoardGame());
            _gc = _t.GC;
            _spirit = _gc.SpiritControllers.First();
        }

        /// <summary>Two lands with nothing on them but one Town and one Dahan each.</summary>
        private LandController[] TownAndDahanLands()
        {
            LandController[] lands = _gc.FindLandControllers(_spirit, l => !l.IsOcean && l.NumberOfInvaders == 0 && l.NumberOfDahan == 0 && !l.HasBlight && l.NumberOfPresence == 0).Take(2).ToArray();
            Assert.Equal(2, lands.Length);
            _t.Run(_gc.DoAction(_gc.AddIslandPieces(_spirit, IslandPieceType.Town, lands)));
            _t.Run(_gc.DoAction(_gc.AddIslandPieces(_spirit, IslandPieceType.Dahan, lands)));
            return lands;
        }

        /// <summary>
        /// A Town's 2 damage in a ravage blights the land and destroys a Dahan; with Defend 1 the
        /// 1 damage left does neither, and the surviving Dahan destroy the Town.
        /// </summary>
        [Fact]
        public void DefendReducesRavageDamage()
        {
            _t.PlayUntil(() => _gc.IsCurrentState(StateType.FastPower));
            LandController[] lands = TownAndDahanLands();
            _t.Run(_gc.DoAction(_gc.DefendLand(_spirit, lands[1], 1)));

            foreach (LandController land in lands)
            {
                _t.Run(_gc.DoAction(_gc.RavageLand(_spirit, land)));
            }

            Assert.Equal(new[] { 1, 0, 1 }, new[] { lands[0].NumberOfBlight, lands[0].NumberOfDahan, lands[0].NumberOfTowns });
            Assert.Equal(new[] { 0, 1, 0 }, new[] { lands[1].NumberOfBlight, lands[1].NumberOfDahan, lands[1].NumberOfTowns });
        }

        /// <summary>
        /// With Defend above the invaders' damage, the ravage preview loses no Dahan and adds no
        /// Blight; the Dahan still destroy the Town.
        /// </summary>
        [Fact]
        public void RavagePreviewWithDefenseAboveTheDamage()
        {
            _t.PlayUntil(() => _gc.IsCurrentState(StateType.FastPower));
            LandController land = TownAndDahanLands()[0];
            _t.Run(_gc.DoAction(_gc.DefendLand(_spirit, land, 5)));

            Assert.Equal(new[] { 0, 0, 0, 1, 0 }, _gc.GetRavagePreviewForLand(land).Take(5));
        }

        /// <summary>
        /// A piece destroyed after the last rule action is found in the journal while no later rule
        /// action has been recorded, as powers that count such destroys look it up.
        /// </summary>
        [Fact]
        public void DestroyAfterTheLastRuleActionIsFound()
        {
            _t.PlayUntil(() => _gc.IsCurrentState(StateType.FastPower));
            LandController land = TownAndDahanLands()[0];
            _t.Run(_gc.DoAction(_gc.DestroyPiece(_spirit, land.Towns.First())));

            DestroyPiecesJournalEntry entry = Assert.Single(_gc.Journal.FindJournalEntriesSinceLastRuleAction<DestroyPiecesJournalEntry>());
            Assert.Equal(land.Land, entry.Destroys.Single().Item2);
        }

        /// <summary>
        /// A push offers only the lands next to the land pushed from and moves the piece into the
        /// one chosen; a gather offers only pieces in the lands next to the land gathered into.
        /// </summary>
        [Fact]
        public void PushAndGatherReachOnlyAdjacentLands()
        {
            _t.PlayUntil(() => _gc.IsCurrentState(StateType.FastPower));
            Island island = _gc.Game.Island;
            LandController from = _gc.FindLandController(_spirit, l => l.IsInland(_spirit));
            List<LandController> adjacent = _gc.FindLandControllers(_spirit, l => !l.IsOcean && island.AreAdjacent(from.Land, l.Land) && l != from).ToList();
            _t.Run(_gc.DoAction(_gc.AddIslandPieces(_spirit, IslandPieceType.Dahan, _gc.FindLandControllers(_spirit, l => !l.IsOcean))));
            PushPiecesActivation push = null;
            _t.Choose = a =>
            {
                push = a as PushPiecesActivation;
                return push != null ? new object[] { new Dictionary<PieceController, LocationController> { { push.PieceChoices.First(), adjacent.Last() } } } : null;
            };
            int dahan = adjacent.Last().NumberOfDahan;

            _t.Run(_gc.ActivatePush(_spirit, _spirit, from, p => p.IsDahan, 1, 1));

            Assert.Equal(adjacent.OrderBy(l => l.Identifier), push.PushDestinationChoices.OrderBy(l => l.Identifier));
            Assert.Equal(dahan + 1, adjacent.Last().NumberOfDahan);

            GatherPiecesActivation gather = _gc.CreateGatherPiecesActivation(_spirit, new[] { _spirit }, from, 1, 1, p => p is IslandPieceController ip && ip.IsDahan);
            Assert.Equal(adjacent.OrderBy(l => l.Identifier), gather.PieceChoices.Select(p => p.OwnerLandController).Distinct().OrderBy(l => l.Identifier));
        }

        /// <summary>
        /// Retreat at terror level III offers each player only inland lands with Explorers or
        /// Towns to push from.
        /// </summary>
        [Fact]
        public void RetreatPushesFromInlandLandsOnly()
        {
            Table t = Table.Start(new Game(new List<string> { "A" }, null, new List<string> { "RiverSurgesInSunlight" }, includeFearCardIdentifiers: new[] { "Retreat" }, randomSeed: 1));
            GameController gc = t.GC;
            SpiritController spirit = gc.SpiritControllers.First();
            t.PlayUntil(() => gc.IsCurrentState(StateType.FastPower));
            t.Run(gc.DoAction(gc.AddIslandPieces(spirit, IslandPieceType.Explorer, gc.FindLandControllers(spirit, l => !l.IsOcean))));
            List<LandController> offered = null;
            t.Choose = a =>
            {
                if (a is SelectLocationActivation s && s.SelectLocationReason == SelectLocationReason.Push)
                {
                    offered = s.GetChoices().Cast<LandController>().ToList();
                }
                return null;
            };

            t.Run(gc.FearDeck.CardControllers.OfType<RetreatFearCardController>().First().TerrorLevel3Effect(spirit));

            Assert.NotEmpty(offered);
            Assert.All(offered, l => Assert.True(l.IsInland(spirit), l.Identifier + " is coastal"));
        }

        /// <summary>
        /// A power used this turn has no use left; a repeat power status effect puts it on the
        /// repeat list and offers it again, and the effect expires after its one use.
        /// </summary>
        [Fact]
        public void RepeatPowerOffersAUsedPowerAgain()
        {
            _t.PlayUntil(() => _t.Waiting.OfType<PlayPowerCardActivation>().Any());
            _t.Use(_t.Waiting.OfType<PlayPowerCardActivation>().Single(a => a.PowerCardToPlay.Identifier == "BoonOfVigor"));
            _t.PlayUntil(() => _gc.IsCurrentState(StateType.FastPower));
            int energy = _spirit.Energy;
            UsePowerActivation boon = _t.Waiting.OfType<UsePowerActivation>().Single();
            PowerController power = boon.PowerToUse;
            _t.Use(boon, _spirit, null);
            Assert.Equal(energy + 1, _spirit.Energy);
            Assert.DoesNotContain(_t.Waiting, a => a is UsePowerActivation);

            _t.Run(_gc.CreateRepeatPowerStatusEffect(_spirit, _spirit, 1));
            Assert.Contains(Assert.Single(_gc.StatusEffectControllers).StatusEffect, power.Power.RepeatList);
            _t.Use(_t.Waiting.OfType<UsePowerActivation>().Single(a => a.PowerToUse == power), _spirit, null);

            Assert.Equal(energy + 2, _spirit.Energy);
            Assert.Empty(_gc.StatusEffectControllers);
        }

        /// <summary>
        /// Skip invader actions in a land: a ravage and a build there do nothing, while the same
        /// actions in another land go ahead.
        /// </summary>
        [Fact]
        public void SkippedInvaderActionsDoNotHappenInTheLand()
        {
            _t.PlayUntil(() => _gc.IsCurrentState(StateType.FastPower));
            LandController[] lands = TownAndDahanLands();
            _t.Run(_gc.CreateSkipInvaderActionsStatusEffect(_spirit, lands[1]));

            foreach (LandController land in lands)
            {
                _t.Run(_gc.DoAction(_gc.BuildLand(_spirit, land)));
                _t.Run(_gc.DoAction(_gc.RavageLand(_spirit, land)));
            }

            Assert.Equal(new[] { 1, 0 }, new[] { lands[0].NumberOfBlight, lands[0].NumberOfDahan });
            Assert.Equal(new[] { 0, 1, 1 }, new[] { lands[1].NumberOfBlight, lands[1].NumberOfDahan, lands[1].NumberOfTownsAndCities });
        }
    }
}
