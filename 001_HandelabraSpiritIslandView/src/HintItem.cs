/*
 * Fills in one hint row: the label text with templates replaced, and a row of flower icons for the
 * spirits involved in an activation. Configure sets both, while Combine only adds another
 * activation's icons, so a row that stands in for several matching hints shows the spirits of all
 * of them. Icons are only ever switched on here.
 */
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class HintItem : MonoBehaviour
    {
        public TextMeshProUGUI HintLabel;
        public Image[] SpiritImages;
        public SpriteAtlas SpriteAtlas;

        public void Configure(Activation activation, string text)
        {
            HintLabel.text = TextHelper.ReplaceTemplates(text);
            ShowSpiritImage(activation);
        }

        public void Combine(Activation activation)
        {
            ShowSpiritImage(activation);
        }

        private void ShowSpiritImage(Activation activation)
        {
            // When DecisionMakers has entries, those spirits are marked; otherwise only the source
            // spirit is.
            bool hasDecisionMakers = activation.DecisionMakers != null && activation.DecisionMakers.Any();
            for (int i = 0; i < SpiritImages.Length; i++)
            {
                bool show = false;
                Image image = SpiritImages[i];
                // Image i belongs to spirit i in SpiritControllers; ElementAtOrDefault gives null
                // when there are fewer spirits than images, leaving that image untouched.
                SpiritController spirit = activation.GameController.SpiritControllers.ElementAtOrDefault(i);
                if (spirit != null)
                {
                    if ((hasDecisionMakers && activation.DecisionMakers.Contains(spirit))
                        || (!hasDecisionMakers && spirit == activation.SourceSpiritController))
                    {
                        show = true;
                        image.sprite = SpriteAtlas.GetSprite("Flower_" + spirit.Identifier);
                    }
                }
                // Images are never switched off here, so icons from earlier Configure or Combine
                // calls stay visible.
                if (show)
                {
                    image.gameObject.SetActive(true);
                }
            }
        }
    }
}
