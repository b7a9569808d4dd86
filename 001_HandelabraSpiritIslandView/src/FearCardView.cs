using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{

    /// <summary>
    /// Fear card that highlights or shows the effect for the terror level that applies to the card
    /// where it currently sits.
    /// </summary>
    public class FearCardView : CardView
    {
        public TextMeshProUGUI[] TerrorLevelLabels;
        public Image[] TerrorLevelActiveImages;

        public Image TerrorLevelFearImage;
        public Image TerrorLevelSmokeImage;

        public TextMeshProUGUI TerrorLevelLabel;
        public TextMeshProUGUI CurrentEffectLabel;

        public override void Configure(CardController card, bool frontSide)
        {
            base.Configure(card, frontSide);

            var fearCard = card as FearCardController;
            // Zero-based index into the body lines, terror-name and colour tables; it stays 0
            // (level 1) with no game controller.
            int terrorLevelIndex = 0;
            if (fearCard.GameController != null)
            {
                terrorLevelIndex = fearCard.GameController.TerrorLevel - 1;

                // if resolved at a specific terror level
                if (fearCard.ResolvedAtTerrorLevel != null)
                {
                    // then we use that
                    terrorLevelIndex = (fearCard.ResolvedAtTerrorLevel ?? 0) - 1;
                }
                // check where it is now
                else if (card.OwnerLocationController.IsDeck)
                {
                    // this card is in the deck, so check the card above it

                    // get the index of the current card in the deck
                    int? index = card.OwnerLocationController.CardControllers.IndexOf(card);
                    // ElementAtOrDefault gives null for the top card (the last index plus one is past
                    // the end), so the null-conditional check below covers that case.
                    CardController previousCard = card.OwnerLocationController.CardControllers.ElementAtOrDefault(index.Value + 1);
                    if (previousCard?.IsTerrorLevelCard == true)
                    {
                        var terrorCard = previousCard as TerrorLevelCardController;
                        terrorLevelIndex = terrorCard.TerrorLevel - 1;
                    }
                    else
                    {
                        // otherwise use the first terror level card from this card onwards
                        var cardsOnTop = card.OwnerLocationController.CardControllers.Skip(index.Value);
                        if (cardsOnTop.Any(c => c.IsTerrorLevelCard))
                        {
                            terrorLevelIndex = (cardsOnTop.Where(c => c.IsTerrorLevelCard).First() as TerrorLevelCardController).TerrorLevel - 1;
                        }
                    }
                }
                else if (card.OwnerLocationController.LocationType == LocationType.Discard)
                {
                    // this card is in the discard
                    // use the terror level card on top of the fear deck, if there is one

                    if (fearCard.GameController.FearDeck.TopCard?.IsTerrorLevelCard == true)
                    {
                        terrorLevelIndex = (fearCard.GameController.FearDeck.TopCard as TerrorLevelCardController).TerrorLevel - 1;
                    }
                }
            }

            // Capped at 2 because three terror levels are shown; a higher level displays as the
            // third.
            if (terrorLevelIndex > 2)
            {
                terrorLevelIndex = 2;
            }

            // one label per terror level
            if (TerrorLevelLabels != null)
            {
                // Each label needs a matching body line and active image at the same index.
                for (int i = 0; i < TerrorLevelLabels.Length; ++i)
                {
                    var terrorLine = fearCard.Body.ElementAt(i);
                    TerrorLevelLabels[i].text = TextHelper.ReplaceTemplates(terrorLine);
                    TerrorLevelActiveImages[i].gameObject.SetActive(i == terrorLevelIndex);
                }
            }
            // the current terror level only
            if (TerrorLevelLabel != null)
            {
                TerrorLevelLabel.text = GameConstants.TerrorLevelNames[terrorLevelIndex];

                CurrentEffectLabel.text = TextHelper.ReplaceTemplates(fearCard.Body.ElementAt(terrorLevelIndex));
            }

            if (TerrorLevelFearImage != null)
            {
                TerrorLevelFearImage.color = GameConstants.TerrorLevelFearColors[terrorLevelIndex];
            }
            if (TerrorLevelSmokeImage != null)
            {
                TerrorLevelSmokeImage.color = GameConstants.TerrorLevelSmokeColors[terrorLevelIndex];
            }
        }

    }

}
