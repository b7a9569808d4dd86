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
    public class FearCardViewTests
    {
        public FearCardViewTests(PersistentDataFolder folder)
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
    }
}
