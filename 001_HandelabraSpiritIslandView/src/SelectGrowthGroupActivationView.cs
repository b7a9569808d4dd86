/*
 * Lets the player pick one growth group by handing the growth-group activation to the spirit view
 * that owns it. Activate runs the base setup and then enables selection on that spirit view. It
 * passes along any restricted choice from the base class, and the view's callback submits the
 * clicked group through IntendActivation. Deactivate undoes this on the same spirit view and
 * returns the base result unchanged. ShowTutorialEffect highlights the choices on that spirit's
 * growth panel, using the same restricted choice.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System.Linq;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class SelectGrowthGroupActivationView : ActivationView
    {
        public override void Activate(Activation activation, bool allowProceed)
        {
            base.Activate(activation, allowProceed);
            var sgg = activation as SelectGrowthGroupActivation;

            Debug.Log($"SelectGrowthGroup Activate: {sgg.GrowthGroupChoices.Select((c) => { return c.Identifier; }).ToRecursiveString(", ")}");
            // The restricted choice from the base class goes to the spirit view together with the
            // activation. The callback receives whichever group was clicked and submits it as this
            // activation's choice.
            GameViewController.FindSpiritView(sgg.SpiritController).ActivateForSelectGrowthGroup(sgg, GetRestrictedChoice(activation), (group) =>
            {
                IntendActivation(activation, allowProceed, group);
            });
        }

        public override bool Deactivate(Activation activation)
        {
            var oldCanBeUsedByView = base.Deactivate(activation);

            var sgg = activation as SelectGrowthGroupActivation;

            Debug.Log($"SelectGrowthGroup Deactivate: {sgg.GrowthGroupChoices.Select((c) => { return c.Identifier; }).ToRecursiveString(", ")}");
            GameViewController.FindSpiritView(sgg.SpiritController).DeactivateForSelectGrowthGroup(sgg);

            return oldCanBeUsedByView;
        }

        protected override string GetHintText(Activation activation)
        {
            return "Click a growth group to use it.";
        }

        public override void ShowTutorialEffect(Activation activation, bool show)
        {
            base.ShowTutorialEffect(activation, show);
            var sgg = activation as SelectGrowthGroupActivation;
            var spiritView = GameViewController.FindSpiritView(sgg.SpiritController);
            spiritView.GrowthPanel.ShowTutorialEffectsForSelectGrowthGroup(sgg, GetRestrictedChoice(sgg), show);
        }
    }
}
