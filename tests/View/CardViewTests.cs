using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.View;
using TMPro;
using UnityEngine;
using Xunit;

namespace Handelabra.SpiritIsland.Tests.View
{
    [Collection("View")]
    public class CardViewTests
    {
        public CardViewTests(PersistentDataFolder folder)
        {
            folder.Clear();
        }

        /// <summary>
        /// A fear card in the deck shows the terror level it will resolve at: the card just above
        /// the Terror Level II divider level I, the card just below it level II.
        /// </summary>
        [Fact]
        public void FearCardInTheDeckShowsTheTerrorLevelItResolvesAt()
        {
            GameController gc = ViewGames.NewStartedGame(c =>
            {
                c.Spirits.Add("RiverSurgesInSunlight");
                c.Boards.Add("A");
            });
            List<CardController> deck = gc.FearDeck.CardControllers.ToList();
            int divider = deck.FindIndex(c => c is TerrorLevelCardController t && t.TerrorLevel == 2);
            FearCardView view = new GameObject("FearCard").AddComponent<FearCardView>();
            view.TerrorLevelLabel = view.gameObject.AddComponent<TextMeshProUGUI>();
            view.CurrentEffectLabel = new GameObject("Effect").AddComponent<TextMeshProUGUI>();

            view.Configure(deck[divider + 1], true);
            Assert.Equal(GameConstants.TerrorLevelNames[0], view.TerrorLevelLabel.text);
            view.Configure(deck[divider - 1], true);
            Assert.Equal(GameConstants.TerrorLevelNames[1], view.TerrorLevelLabel.text);
        }

        /// <summary>
        /// An adversary card with one level view more than the adversary's levels shows each
        /// level in its view up to the chosen one as active, and leaves the spare view as it was.
        /// </summary>
        [Fact]
        public void AdversaryCardShowsItsLevelsWithASpareView()
        {
            GameController gc = ViewGames.NewStartedGame(c =>
            {
                c.Spirits.Add("RiverSurgesInSunlight");
                c.Boards.Add("A");
                c.Adversary = "TheKingdomOfEngland";
                c.AdversaryLevel = 2;
            });
            int levels = gc.AdversaryController.AdversaryLevelControllers.Count();
            AdversaryCardView view = new GameObject("AdversaryCard").AddComponent<AdversaryCardView>();
            view.LevelViews = Enumerable.Range(0, levels + 1).Select(i =>
            {
                AdversaryLevelView level = new GameObject("Level").AddComponent<AdversaryLevelView>();
                level.LevelLabel = new GameObject("Number").AddComponent<TextMeshProUGUI>();
                level.FearLabel = new GameObject("Fear").AddComponent<TextMeshProUGUI>();
                level.EffectsLabel = new GameObject("Effects").AddComponent<TextMeshProUGUI>();
                level.ActiveIndicator = new GameObject("Active");
                level.ActiveIndicator.SetActive(false);
                return level;
            }).ToArray();

            view.Configure(gc.AdversaryController, true);

            Assert.Equal(Enumerable.Range(1, levels).Select(n => n.ToString()), view.LevelViews.Take(levels).Select(l => l.LevelLabel.text));
            Assert.Equal(new[] { true, true, false }, view.LevelViews.Take(3).Select(l => l.ActiveIndicator.activeSelf));
            Assert.True(string.IsNullOrEmpty(view.LevelViews[levels].LevelLabel.text));
        }
    }
}
