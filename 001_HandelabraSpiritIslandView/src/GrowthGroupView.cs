/*
 * Shows one growth group as a button holding a GrowthOptionView for each of its options. The
 * button is clickable only between ActivateForSelectGrowthGroup and
 * DeactivateForSelectGrowthGroup. A click hands the group to the stored completion handler if the
 * activation can be used by the view. TransferActivations moves that pending choice to another
 * view of the same group.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class GrowthGroupView : BaseView
    {
        public GrowthOptionView GrowthOptionViewPrefab;
        public Transform OptionParent;
        public Button Button;
        public Image BackgroundImage;
        public Image ButtonImage;
        public Color SingleOptionColor;

        public GridLayoutGroup Grid;

        /// <summary>
        /// True while an activation is stored, i.e. between activate and deactivate; GrowthPanel
        /// uses it to decide what to transfer.
        /// </summary>
        public bool HasActivation
        {
            get
            {
                return _selectGrowthGroupActivation != null;
            }
        }

        [NonSerialized]
        private GrowthGroupController _growthGroup;

        [NonSerialized]
        private SelectGrowthGroupActivation _selectGrowthGroupActivation;
        [NonSerialized]
        private Action<GrowthGroupController> _selectGrowthGroupCompletionHandler;

        /// <summary>
        /// Cell size is set before option views are created so they lay out at that size; option
        /// views are added on each call without clearing earlier ones.
        /// </summary>
        public void Configure(GrowthGroupController growthGroup, Vector2 cellSize, bool useAlwaysOptionColor = false)
        {
            _growthGroup = growthGroup;

            Grid.cellSize = cellSize;

            if(useAlwaysOptionColor)
            {
                BackgroundImage.color = SingleOptionColor;
                ButtonImage.color = SingleOptionColor;
            }

            foreach (GrowthOptionController growthOption in growthGroup.GrowthOptionControllers)
            {
                GrowthOptionView view = Instantiate(GrowthOptionViewPrefab, OptionParent);
                view.Configure(growthOption);
            }
        }

        /// <summary>
        /// Does nothing if no activation is stored or it cannot currently be used by the view.
        /// </summary>
        public void Clicked()
        {
            if (_selectGrowthGroupActivation?.CanBeUsedByView ?? false)
            {
                EffectsHelper.PlayEffect("Click-Light");
                _selectGrowthGroupCompletionHandler(_growthGroup);
            }
        }

        public void ActivateForSelectGrowthGroup(SelectGrowthGroupActivation activation, Action<GrowthGroupController> completionHandler)
        {
            _selectGrowthGroupActivation = activation;
            _selectGrowthGroupCompletionHandler = completionHandler;
            Button.interactable = true;
            // Option indicators are refreshed here because options may have been used since the
            // views were configured.
            GrowthOptionView[] growthOptionViews = OptionParent.GetComponentsInChildren<GrowthOptionView>();
            foreach (GrowthOptionView growthOptionView in growthOptionViews)
            {
                growthOptionView.UpdateWillBeUsedIndicator();
            }
        }

        public void DeactivateForSelectGrowthGroup(SelectGrowthGroupActivation activation)
        {
            _selectGrowthGroupActivation = null;
            _selectGrowthGroupCompletionHandler = null;
            Button.interactable = false;
        }

        /// <summary>
        /// The other view is activated first, because deactivating this one clears the very
        /// activation and handler being handed over.
        /// </summary>
        public void TransferActivations(GrowthGroupView toOtherView)
        {
            toOtherView.ActivateForSelectGrowthGroup(_selectGrowthGroupActivation, _selectGrowthGroupCompletionHandler);
            DeactivateForSelectGrowthGroup(_selectGrowthGroupActivation);
        }
    }
}
