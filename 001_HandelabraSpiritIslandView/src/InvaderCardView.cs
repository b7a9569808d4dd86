/*
 * Adds invader-specific details on top of the base card setup: a stage label, a land-type image
 * and an escalation marker. Each one is filled only when its field is assigned.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class InvaderCardView : CardView
    {
        public TextMeshProUGUI StageLabel;
        public Image EscalationImage;

        public override void Configure(CardController card, bool frontSide)
        {
            base.Configure(card, frontSide);

            var invader = card as InvaderCardController;
            var game = card.GameController;

            if (StageLabel != null)
            {
                // Stage is 1-based, so stage 2 reads TerrorLevelNames[1].
                StageLabel.text = GameConstants.TerrorLevelNames[invader.Stage - 1];
            }

            if (CardImage != null)
            {
                // The card's land types, joined with no separator, form the sprite name looked up
                // in the atlas.
                string cardImageLetter = invader.LandTypes.ToRecursiveString("");
                CardImage.sprite = CardImageAtlas.GetSprite(cardImageLetter);
            }

            // toggle escalation
            if (EscalationImage != null)
            {
                // Shown only on escalation cards. When the card belongs to a game, an adversary
                // must also be in play; with no game, any escalation card shows it.
                EscalationImage.gameObject.SetActive(invader.Escalation && (game == null || game.AdversaryController != null));
            }
        }

    }

}
