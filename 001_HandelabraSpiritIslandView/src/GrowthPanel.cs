/*
 * Builds and drives the growth area of a spirit panel. Configure destroys earlier group views and
 * dividers, then creates one GrowthGroupView for the always-applied group if there is one, and one
 * per choosable group with divider lines between. All of them share a cell size chosen by the
 * total option count. The activate and deactivate methods show or hide the panel and forward the
 * select-growth activation to the views of the activation's choices, optionally narrowed to one
 * identifier. TransferActivations hands pending activations to another panel's matching views
 * without animation.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class GrowthPanel : SpiritSubPanel
    {
        public GrowthGroupView GrowthGroupViewPrefab;
        public GameObject GrowthDividerLinePrefab;
        public TextMeshProUGUI HeadingLabel;
        public GameObject AlwaysHeading;

        [NonSerialized]
        private Dictionary<GrowthGroupController, GrowthGroupView> _growthGroupViews = new Dictionary<GrowthGroupController, GrowthGroupView>();

        [NonSerialized]
        private List<GameObject> _dividers = new List<GameObject>();

        /// <summary>
        /// Indexed by the total number of growth options across all groups, so it needs an entry
        /// for every count a spirit can have.
        /// </summary>
        public Vector2[] OptionCellSizes;

        public override void Configure(SpiritController spirit)
        {
            base.Configure(spirit);
            name = spirit.ShortTitle + " Growth Panel";

            foreach (GrowthGroupView view in _growthGroupViews.Values)
            {
                Destroy(view.gameObject);
            }
            foreach (GameObject line in _dividers)
            {
                Destroy(line);
            }
            _growthGroupViews.Clear();
            _dividers.Clear();

            // Counts options over AllGrowthGroupControllers, e.g. an always group of 1 plus two
            // groups of 3 gives 7 and uses OptionCellSizes[7].
            int totalGrowthOptions = spirit.AllGrowthGroupControllers.SelectMany(g => g.GrowthOptionControllers).Count();
            Vector2 cellSize = OptionCellSizes[totalGrowthOptions];

            if(spirit.AlwaysGrowthGroupController != null)
            {
                // The always group is added first so it sits at the top in the single-option
                // colour, and the heading drops "(PICK ONE)".
                AddGroup(spirit.AlwaysGrowthGroupController, spirit.AlwaysGrowthGroupController.GrowthOptionControllers.First(), cellSize, true);
                HeadingLabel.text = "GROWTH";
                AlwaysHeading.SetActive(true);
            }
            else
            {
                AlwaysHeading.SetActive(false);
                HeadingLabel.text = "GROWTH (PICK ONE)";
            }


            // Dividers go only between choosable groups, so 3 groups get 2 dividers.
            bool first = true;
            foreach (GrowthGroupController growthGroup in spirit.GrowthGroupControllers)
            {
                if(!first)
                {
                    GameObject divider = Instantiate(GrowthDividerLinePrefab, transform);
                    _dividers.Add(divider);
                }
                first = false;
                AddGroup(growthGroup, null, cellSize);
            }
        }

        private void AddGroup(GrowthGroupController group, GrowthOptionController singleOption, Vector2 cellSize, bool useAlwaysOptionColor = false)
        {
            GrowthGroupView view = Instantiate(GrowthGroupViewPrefab, transform);
            if (group != null)
            {
                view.Configure(group, cellSize, useAlwaysOptionColor);
                _growthGroupViews[group] = view;
            }
        }

        public void ActivateForSelectGrowthGroup(SelectGrowthGroupActivation activation, string restrictedChoice, Action<GrowthGroupController> completionHandler)
        {
            // If the panel cannot be shown it is minimized instead, but the group views are still
            // activated below.
            if(CanShow())
            {
                EffectsHelper.PlayEffect("GrowthPanel-Enter");
                Show(true);
            }
            else
            {
                Minimize();
            }
            foreach (GrowthGroupController choice in activation.GrowthGroupChoices)
            {
                // A null restrictedChoice activates every choice; otherwise only the group whose
                // identifier matches is activated.
                if (restrictedChoice == null || choice.Identifier == restrictedChoice)
                {
                    if(_growthGroupViews.ContainsKey(choice))
                    {
                        _growthGroupViews[choice].ActivateForSelectGrowthGroup(activation, completionHandler);
                    }
                    else
                    {
                        Debug.LogWarning("Growth group not known: " + choice);
                        Debug.LogWarning("Known groups: " + _growthGroupViews.Keys.ToRecursiveString(", "));
                    }
                }
            }
        }

        public void DeactivateForSelectGrowthGroup(SelectGrowthGroupActivation activation)
        {
            EffectsHelper.PlayEffect("GrowthPanel-Exit");
            Show(false);
            foreach (GrowthGroupController choice in activation.GrowthGroupChoices)
            {
                // Unlike activation, this indexes every choice with no check, so each choice must
                // have a view from Configure.
                _growthGroupViews[choice].DeactivateForSelectGrowthGroup(activation);
            }
        }

        public void ShowTutorialEffectsForSelectGrowthGroup(SelectGrowthGroupActivation activation, string restrictedChoice, bool show)
        {
            foreach (GrowthGroupController choice in activation.GrowthGroupChoices)
            {
                if (restrictedChoice == null || choice.Identifier == restrictedChoice)
                {
                    _growthGroupViews[choice].ShowTutorialEffects(show);
                }
            }
        }

        public void TransferActivations(GrowthPanel toOtherView)
        {
            // Animation is turned off on both panels so the hide and show swap happens instantly,
            // and it is restored afterwards. The other panel must have a view for every group that
            // holds an activation here.
            AnimateShowHide = false;
            toOtherView.AnimateShowHide = false;
            bool any = false;
            foreach (KeyValuePair<GrowthGroupController, GrowthGroupView> pair in _growthGroupViews)
            {
                if (pair.Value.HasActivation)
                {
                    GrowthGroupView toOtherGroup = toOtherView._growthGroupViews[pair.Key];
                    pair.Value.TransferActivations(toOtherGroup);
                    any = true;
                }
            }
            // The panels swap visibility only if at least one activation actually moved.
            if (any)
            {
                Show(false);
                toOtherView.Show(true);
            }
            AnimateShowHide = true;
            toOtherView.AnimateShowHide = true;
        }
    }
}
