/*
 * Fills a power's target bar with a speed icon, a range label and a target label, each only when
 * its UI element is assigned. The speed icon is looked up in the sprite atlas by a name built from
 * the power's speed. Range and target text are built from brace tokens that
 * TextHelper.ReplaceTemplates expands. Each element is overwritten on every call, so Configure can
 * be called again for a different power.
 */
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;

namespace Handelabra.SpiritIsland.View
{
    public class TargetBarView : BaseView
    {
        public UnityEngine.UI.Image SpeedImage;
        /// <summary>
        /// Holds the speed sprites, which are looked up by names of the form Speed plus a key such
        /// as Fast or SlowToFast.
        /// </summary>
        public SpriteAtlas SpriteAtlas;
        public TextMeshProUGUI RangeLabel;
        public TextMeshProUGUI TargetLabel;
        public TextMeshProUGUI TargetTypeLabel;

        public void Configure(Power power)
        {
            if (SpeedImage != null)
            {
                string speedLocalizationKey;
                
                // Speed is a bool where true selects Fast. When the current speed matches the
                // definition, the plain key is used. Otherwise the change is shown, so a power
                // defined slow but now fast gets the sprite "SpeedSlowToFast".
                if(power.Speed == power.PowerDefinition.Speed)
                {
                    speedLocalizationKey = power.Speed ? "Fast" : "Slow";
                }
                else
                {
                    speedLocalizationKey = power.Speed ? "SlowToFast" : "FastToSlow";
                }

                SpeedImage.sprite = SpriteAtlas.GetSprite($"Speed{speedLocalizationKey}");
            }

            if (RangeLabel != null)
            {
                string rangeText = "";

                // A null RangeDistance produces only the RangeNone token. Otherwise the text
                // starts with a negative space, then adds optional sacred-site and land-type
                // tokens, then the arrow. A sacred-site power with range 1 yields
                // "<space=-.4em>{SacredSite}{RangeArrow1}" before expansion.
                if(power.RangeDistance != null)
                {             
                    rangeText += "<space=-.4em>";

                    if (power.RangeSacredSite)
                    {
                        rangeText += "{SacredSite}";
                    }

                    // A null or empty land-type list adds nothing, because the null-conditional
                    // result falls back to false.
                    if(power.RangeLandTypes?.Any() ?? false)
                    {
                        rangeText += "{" + power.RangeLandTypes.ToRecursiveString() + "}";
                    }

                    // The doubled braces in the interpolated string produce literal braces, so
                    // range 2 becomes the token {RangeArrow2}.
                    rangeText += $"{{RangeArrow{power.RangeDistance}}}";
                }
                else
                {
                    rangeText = "{RangeNone}";
                }

                RangeLabel.text = TextHelper.ReplaceTemplates(rangeText);
            }

            if(TargetLabel != null)
            {
                string targetText = "";
                // usesArticle is cleared only for the two spirit targets. It decides whether
                // TargetTypeLabel reads "Target" or "Target Land".
                bool usesArticle = true;
    
                switch(power.TargetType)
                {
                    case TargetType.AnotherSpirit:
                        targetText = "ANOTHER {Spirit}";
                        usesArticle = false;
                        break;
                    case TargetType.AnySpirit:
                        targetText = "ANY {Spirit}";
                        usesArticle = false;
                        break;
                    case TargetType.Coastal:
                        targetText = "COASTAL";
                        break;
                    case TargetType.AnyLand:
                        targetText = "ANY";
                        break;
                    case TargetType.Inland:
                        targetText = "INLAND";
                        break;
                    case TargetType.LandWithBlight:
                        targetText = "{Blight}";
                        break;
                    case TargetType.LandWithNoBlight:
                        // The negative space pulls the Without token back over the preceding text.
                        targetText = "{Blight}<space=-1.5em>{Without}";
                        break;
                    case TargetType.LandWithDahan:
                        targetText = "{Dahan}";
                        break;
                    case TargetType.LandWithInvaders:
                        targetText = "INVADERS";
                        break;
                    case TargetType.LandWithNoInvaders:
                        targetText = "INVADE<space=-1.8em>{Without}RS";
                        break;
                    default:
                        // Any other target type falls back to its enum name wrapped in braces, so
                        // it is expanded as a template token of the same name.
                        targetText = $"{{{power.TargetType}}}";
                        break;
                }

                TargetLabel.text = TextHelper.ReplaceTemplates(targetText);

                // TargetTypeLabel is only set inside the TargetLabel check, so it stays unchanged
                // when TargetLabel is unassigned.
                if(TargetTypeLabel != null)
                {
                    TargetTypeLabel.text = usesArticle ? "Target Land" : "Target";
                }
            }
        }
    }
}
