/*
 * Shows one adversary level row: its number, its total fear cards with the per-stage split, and
 * its game effect. The row is marked active when its level is at or below the adversary's current
 * level.
 */
using TMPro;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class AdversaryLevelView : MonoBehaviour
    {
        public TextMeshProUGUI LevelLabel;
        public TextMeshProUGUI FearLabel;
        public TextMeshProUGUI EffectsLabel;
        public GameObject ActiveIndicator;
        public Color ActiveNumberColor;

        public void Configure(Engine.Controller.AdversaryLevelController level, int? levelNumber)
        {
            LevelLabel.text = level.LevelNumber.ToString();
            int fear = level.StageIFearCards + level.StageIIFearCards + level.StageIIIFearCards;
            // Stage counts of 1, 2 and 1 read "4 (1/2/1)".
            FearLabel.text = string.Format("{0} ({1}/{2}/{3})", fear,
                level.StageIFearCards, level.StageIIFearCards, level.StageIIIFearCards);
            EffectsLabel.text = TextHelper.ReplaceTemplates("<b>" + level.GameEffectTitle + ":</b> " + level.GameEffectBody);

            // A null current level counts as 0, so every level above 0 is shown inactive.
            bool isActive = level.LevelNumber <= levelNumber.GetValueOrDefault(0);
            ActiveIndicator.SetActive(isActive);

            if (isActive)
                LevelLabel.color = ActiveNumberColor;

        }

    }
}
