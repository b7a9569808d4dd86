/*
 * Shows a defend amount and manages a fixed pool of effect indicator slots. Show calls pick an
 * EffectIndicator from the serialized array. For a status effect with a source power view, that is
 * a slot already tied to the same power; otherwise it is the first inactive one. The chosen slot
 * is activated, configured and recorded in a dictionary keyed by the effect's controller, which
 * HideStatusEffect uses to clean it up and deactivate it. When no slot qualifies, the effect is
 * not shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class DefendIndicator : BaseView
    {
        public GameObject DefendObject;
        public TMP_Text DefendLabel;
        public EffectIndicator[] EffectIndicators;

        [NonSerialized]
        private Dictionary<BaseController, EffectIndicator> _effectIndicators = new Dictionary<BaseController, EffectIndicator>();

        public void ShowDefense(int amount)
        {
            // Zero or negative amounts hide the defend object, so 0 hides it while 3 shows it with
            // the label "3".
            if (amount > 0)
            {
                DefendObject.SetActive(true);
                if (DefendLabel != null) // defend label is optional - board defend tokens don't have one
                {
                    DefendLabel.text = amount.ToString();
                }
            }
            else
            {
                DefendObject.SetActive(false);
            }
        }

        public void ShowStatusEffect(StatusEffectController effect, PowerView sourcePowerView = null)
        {
            Debug.Log("ShowStatusEffect: " + effect, this);

            EffectIndicator effectIndicator = null;

            // Focus on a particular section of card when viewing card
            if (sourcePowerView != null)
            {
                // May return a slot that is already active; the null-conditional skips slots with
                // no source power view.
                effectIndicator = EffectIndicators.FirstOrDefault(v => v.SourcePowerView?.Power == sourcePowerView.Power);
            }

            // No particular card now, just grab some indicator
            if (effectIndicator == null)
            {
                effectIndicator = EffectIndicators.FirstOrDefault(v => !v.gameObject.activeSelf);
            }

            if (effectIndicator != null)
            {
                effectIndicator.gameObject.SetActive(true);
                effectIndicator.Configure(effect, sourcePowerView);
                // Indexer assignment replaces any earlier entry for the same effect instead of
                // throwing.
                _effectIndicators[effect] = effectIndicator;
            }
        }

        public void ShowScenarioEffect(ScenarioController scenario)
        {
            EffectIndicator effectIndicator = EffectIndicators.FirstOrDefault(v => !v.gameObject.activeSelf);

            if (effectIndicator != null)
            {
                effectIndicator.gameObject.SetActive(true);
                effectIndicator.Configure(scenario);
                _effectIndicators[scenario] = effectIndicator;
            }
        }

        public void HideStatusEffect(StatusEffectController effect)
        {
            EffectIndicator effectIndicator;
            // Effects that were never shown, or were already hidden, are not in the dictionary and
            // are ignored.
            if (_effectIndicators.TryGetValue(effect, out effectIndicator))
            {
                effectIndicator.Cleanup();
                effectIndicator.gameObject.SetActive(false);
                _effectIndicators.Remove(effect);
            }
        }
    }
}
