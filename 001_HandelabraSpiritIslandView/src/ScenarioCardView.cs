/*
 * Fills a scenario card with several parts: flavor text with optional easier and harder sections,
 * the difficulty, a body built from headed sections, and an overlay for one particular scenario.
 * Each block runs only when its anchor label or object is assigned in the prefab. AddBodySection
 * appends a section only when it has lines, so an empty section leaves no heading behind.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{

    public class ScenarioCardView : CardView
    {
        public TextMeshProUGUI FlavorLabel;
        
        public GameObject EasierContainer;
        public TextMeshProUGUI EasierLabel;

        public GameObject HarderContainer;
        public TextMeshProUGUI HarderLabel;

        public TextMeshProUGUI DifficultyLabel;

        public GameObject GuardTheIslesHeartOverlay;

        public override void Configure(CardController card, bool frontSide)
        {
            base.Configure(card, frontSide);

            var scenario = card as ScenarioController;

            if (FlavorLabel != null)
            {
                FlavorLabel.text = TextHelper.ReplaceTemplates(scenario.FlavorText);

                // A null or empty easier or harder body hides its whole container instead of
                // showing an empty label.
                if(scenario.NotablyEasierBody != null && scenario.NotablyEasierBody.Any())
                {
                    EasierLabel.text = TextHelper.ReplaceTemplates(scenario.NotablyEasierBody.ToRecursiveString(Environment.NewLine));
                } else
                {
                    EasierContainer.SetActive(false);
                }
                
                if(scenario.NotablyHarderBody != null && scenario.NotablyHarderBody.Any())
                {
                    HarderLabel.text = TextHelper.ReplaceTemplates(scenario.NotablyHarderBody.ToRecursiveString(Environment.NewLine));
                } else
                {
                    HarderContainer.SetActive(false);
                }
            }

            if (DifficultyLabel != null)
            {
                DifficultyLabel.text = string.Format("Difficulty {0}", scenario.Difficulty);

                var sb = new StringBuilder();
                // The introduction comes first, with no heading and no trailing blank line. Each
                // later section gets a styled heading and a blank line after it.
                AddBodySection(sb, null, scenario.IntroductionBody, false);
                AddBodySection(sb, "RULES CHANGES", scenario.RulesChangesBody);
                AddBodySection(sb, "SETUP CHANGES", scenario.SetupChangesBody);
                AddBodySection(sb, "VICTORY", scenario.Victory);
                // The loss condition is a single string, so it is wrapped in a one-element array
                // to reuse the section helper.
                if (!string.IsNullOrEmpty(scenario.AdditionalLossCondition))
                {
                    AddBodySection(sb, "ADDITIONAL LOSS CONDITION", new[] { scenario.AdditionalLossCondition });
                }

                BodyLabel.text = TextHelper.ReplaceTemplates(sb.ToString());
            }

            if (GuardTheIslesHeartOverlay != null)
            {
                // The overlay is visible only for the scenario whose identifier is
                // GuardTheIslesHeart.
                GuardTheIslesHeartOverlay.SetActive(scenario.Identifier == "GuardTheIslesHeart");
            }
        }

        /// <summary>
        /// Example: heading VICTORY with two lines appends the styled heading line, both lines,
        /// then a blank line. Null or empty lines append nothing, not even the heading. The heading
        /// uses TextMeshPro rich text tags for indent and style S1.
        /// </summary>
        private void AddBodySection(StringBuilder sb, string heading, IEnumerable<string> lines, bool addSpacer = true)
        {
            if (lines != null && lines.Any())
            {
                if (!string.IsNullOrEmpty(heading))
                {
                    sb.AppendLine($"<indent=0><style=S1>{heading}</style></indent>");
                }

                foreach (var line in lines)
                {
                    sb.AppendLine(line);
                }

                if (addSpacer)
                {
                    sb.AppendLine();
                }
            }
        }
    }

}
