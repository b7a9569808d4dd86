/*
 * Renders a blight card, whose front is the healthy island and whose back is the blighted island.
 * Configure lets the base class fill the labels first. It then overwrites the sprite, title colour
 * and title text by side, and fills the blighted title and effect labels only on the back. The
 * base Configure calls the overridden GetBodyText, so the body shows the per-player blight count
 * for the chosen side above that side's body text.
 */
using System;
using Handelabra;
using UnityEngine;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine.UI;
using TMPro;


namespace Handelabra.SpiritIsland.View
{
    public class BlightCardView : CardView
    {
        public Color BlightedTitleColor;
        public Color HealthyTitleColor;
        public TextMeshProUGUI BlightedTitleLabel;
        public TextMeshProUGUI BlightedEffectLabel;
        public bool UseShortTitle;

        public override void Configure(CardController card, bool frontSide)
        {
            base.Configure(card, frontSide);
            var blightCard = card as BlightCardController;
            // Replaces the sprite the base class picked from the card identifier; both sides use
            // one of these two fixed sprite names.
            var identifier = frontSide ? "BlightCardHealthy" : "BlightCardBlighted";
            CardImage.sprite = CardImageAtlas.GetSprite(identifier);
            if (TitleLabel != null)
            {
                TitleLabel.color = frontSide ? HealthyTitleColor : BlightedTitleColor;
                if (!UseShortTitle)
                {
                    TitleLabel.text = frontSide ? "Healthy Island" : "Blighted Island";
                }
                else
                {
                    TitleLabel.text = frontSide ? "Healthy" : "Blighted";
                }
            }
            if (BlightedTitleLabel != null)
            {
                // On the front side these labels are set empty, so a view configured earlier with
                // the back side does not keep its blighted text.
                BlightedTitleLabel.text = frontSide ? "" : TextHelper.ReplaceTemplates(blightCard.BlightedIslandEffectTitle?.ToUpperInvariant());
            }
            if (BlightedEffectLabel != null)
            {
                BlightedEffectLabel.text = frontSide ? "" : TextHelper.ReplaceTemplates(blightCard.BlightedIslandEffectBody);
            }
        }

        protected override string GetBodyText(bool frontSide)
        {
            BlightCardController blightCard = Card as BlightCardController;

            // Doubled braces produce a literal {Blight} token for ReplaceTemplates. For example, a
            // blighted count of 5 gives "<size=150%>5 {Blight} per player</size>" followed by a
            // blank line.
            string bodyText = $"<size=150%>{(frontSide ? blightCard.HealthyIslandNumberPerPlayer : blightCard.BlightedIslandNumberPerPlayer)} {{Blight}} per player</size>" + Environment.NewLine + Environment.NewLine;
            bodyText += (frontSide ? blightCard.HealthyIslandBody : blightCard.BlightedIslandBody)?.ToRecursiveString(Environment.NewLine);

            return TextHelper.ReplaceTemplates(bodyText);
        }
    }
}
