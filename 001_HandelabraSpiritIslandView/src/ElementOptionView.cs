/*
 * Displays one element-threshold option of a power card. It shows the element text and body text,
 * and a grid of element icons drawn filled or empty against what the spirit holds. It highlights
 * the option in the spirit's colour when the spirit meets the threshold, and shows an achievement
 * icon when in the card browser scene. Configure fills everything in one pass, but the grid icons
 * are created hidden and Update reveals them after narrowing the cells if the view is wider than
 * its parent. UpdateForUsePower wires the ignore toggle to the activation view, and through the
 * shared dictionary of option views it refreshes every listed view's toggle and label colour
 * whenever one changes.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using U2D = UnityEngine.U2D;


namespace Handelabra.SpiritIsland.View
{
    public class ElementOptionView : MonoBehaviour
    {
        public TextMeshProUGUI ElementsLabel;
        public LayoutElement ElementsLayoutElement;
        public TextMeshProUGUI BodyLabel;
        public Image CanUseIndicator;
        public ColorLibrary ColorLibrary;

        /// <summary>
        /// Minimum width given to the element label per element type with a nonzero cost, e.g.
        /// factor 20 and costs in Fire and Water give minWidth 40.
        /// </summary>
        public float ElementsWidthFactor;
        /// <summary>
        /// Body text longer than this many characters, counted before template replacement,
        /// switches BodyLabel to ReducedBodyFontSize.
        /// </summary>
        public int ReducedBodyThreshold;
        public float ReducedBodyFontSize;

        public GridLayoutGroup ElementGrid;
        public Image ElementImagePrefab;
        public U2D.SpriteAtlas ElementSpriteAtlas;

        public Toggle IgnoreToggle;
        public TextMeshProUGUI FullLabel;

        // Used for achivements
        public Image AchievementIndicator;
        public U2D.SpriteAtlas AchievementSpriteAtlas;

        /// <summary>
        /// Stays false until Update has fitted the grid and shown its icons; while false, Configure
        /// creates new icons hidden so they never appear at an oversized width.
        /// </summary>
        private bool _widthAdjusted = false;

        [NonSerialized]
        private PowerElementOption _option;

        [NonSerialized]
        private Dictionary<PowerElementOption, ElementOptionView> _optionViews;

        /// <summary>
        /// Each part is filled only if its reference is assigned, so prefab variants can leave out
        /// labels, grid or indicators.
        /// </summary>
        public void Configure(PowerController power, PowerElementOption option, SpiritController spirit, Dictionary<PowerElementOption, ElementOptionView> optionViews)
        {
            _option = option;
            _optionViews = optionViews;

            if (ElementsLabel != null)
            {
                ElementsLabel.text = TextHelper.GetElementText(option);
            }

            if(BodyLabel != null)
            {
                BodyLabel.text = TextHelper.ReplaceTemplates(option.Body);
                if(option.Body.Length > ReducedBodyThreshold)
                {
                    BodyLabel.fontSize = ReducedBodyFontSize;
                }
            }

            if (ElementsLayoutElement != null)
            {
                // Counts element types with a positive cost, not total elements: Fire 2 and Water
                // 1 gives 2.
                int numElements = option.CostElements.Values.Where(e => e > 0).Count();
                ElementsLayoutElement.minWidth = numElements * ElementsWidthFactor;
            }

            if (CanUseIndicator != null)
            {
                // With no spirit the option counts as unusable, and the toggle's checkmark graphic
                // is hidden along with the indicator.
                bool canUse = (spirit != null && spirit.DoesHaveEnoughElementsToUsePowerElementOption(option));
                CanUseIndicator.gameObject.SetActive(canUse);
                IgnoreToggle.graphic.gameObject.SetActive(canUse);
                if (spirit != null)
                {
                    Color color = ColorLibrary.colors[spirit.Identifier];
                    // The spirit's colour from the library, at half opacity so the option behind
                    // stays readable.
                    color.a = 0.5f;
                    CanUseIndicator.color = color;
                }
            }

            if (ElementGrid != null)
            {
                // Clears icons from any earlier Configure so reconfiguring does not duplicate
                // them.
                ElementGrid.transform.DestroyAllChildren();
                foreach (ElementType elementType in Enum.GetValues(typeof(ElementType)))
                {
                    int numElements = option.CostElements[elementType];
                    int numSpirit = spirit.GetNumberOfElements(elementType);
                    for (int i = 0; i < numElements; i++)
                    {
                        Image image = Instantiate(ElementImagePrefab, ElementGrid.transform);
                        string spriteName = elementType.ToString();
                        // One icon per required element, empty once the index reaches what the
                        // spirit holds: cost Fire 3 with the spirit holding 1 gives "Fire",
                        // "FireEmpty", "FireEmpty".
                        if(numSpirit <= i)
                        {
                            spriteName += "Empty";
                        }
                        image.sprite = ElementSpriteAtlas.GetSprite(spriteName);
                        if (!_widthAdjusted)
                        {
                            image.enabled = false;
                        }
                    }
                }
            }

            if (FullLabel != null)
            {
                // The full label joins element text, a colon and the body, e.g. "<elements>:" on
                // one line and the body on the next.
                StringBuilder builder = new StringBuilder();
                builder.Append(TextHelper.GetElementText(option));
                builder.AppendLine(":");
                builder.AppendLine(TextHelper.ReplaceTemplates(option.Body));
                FullLabel.text = builder.ToString();
            }

            if(AchievementIndicator != null)
            {
                bool inCardBrowser = SceneManager.GetActiveScene().name == "CardBrowser";
                AchievementIndicator.gameObject.SetActive(inCardBrowser);
                if (inCardBrowser)
                {
                    string resource = "ReachAllThresholds";
                    // Sprite name gets an "_Unearned" suffix when the threshold has not been
                    // reached for this power and option.
                    if(!SISocialHelper.HasThresholdBeenReached(power, option))
                    {
                        resource += "_Unearned";
                    }
                    AchievementIndicator.sprite = AchievementSpriteAtlas.GetSprite(resource);
                }
            }
        }

        /// <summary>
        /// Does its work once, on the first frame with a grid after Configure; if this view is
        /// wider than its parent, each cell shrinks to an equal share, e.g. parent 300 wide with 6
        /// icons gives cells 50 wide.
        /// </summary>
        private void Update()
        {
            if (ElementGrid != null && !_widthAdjusted)
            {
                float maxWidth = transform.GetComponent<RectTransform>().parent.GetComponent<RectTransform>().rect.width;
                if (GetComponent<RectTransform>().rect.width > maxWidth)
                {
                    Vector2 size = ElementGrid.cellSize;
                    size.x = maxWidth / ElementGrid.transform.childCount;
                    ElementGrid.cellSize = size;
                }
                foreach (Image image in ElementGrid.GetComponentsInChildren<Image>())
                {
                    image.enabled = true;
                }
                _widthAdjusted = true;
            }
        }

        /// <summary>
        /// Listeners are removed first so repeated calls do not stack handlers. The toggle is
        /// usable only when the activation exists, can be used by the view and the tutorial is off;
        /// a null activation takes the disabled branch.
        /// </summary>
        public void UpdateForUsePower(UsePowerActivation activation, UsePowerActivationView activationView)
        {
            if(IgnoreToggle != null && CanUseIndicator != null)
            {
                IgnoreToggle.onValueChanged.RemoveAllListeners();
                if ((activation?.CanBeUsedByView ?? false) && !activationView.GameViewController.IsTutorialEnabled)
                {
                    CanUseIndicator.raycastTarget = true;
                    IgnoreToggle.interactable = true;
                    // Set while no listener is attached, so restoring the saved state does not
                    // fire the ignore handler.
                    IgnoreToggle.isOn = activationView.IsIgnoringElementOption(activation, _option);
                    void onIgnoreChanged(bool isOn)
                    {
                        Debug.Log($"Ignore toggle: {isOn}");
                        activationView.ToggleIgnoringElementOption(activation, _option, isOn);

                        // Ignore state lives in the activation view, so after any change every
                        // view re-reads it; SetIsOnWithoutNotify keeps the other toggles from
                        // re-entering their own handlers.
                        foreach(KeyValuePair<PowerElementOption, ElementOptionView> pair in _optionViews)
                        {
                            pair.Value.IgnoreToggle.SetIsOnWithoutNotify(activationView.IsIgnoringElementOption(activation, pair.Key));
                            pair.Value.UpdateLabelsForIgnoreState();
                        }
                    };
                    IgnoreToggle.onValueChanged.AddListener(onIgnoreChanged);
                }
                else
                {
                    // Reset while listeners are already removed, so turning the toggle off here
                    // records nothing with any activation view.
                    CanUseIndicator.raycastTarget = false;
                    IgnoreToggle.isOn = false;
                    IgnoreToggle.interactable = false;
                }

                UpdateLabelsForIgnoreState();
            }
        }

        /// <summary>
        /// Labels turn black at 40% opacity only when the option is toggled to ignore and its
        /// can-use indicator is showing; otherwise they are fully opaque black.
        /// </summary>
        private void UpdateLabelsForIgnoreState()
        {
            if (IgnoreToggle != null)
            {
                Color labelColor = Color.black;
                if (IgnoreToggle.isOn && CanUseIndicator.gameObject.activeSelf)
                {
                    labelColor.a = 0.4f;
                }

                if(BodyLabel != null)
                {
                    BodyLabel.color = labelColor;
                }
                if(ElementsLabel != null)
                {
                    ElementsLabel.color = labelColor;
                }
                if(FullLabel != null)
                {
                    FullLabel.color = labelColor;
                }
            }
        }
    }
}
