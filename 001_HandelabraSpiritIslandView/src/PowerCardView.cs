/*
 * Draws a power card's cost, speed, elements, power type and border, and routes play and un-play
 * activations to it. Configure sets PowerCard, runs the base setup, then configures the embedded
 * PowerView, which the base does not reach. Each Activate/Deactivate pair stores or clears one
 * activation and its completion handler, adds it to or removes it from the base click activations,
 * and refreshes interactions. A click the base does not handle invokes whichever stored handlers
 * are usable. TransferActivations moves these activations to another PowerCardView.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{

    public class PowerCardView : CardView
    {
        public PowerView PowerView;

        public Image CostSpeedImage;
        public TextMeshProUGUI CostLabel;

        public Image[] ElementImages;
        public GridLayoutGroup ElementGrid;
        public TextMeshProUGUI ArtistLabel;

        public Image PowerTypeImage;
        public Sprite MinorPowerSprite;
        public Sprite MajorPowerSprite;

        public Image TargetingImage;
        public Image TargetingGlowImage;
        public float LineOffset;

        public Image BorderImage;
        public Color MinorPowerBorderColor;
        public Color MajorPowerBorderColor;

        /// <summary>
        /// The controller passed to Configure, cast to PowerCardController; null until Configure
        /// runs.
        /// </summary>
        public PowerCardController PowerCard { get; private set; }

        /// <summary>
        /// The current play activation and its completion handler, set by ActivateForPlayPowerCard
        /// and cleared by DeactivateForPlayPowerCard. NonSerialized keeps Unity from serializing
        /// them.
        /// </summary>
        [System.NonSerialized]
        private PlayPowerCardActivation _playPowerCardActivation;
        [System.NonSerialized]
        Action _playPowerCardCompletionHandler;

        /// <summary>
        /// The un-play counterpart of the play pair above, managed by the Unplay
        /// activate/deactivate methods.
        /// </summary>
        [System.NonSerialized]
        private UnplayPowerCardActivation _unplayPowerCardActivation;
        [System.NonSerialized]
        Action _unplayPowerCardCompletionHandler;

        public override void Configure(CardController card, bool frontSide)
        {
            // Set before base.Configure so overrides that read PowerCard, such as GetBodyText,
            // already see this card if the base setup calls them.
            PowerCard = card as PowerCardController;

            base.Configure(card, frontSide);

            // configure the Power on this card
            // it won't get configured automatically since it uses the `CardController`
            if (PowerView != null)
            {
                PowerView.Configure(PowerCard.PowerController);
            }

            UpdateCostDisplay();

            foreach (var color in ElementImages)
            {
                // Each element image is named after an ElementType member, and that name decides
                // which element the image represents. A name that matches no member makes
                // Enum.Parse throw.
                var element = (ElementType)Enum.Parse(typeof(ElementType), color.name);
                var visible = PowerCard.ElementTypes?.Contains(element) == true;

                // With a grid, hidden elements are deactivated so the layout closes the gaps.
                // Without a grid, only the Image is disabled and its slot stays in place.
                if(ElementGrid != null)
                {
                    color.gameObject.SetActive(visible);
                } else
                {
                    color.enabled = visible;
                }
            }

            // More than three elements tighten the grid at minus 0.7 per element. For example,
            // five elements give a vertical spacing of -3.5.
            if(ElementGrid != null && PowerCard.ElementTypes?.Count() > 3)
            {
                ElementGrid.spacing = new Vector2(0, -PowerCard.ElementTypes.Count() * 0.7f);
            }

            if (ArtistLabel != null)
            {
                ArtistLabel.text = PowerCard.ArtistName;
            }

            if (PowerTypeImage != null)
            {
                // Innate powers show no minor/major badge; all other types choose between the two
                // sprites.
                if (PowerCard.PowerType == PowerType.Innate)
                {
                    PowerTypeImage.gameObject.SetActive(false);
                } else
                {
                    PowerTypeImage.gameObject.SetActive(true);
                    PowerTypeImage.sprite = PowerCard.PowerType == PowerType.Minor ? MinorPowerSprite : MajorPowerSprite;
                }
            }

            if (BorderImage != null)
            {
                if (PowerCard.PowerType == PowerType.Innate)
                {
                    BorderImage.gameObject.SetActive(false);
                }
                else
                {
                    BorderImage.gameObject.SetActive(true);
                    BorderImage.color = PowerCard.PowerType == PowerType.Minor ? MinorPowerBorderColor : MajorPowerBorderColor;
                }
            }
        }

        /// <summary>
        /// Shows the current energy cost, in yellow when it differs from the printed definition
        /// cost. It also picks a speed sprite: Fast or Slow when the speed matches the definition,
        /// otherwise SlowToFast or FastToSlow to show the change.
        /// </summary>
        public void UpdateCostDisplay()
        {
            if (CostLabel != null)
            {
                CostLabel.text = PowerCard.EnergyCost.ToString();
                var color = Color.white;
                if (PowerCard.EnergyCost != PowerCard.PowerCard.PowerCardDefinition.EnergyCost)
                {
                    color = Color.yellow;
                }
                CostLabel.color = color;
            }

            if (CostSpeedImage != null)
            {
                string speedName;
                var power = PowerCard.PowerController.Power;
                if (power.Speed == power.PowerDefinition.Speed)
                {
                    // Speed true means fast. Example: a power defined as slow but now fast loads
                    // the sprite CostSlowToFast.
                    speedName = power.Speed ? "Fast" : "Slow";
                }
                else
                {
                    speedName = power.Speed ? "SlowToFast" : "FastToSlow";
                }
                CostSpeedImage.sprite = SupportAtlas.GetSprite("Cost" + speedName);
            }
        }

        protected override string GetBodyText(bool frontSide)
        {
            // The body comes from PowerBody joined with newlines; frontSide does not affect it.
            return TextHelper.ReplaceTemplates(PowerCard.PowerBody.ToRecursiveString(Environment.NewLine));
        }

        /// <summary>
        /// The base gets the first chance. Only when it declines does the click fire the play
        /// and/or un-play handlers whose activation reports CanBeUsedByView. The returned flag is
        /// the base's, so a click that fires a handler here still returns false.
        /// </summary>
        protected override bool HandleClick()
        {
            bool handled = base.HandleClick();
            if (!handled)
            {
                if (_playPowerCardActivation?.CanBeUsedByView == true)
                {
                    _playPowerCardCompletionHandler?.Invoke();
                }
                if (_unplayPowerCardActivation?.CanBeUsedByView == true)
                {
                    _unplayPowerCardCompletionHandler?.Invoke();
                }
            }
            return handled;
        }

        /// <summary>
        /// Replaces any previously stored play activation and handler, and labels the activation
        /// button "Play Card".
        /// </summary>
        public void ActivateForPlayPowerCard(PlayPowerCardActivation activation, Action completionHandler)
        {
            _playPowerCardActivation = activation;
            _playPowerCardCompletionHandler = completionHandler;

            _clickActivations.Add(activation);

            if (ActivationButton != null)
            {
                ActivationButton.Configure(activation, "Play Card", true, completionHandler: completionHandler);
            }

            UpdateInteractions();
        }

        /// <summary>
        /// Clears the stored pair whichever activation is passed in; only that given activation is
        /// removed from the click list.
        /// </summary>
        public void DeactivateForPlayPowerCard(PlayPowerCardActivation activation)
        {
            _playPowerCardActivation = null;
            _playPowerCardCompletionHandler = null;

            _clickActivations.Remove(activation);

            UpdateInteractions();
        }

        public void UpdateDisplayForPlayPowerCard(PlayPowerCardActivation activation)
        {
            UpdateInteractions();
        }

        /// <summary>
        /// Same as the play path, but for un-playing; the button reads "Un-play Card".
        /// </summary>
        public void ActivateForUnplayPowerCard(UnplayPowerCardActivation activation, Action completionHandler)
        {
            _unplayPowerCardActivation = activation;
            _unplayPowerCardCompletionHandler = completionHandler;

            _clickActivations.Add(activation);

            if (ActivationButton != null)
            {
                ActivationButton.Configure(activation, "Un-play Card", true, completionHandler: completionHandler);
            }

            UpdateInteractions();
        }

        public void DeactivateForUnplayPowerCard(UnplayPowerCardActivation activation)
        {
            _unplayPowerCardActivation = null;
            _unplayPowerCardCompletionHandler = null;

            _clickActivations.Remove(activation);

            UpdateInteractions();
        }

        public void UpdateDisplayForUnplayPowerCard(UnplayPowerCardActivation activation)
        {
            UpdateInteractions();
        }

        /// <summary>
        /// After the base transfer, each stored activation is first activated on the target and
        /// only then deactivated here. Deactivating nulls the fields, so doing it first would pass
        /// nulls to the target. The target must be a PowerCardView.
        /// </summary>
        public override void TransferActivations(CardView toOtherView)
        {
            base.TransferActivations(toOtherView);

            var toOtherPowerView = toOtherView as PowerCardView;

            if (_playPowerCardActivation != null)
            {
                toOtherPowerView.ActivateForPlayPowerCard(_playPowerCardActivation, _playPowerCardCompletionHandler);
                DeactivateForPlayPowerCard(_playPowerCardActivation);
            }
            if (_unplayPowerCardActivation != null)
            {
                toOtherPowerView.ActivateForUnplayPowerCard(_unplayPowerCardActivation, _unplayPowerCardCompletionHandler);
                DeactivateForUnplayPowerCard(_unplayPowerCardActivation);
            }
        }
    }

}
