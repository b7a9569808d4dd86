/*
 * Picks a card's back sprite from the atlas by the card's kind: power cards by power type or
 * owning spirit, then fear cards, then invader cards. Invader cards also show their stage name on
 * a label. Every key is "DeckBack-" plus the chosen identifier, and nothing changes unless both
 * the image and the atlas are assigned.
 */
using Handelabra;
using UnityEngine;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine.UI;
using TMPro;

namespace Handelabra.SpiritIsland.View
{
    public class CardBackView : CardView
    {
        public TextMeshProUGUI InvaderStageLabel;

        public override void Configure(CardController card, bool frontSide)
        {
            base.Configure(card, frontSide);
            if (CardImage != null && CardImageAtlas != null)
            {
                string identifier = "";
                string invaderStage = "";
                // Unique powers use the owning spirit's back. Other power types use the back named
                // after their type, such as "DeckBack-" plus the type name.
                if (card is PowerCardController powerCard)
                {
                    if (powerCard.PowerType == PowerType.Unique)
                    {
                        identifier = powerCard.OwnerSpiritController.Identifier;
                    }
                    else
                    {
                        identifier = powerCard.PowerType.ToString();
                    }
                }
                else if (card.IsFearCard)
                {
                    identifier = "Fear";
                }
                else if (card is InvaderCardController invaderCard)
                {
                    identifier = "Invader";
                    // Stages start at 1 while the name array is zero-based, so stage 2 reads
                    // TerrorLevelNames[1].
                    invaderStage = GameConstants.TerrorLevelNames[invaderCard.Stage - 1];
                }
                var key = "DeckBack-" + identifier;
                CardImage.sprite = CardImageAtlas.GetSprite(key);
                // Other card kinds leave invaderStage at its initial value, so this label is
                // rewritten for every card and does not keep a stage name from an earlier invader
                // card.
                if (InvaderStageLabel != null)
                {
                    InvaderStageLabel.text = invaderStage;
                }
            }
        }
    }
}
