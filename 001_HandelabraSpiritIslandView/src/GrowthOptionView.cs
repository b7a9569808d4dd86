/*
 * Renders a single growth option as a title plus one of two layouts chosen by its growth type. The
 * first is an icon, with a number label for energy, power cards and card plays. The second is
 * templated add-presence text ending in a range arrow. A marker shows while the option has not
 * been used this turn, refreshed on configuration, on enable and when the owning group is
 * activated.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class GrowthOptionView : BaseView
    {
        public TextMeshProUGUI TitleLabel;
        public SpriteAtlas SpriteAtlas;

        public Image MainIcon;
        public TextMeshProUGUI MainIconLabel;
        public TextMeshProUGUI AddPresenceLabel;

        public GameObject WillBeUsedIndicator;

        [NonSerialized]
        private GrowthOptionController _growthOption;

        public void Configure(GrowthOptionController growthOption)
        {
            _growthOption = growthOption;

            TitleLabel.text = growthOption.Title;

            bool showMainIcon = false;
            bool showMainIconLabel = false;
            bool showAddPresenceLabel = false;
            // An unlisted growth type logs a warning and pauses the editor via Debug.Break, and
            // leaves icon, number and presence text all hidden.
            switch (growthOption.GrowthType)
            {
                case GrowthType.ReclaimCards:
                case GrowthType.GatherPresenceEachOcean:
                case GrowthType.PushPresenceEachOcean:
                    showMainIcon = true;
                    break;
                case GrowthType.GainEnergy:
                case GrowthType.GainPowerCard:
                case GrowthType.CardPlayThisTurn:
                    showMainIcon = true;
                    showMainIconLabel = true;
                    break;
                case GrowthType.AddPresenceJungleWetland:
                case GrowthType.AddPresenceDahan:
                case GrowthType.AddPresenceDahanInvaders:
                case GrowthType.AddPresence:
                    showAddPresenceLabel = true;
                    break;
                case GrowthType.AddPresenceCoastal:
                    showAddPresenceLabel = true;
                    break;
                default:
                    Debug.LogWarning("Unhandled GrowthType: " + growthOption.GrowthType);
                    Debug.Break();
                    break;
            }

            MainIcon.gameObject.SetActive(showMainIcon);
            if (showMainIcon)
            {
                // The icon sprite is named after the growth type, except that reclaiming exactly
                // one card uses the "ReclaimOne" sprite.
                string value = growthOption.GrowthType.ToString();
                if(growthOption.GrowthType == GrowthType.ReclaimCards && growthOption.Number == 1)
                {
                    value = "ReclaimOne";
                }
                MainIcon.sprite = SpriteAtlas.GetSprite(value);
            }

            MainIconLabel.gameObject.SetActive(showMainIconLabel);
            if (showMainIconLabel)
            {
                string prefix = "";
                // Only energy and power cards get "+", so GainEnergy 2 reads "+2" and
                // CardPlayThisTurn 1 reads "1".
                if(growthOption.GrowthType == GrowthType.GainEnergy || growthOption.GrowthType == GrowthType.GainPowerCard)
                {
                    prefix = "+";
                }
                MainIconLabel.text = string.Format("{0}{1}", prefix, growthOption.Number);
            }

            AddPresenceLabel.gameObject.SetActive(showAddPresenceLabel);
            if (showAddPresenceLabel)
            {
                // Builds template text for ReplaceTemplates: AddPresenceDahan with Number 2
                // becomes "+ {Presence}{BR}{Dahan}{BR}{RangeArrow2}", while plain AddPresence adds
                // no terrain line.
                string addPresenceText = "+ {Presence}{BR}";
                switch (growthOption.GrowthType)
                {
                    case GrowthType.AddPresenceDahan:
                        addPresenceText += "{Dahan}{BR}";
                        break;
                    case GrowthType.AddPresenceDahanInvaders:
                        addPresenceText += "{Dahan} <i>or</i> INVADERS{BR}";
                        break;
                    case GrowthType.AddPresenceJungleWetland:
                        addPresenceText += "{JungleWetland}{BR}";
                        break;
                    case GrowthType.AddPresenceCoastal:
                        addPresenceText += "COASTAL{BR}";
                        break;
                }
                // Doubled braces in the format string are literal braces, so Number 1 yields
                // "{RangeArrow1}".
                addPresenceText += string.Format("{{RangeArrow{0}}}", growthOption.Number);
                AddPresenceLabel.text = TextHelper.ReplaceTemplates(addPresenceText);
            }

            UpdateWillBeUsedIndicator();
        }

        public void UpdateWillBeUsedIndicator()
        {
            if (WillBeUsedIndicator != null)
            {
                // Comparing with false means a missing controller or option (null) hides the
                // marker; it shows only when UsedThisTurn is actually false.
                WillBeUsedIndicator.SetActive(_growthOption?.GrowthOption?.UsedThisTurn == false);
            }
        }

        /// <summary>
        /// Refreshes when the view becomes active again, since the option may have been used while
        /// it was hidden.
        /// </summary>
        void OnEnable()
        {
            UpdateWillBeUsedIndicator();
        }
    }
}
