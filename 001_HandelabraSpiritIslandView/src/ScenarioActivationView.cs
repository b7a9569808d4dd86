/*
 * Shows one button while the engine says the view may use a scenario activation, and intends the
 * activation when the button is clicked. UpdateButton recomputes visibility on activate, on each
 * display update and on deactivate. Deactivate also removes all click listeners, so listeners
 * added by Activate do not pile up across activations.
 */
using UnityEngine;
using UnityEngine.UI;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class ScenarioActivationView : ActivationView
    {
        public ActivationButton ActivationButton;

        public override void Activate(Activation activation, bool allowProceed)
        {
            ScenarioActivation sa = activation as ScenarioActivation;
            Debug.Log(string.Format("ScenarioActivationView.Activate: {0} {1}", sa, sa.CanBeUsedByView));

            base.Activate(activation, allowProceed);
            
            UpdateButton(sa);
            // The listener captures the allowProceed value given to this Activate call and passes
            // it on each click.
            ActivationButton.Button.onClick.AddListener(delegate ()
            {
                Debug.Log(string.Format("ScenarioActivationView button clicked: {0} {1}", sa, sa.CanBeUsedByView));
                IntendActivation(sa, allowProceed);
            });
        }

        public override void UpdateDisplay(Activation activation)
        {
            ScenarioActivation sa = activation as ScenarioActivation;
            base.UpdateDisplay(activation);
            UpdateButton(sa);
       }

        public override bool Deactivate(Activation activation)
        {
            ScenarioActivation sa = activation as ScenarioActivation;
            Debug.Log(string.Format("ScenarioActivationView.Deactivate: {0} {1}", sa, sa.CanBeUsedByView));
            bool result = base.Deactivate(activation);

            UpdateButton(sa);
            ActivationButton.Button.onClick.RemoveAllListeners();
            return result;
        }

        private void UpdateButton(ScenarioActivation sa)
        {
            // Visibility is the only state kept: the button is shown exactly while CanBeUsedByView
            // is true.
            bool show = sa.CanBeUsedByView;
            ActivationButton.gameObject.SetActive(show);
        }
    }
}
