/*
 * Fills an adversary card from its controller after the base card setup. It sets the loss
 * condition and stage II escalation text, fills one level view per adversary level, and shows the
 * current level number tinted with the adversary's color. Each label slot is optional and is
 * skipped when unassigned, while the card passed in is read as an AdversaryController.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class AdversaryCardView : CardView
    {
        public TextMeshProUGUI AdditionalLossConditionLabel;
        public TextMeshProUGUI StageIIEscalationLabel;
        public AdversaryLevelView[] LevelViews;
        public TextMeshProUGUI ActiveLevelLabel;
        public ColorLibrary ColorLibrary;

        public override void Configure(CardController card, bool frontSide)
        {
            base.Configure(card, frontSide);
            AdversaryController adversary = card as AdversaryController;
            
            // Both the title and the body must be non-empty; otherwise the label keeps whatever
            // text it already had.
            if (AdditionalLossConditionLabel != null &&
                !string.IsNullOrEmpty(adversary.AdditionalLossCondition) &&
                !string.IsNullOrEmpty(adversary.AdditionalLossConditionTitle))
            {
                // The title is bolded and templates in the combined string are replaced, so title
                // T and body B give "<b>T:</b> B" before replacement.
                AdditionalLossConditionLabel.text = TextHelper.ReplaceTemplates("<b>" + adversary.AdditionalLossConditionTitle + ":</b> " + adversary.AdditionalLossCondition);
            }

            if (StageIIEscalationLabel != null)
            {
                StageIIEscalationLabel.text = TextHelper.ReplaceTemplates("<b>" + adversary.StageIIEscalationTitle + ":</b> " + adversary.StageIIEscalationBody);
            }

            // Levels are filled only when there are at least as many views as levels. Each level
            // fills the view at its index; views past the last level are left as they are.
            if (LevelViews != null && LevelViews.Length >= adversary.AdversaryLevelControllers.Count())
            {
                for (int i = 0; i < adversary.AdversaryLevelControllers.Count(); i++)
                {
                    // Each level view gets the adversary's current level so it can decide whether
                    // to mark itself active.
                    LevelViews[i].Configure(adversary.AdversaryLevelControllers.ElementAt(i), adversary.Level);
                }
            }

            if (ActiveLevelLabel != null)
            {
                ActiveLevelLabel.text = string.Format("{0}", adversary.Level);
                // The color is looked up by the adversary identifier, so the library needs an
                // entry for each adversary shown here.
                ActiveLevelLabel.color = ColorLibrary.colors[adversary.Identifier];
            }

        }

    }

}
