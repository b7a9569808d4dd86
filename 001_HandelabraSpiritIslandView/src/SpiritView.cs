using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;

/* All the various UI element that correspond to a spirit in the game. It holds a large amount of state to
 * display how the spirit interacts with things like movement, presence, growth, elements, power cards, etc. */
namespace Handelabra.SpiritIsland.View
{
    public class SpiritView : BaseView, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IDropHandler
    {
        public TextMeshProUGUI TitleLabel;
        public Image MainImage;
        public Image MainImageBack;

        public SpriteAtlas MainImageAtlas;
        public SpriteAtlas SupportAtlas;

        public TextMeshProUGUI EnergyLabel;
        public BaseView EnergyView;

        public TextMeshProUGUI EnergyPerTurnLabel;
        public BaseView EnergyPerTurnView;

        public Color PreGainEnergyLabelColor;
        public Color PostGainEnergyLabelColor;

        public TextMeshProUGUI CardPlaysPerTurnLabel;
        public BaseView CardPlaysPerTurnView;

        public HandView HandView;
        public PlayAreaView PlayAreaView;
        public bool AdjustPlayAreaSize;
        public PresencePanel PresencePanel;
        public GrowthPanel GrowthPanel;
        public DiscardView DiscardView;

        public ShowFullSpirit ShowFullSpirit;

        public ElementIndicator[] ElementIndicators;

        public TextMeshProUGUI SpecialRulesLabel;
        public RectTransform InnatePowersPanel;
        public PowerView InnatePowerPrefab;

        public Image TrackImage;
        public EffectIndicator[] EffectIndicators;

        public TextMeshProUGUI StoryLabel;
        public TextMeshProUGUI SetupLabel;
        public TextMeshProUGUI PlayStyleLabel;

        public Image ComplexityImage;
        public TextMeshProUGUI ComplexityLabel;

        public TextMeshProUGUI ArtistLabel;

        public Image OffenseSummaryImage;
        public Image ControlSummaryImage;
        public Image FearSummaryImage;
        public Image DefenseSummaryImage;
        public Image UtilitySummaryImage;

        public Button RestoreRevealedCardsButton;

        public DeckView ProgressionDeckView;

        public Button FocusToggleButton;
        public Sprite NormalFocusSprite;
        public Sprite NormalUnfocusSprite;
        public Sprite MinimizedFocusSprite;
        public Sprite MinimizedUnfocusSprite;

        public GameObject[] HideWhenMinimized;
        public GameObject[] ShowWhenMinimized;

        /// <summary>
        /// Filled by ConfigureLocation so FindLocationView can map an engine location (hand, play
        /// area, discard, progression deck) back to the view that shows it; only locations with an
        /// assigned view are added.
        /// </summary>
        [NonSerialized] private Dictionary<LocationController, LocationView> _locationViews = new Dictionary<LocationController, LocationView>();
        /// <summary>
        /// Tracks which indicator shows each status effect, so HideStatusEffect can find and free
        /// that indicator slot again.
        /// </summary>
        [NonSerialized] private Dictionary<StatusEffectController, EffectIndicator> _statusEffectIndicators = new Dictionary<StatusEffectController, EffectIndicator>();
        /// <summary>
        /// The innate power copies in InnatePowersPanel, keyed by controller; rebuilt from scratch
        /// on every Configure. Play-area copies are not stored here and are found through
        /// PlayAreaView instead.
        /// </summary>
        [NonSerialized] private Dictionary<PowerController, PowerView> _innatePowerViews = new Dictionary<PowerController, PowerView>();

        [NonSerialized] private SpiritController _spirit;

        public Vector2 NormalSizeDelta;
        public Vector2 MinimizedSizeDelta;
        public Vector2 NormalAnchoredPosition;
        public Vector2 MinimizedAnchoredPosition;
        public Vector3 FocusButtonRotation;
        public Vector3 UnfocusButtonRotation;
        public Vector3 MinimizedButtonRotation;
        public Vector3 FocusButtonAnimationRotation;
        public Vector3 FocusButtonAnimationOffset;
        public bool UseSameRotationForMinimized;
        public bool AnimateRotationMinimized;

        public UnityEngine.UI.GridLayoutGroup[] AchievementStatusGrids;

        public SpiritController SpiritController
        {
            get
            {
                return _spirit;
            }
        }

        public SpiritView SisterView { get; private set; }

        /// <summary>
        /// Must run before any other method, since most of them use _spirit. It can be called again
        /// with a different spirit: the pending select-spirit decision and status effects are
        /// cleared, and the innate power panel is rebuilt.
        /// </summary>
        public void Configure(SpiritController spirit, FullCardPanel fullCardPanel, Func<SpiritController, IEnumerable<SpiritController>> context, bool showHand = true)
        {
            Debug.Log("SpiritView.Configure: " + spirit.Identifier, this);

            _spirit = spirit;

            // A decision from a previous binding must not survive, or Clicked could call a handler
            // that belongs to another spirit.
            _selectSpiritActivation = null;
            _selectSpiritCompletionHandler = null;

            // With no gain or pay action, UpdateEnergy writes the spirit's current energy straight
            // into the label. For example, if the label reads "7" and the spirit has 3, the change
            // is -4 and the label becomes "3".
            UpdateEnergy(null, null, false);
            UpdateCardPlays(null, null, false);
            UpdateEnergyPerTurn(null, false);
            ClearStatusEffects();

            if (TitleLabel != null)
            {
                TitleLabel.text = _spirit.Title;
            }

            if (MainImage != null && MainImageAtlas != null)
            {
                MainImage.sprite = MainImageAtlas.GetSprite(_spirit.Identifier);
            }

            if (MainImageBack != null && MainImageAtlas != null)
            {
                MainImageBack.sprite = MainImageAtlas.GetSprite(_spirit.Identifier + "Back");
            }

            // Clicked always relies on a ShowFullSpirit, so one is added at runtime if the scene
            // did not provide it.
            if (ShowFullSpirit == null)
            {
                ShowFullSpirit = gameObject.AddComponent<ShowFullSpirit>();
            }

            ShowFullSpirit.FullCardPanel = fullCardPanel;
            ShowFullSpirit.MainView = this;
            ShowFullSpirit.Context = context;

            if (showHand)
            {
                ConfigureLocation(spirit.Hand, HandView, fullCardPanel);

                // Hand power views hide their own achievement markers whenever achievement grids
                // are used, because those markers belong to the innate power copies built further
                // down. HandView is dereferenced here without a null check.
                if (this.AchievementStatusGrids != null && this.AchievementStatusGrids.Length > 0)
                {
                    PowerView[] powerviews = this.HandView.CardParent.GetComponentsInChildren<PowerView>();
                    foreach (PowerView pv in powerviews)
                    {
                        pv.AchievementIndicator.gameObject.SetActive(false);
                    }
                }
            }
            else if (HandView != null)
            {
                HandView.gameObject.SetActive(false);
            }

            ConfigureLocation(spirit.PlayArea, PlayAreaView, fullCardPanel);
            ConfigureLocation(spirit.Discard, DiscardView, fullCardPanel);

            if (ProgressionDeckView != null)
            {
                // The progression deck is shown and bound only for spirits that use power
                // progression; for other spirits it is hidden and never registered.
                ProgressionDeckView.gameObject.SetActive(spirit.SpiritUsesPowerProgression);

                if (spirit.SpiritUsesPowerProgression)
                {
                    ConfigureLocation(spirit.PowerProgressionDeck, ProgressionDeckView, fullCardPanel);
                }
            }

            if (PresencePanel != null)
            {
                PresencePanel.Configure(spirit);

                // Only panels that have a restore button start hidden, presumably shown later
                // through that button. Panels without one stay in whatever state the scene left
                // them.
                if (PresencePanel.RestoreButton != null)
                {
                    PresencePanel.RestoreButton.gameObject.SetActive(false);
                    PresencePanel.gameObject.SetActive(false);
                }
            }

            if (GrowthPanel != null)
            {
                GrowthPanel.Configure(spirit);

                if (GrowthPanel.RestoreButton != null)
                {
                    GrowthPanel.RestoreButton.gameObject.SetActive(false);
                    GrowthPanel.gameObject.SetActive(false);
                }
            }

            if (ElementIndicators != null)
            {
                foreach (var elementIndicator in ElementIndicators)
                {
                    // Each indicator is moved to the end of its parent in array order. The last
                    // indicator in the array ends up drawn on top, and they sit after any siblings
                    // that existed before.
                    elementIndicator.transform.SetAsLastSibling();
                    elementIndicator.Configure(spirit);
                }
            }

            if (PlayAreaView != null)
            {
                UpdateInnatePowerViewsImmediate();
            }

            if (SpecialRulesLabel != null)
            {
                StringBuilder specialRules = new StringBuilder();

                foreach (SpecialRule rule in spirit.SpecialRules)
                {
                    if (rule.Title != null && rule.Body != null)
                    {
                        // The displayed title is upper-cased, but the Drowning check below still
                        // compares against the title as written.
                        string title = rule.Title.ToUpperInvariant();

                        if (rule.Title == "Drowning")
                        {
                            int? healthStored;
                            healthStored = spirit.Spirit.GetPropertyInt("DrownedInvaderHealth");
                            // The value is a nullable int, so a missing property compares as false
                            // and no suffix is added. For example, 4 stored health with 2 spirits
                            // gives "DROWNING (4/2 health stored)".
                            if ((healthStored) > 0)
                            {
                                title += string.Format(" ({0}/{1} health stored)", healthStored, spirit.GameController.NumberOfSpirits);
                            }
                        }
                        // The title is wrapped in bold and italic rich-text tags, and each body
                        // line goes through TextHelper.ReplaceTemplates on its own line.
                        specialRules.AppendLine("<b><i>" + title + "</i></b>");

                        foreach (string body in rule.Body)
                        {
                            specialRules.AppendLine(TextHelper.ReplaceTemplates(body));
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Rule has null title/body: " + rule.Identifier);
                    }
                }
                SpecialRulesLabel.text = specialRules.ToString();
            }

            if (InnatePowersPanel != null && InnatePowerPrefab != null)
            {
                // Old copies are destroyed and the lookup cleared first, so a reconfigure never
                // leaves stale PowerViews keyed by controllers of a previous spirit.
                InnatePowersPanel.DestroyAllChildren();
                _innatePowerViews.Clear();
                int count = 0;

                foreach (var power in spirit.InnatePowerControllers)
                {
                    PowerView powerView = Instantiate(InnatePowerPrefab, InnatePowersPanel);
                    powerView.Configure(power);
                    powerView.name = power.Identifier;
                    _innatePowerViews[power] = powerView;
                    // The n-th innate power gives its achievement indicator, and the indicators of
                    // each of its element options, to the n-th grid. Powers beyond the number of
                    // grids keep their indicators where the prefab put them.
                    if (this.AchievementStatusGrids != null && this.AchievementStatusGrids.Length > count)
                    {
                        GridLayoutGroup parent = this.AchievementStatusGrids[count];
                        powerView.AchievementIndicator.transform.SetParent(parent.transform);
                        foreach (PowerElementOption option in power.PowerElementOptions)
                        {
                            powerView.GetOptionView(option).AchievementIndicator.transform.SetParent(parent.transform);
                        }
                    }
                    ++count;
                }
            }

            if (TrackImage != null && SupportAtlas != null)
            {
                TrackImage.sprite = SupportAtlas.GetSprite("Track-" + _spirit.Identifier);
            }

            // Sizes the play area now and records the screen width. From then on Update only
            // re-sizes when that width changes or an animated minimize is running.
            UpdatePlayAreaLayout();

            if (StoryLabel != null)
            {
                StoryLabel.text = TextHelper.ReplaceTemplates(_spirit.Backstory.ToRecursiveString(Environment.NewLine));
            }

            if (SetupLabel != null)
            {
                SetupLabel.text = TextHelper.ReplaceTemplates(_spirit.SetupBody);
            }

            if (PlayStyleLabel != null)
            {
                PlayStyleLabel.text = TextHelper.ReplaceTemplates(_spirit.PlayStyle.ToRecursiveString(Environment.NewLine));
            }

            if (ComplexityLabel != null)
            {
                ComplexityLabel.text = _spirit.Complexity.ToString();

                // Width is half the complexity value in layout units: a value of 4 gives a bar 2
                // wide. ComplexityImage and the five summary images are used without null checks,
                // so they must be assigned whenever ComplexityLabel is.
                float complexityWidth = _spirit.ComplexityValue * 0.5f;
                ComplexityImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, complexityWidth);

                // Each summary bar is 0.3 units tall per point, so an Offense of 5 gives a height
                // of 1.5.
                float scale = 0.30f;
                OffenseSummaryImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _spirit.Offense * scale);
                ControlSummaryImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _spirit.Control * scale);
                FearSummaryImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _spirit.Fear * scale);
                DefenseSummaryImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _spirit.Defense * scale);
                UtilitySummaryImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _spirit.Utility * scale);
            }

            if (ArtistLabel != null)
            {
                ArtistLabel.text = _spirit.ArtistName;
            }
        }

        /// <summary>
        /// Screen width at the last layout pass; Update compares against it to notice window
        /// resizes.
        /// </summary>
        private int _lastScreenWidth;
        /// <summary>
        /// Set while SetMinimized animates the panel's size, so the play area is re-laid out every
        /// frame until the tween ends.
        /// </summary>
        private bool _forceUpdatePlayAreaLayout;

        protected override void Update()
        {
            base.Update();

            if (PlayAreaView != null)
            {
                if (_forceUpdatePlayAreaLayout || Screen.width != _lastScreenWidth)
                {
                    UpdatePlayAreaLayout();
                }
            }

            // Only one energy animation runs at a time: _energyTargetValue stays set until
            // AnimateEnergyChange finishes. Each queued change is applied to whatever the label
            // shows at that moment. For example, with the label at "3" and a queue of +2, -1, the
            // first animation goes to 5 and a later frame goes to 4.
            if (EnergyLabel != null && !_energyTargetValue.HasValue && _energyAnimationQueue.Any())
            {
                var energy = _energyAnimationQueue.Dequeue();
                int.TryParse(EnergyLabel.text, out int energyText);
                _energyTargetValue = energyText + energy;
                StartCoroutine(AnimateEnergyChange());
            }
        }

        [NonSerialized] private SelectSpiritActivation _selectSpiritActivation;
        [NonSerialized] private Action _selectSpiritCompletionHandler;

        public void Clicked()
        {
            // While a select-spirit decision is open and the view may answer it, a click answers
            // the decision instead of opening the full spirit panel.
            if (_selectSpiritActivation?.CanBeUsedByView == true)
            {
                _selectSpiritCompletionHandler();
                return;
            }

            if (ShowFullSpirit != null)
            {
                ShowFullSpirit.Show();
            }
        }

        public void RestoreRevealedCards()
        {

        }

        /// <summary>
        /// Gives the play area a screen-pixel width, then turns it into canvas units by dividing by
        /// the canvas scale factor. For example, on a 1920-pixel screen with a 40-pixel margin and
        /// four spirits the width is 960 - 40 = 920 pixels, or 460 units at scale factor 2.
        /// </summary>
        private void UpdatePlayAreaLayout()
        {
            int screenWidth = Screen.width;
            _lastScreenWidth = screenWidth;

            if (AdjustPlayAreaSize && PlayAreaView != null)
            {
                Canvas canvas = GetComponentInParent<Canvas>();
                Vector3[] corners = new Vector3[4];
                // Corner 0 is taken as the left edge and corner 2 as the right edge of the play
                // area on screen.
                PlayAreaView.RectTransform.GetScreenCorners(corners, canvas.worldCamera);
                float left = corners[0].x;
                float right = corners[2].x;
                // The smaller of the two gaps to the screen edges is used as the margin.
                float margin = Mathf.Min(left, screenWidth - right);

                float playAreaWidth;
                // With three spirits, only the spirit at index 1 gets the full width; the others,
                // and every spirit in games of four or more, get half the screen.
                int count = _spirit.GameController.NumberOfSpirits;
                int index = (int)_spirit.GameController.SpiritControllers.IndexOf(_spirit);

                // special handling for single and two player games
                if (count <= 2 || (count == 3 && index == 1))
                {
                    playAreaWidth = screenWidth - margin;
                }
                else
                {
                    playAreaWidth = (float)screenWidth / 2f - margin;
                }

                PlayAreaView.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, playAreaWidth / canvas.scaleFactor);
            }
        }

        /// <summary>
        /// A null view is skipped entirely, so that location never appears in _locationViews and
        /// FindLocationView returns null for it.
        /// </summary>
        private void ConfigureLocation(LocationController location, LocationView view, FullCardPanel fullCardPanel)
        {
            if (view != null)
            {
                view.FullCardPanel = fullCardPanel;
                view.Configure(location, null, null);
                _locationViews[location] = view;
            }
        }

        /// <summary>
        /// Brings play-area innate powers in line with the spirit's elements without animation. A
        /// power is shown only when the spirit has enough elements to use it and
        /// power.DoesSpiritHavePowerElements is true. Missing copies are added, copies that no
        /// longer qualify are destroyed, and the rest are refreshed. The panel copy is refreshed in
        /// every case.
        /// </summary>
        public void UpdateInnatePowerViewsImmediate()
        {
            foreach (var power in _spirit.InnatePowerControllers)
            {
                if (PlayAreaView != null)
                {
                    PowerView playAreaPowerView = FindInnatePowerView(power, true);
                    bool shouldShow = _spirit.DoesHaveEnoughElementsToUsePower(power) && power.DoesSpiritHavePowerElements();

                    if (shouldShow && playAreaPowerView == null)
                    {
                        PlayAreaView.AddPowerView(power, this);
                    }
                    else if (!shouldShow && playAreaPowerView != null)
                    {
                        Destroy(playAreaPowerView.gameObject);
                    }
                    else if (shouldShow && playAreaPowerView != null)
                    {
                        playAreaPowerView.Configure(power);
                    }
                }

                PowerView panelPowerView = FindInnatePowerView(power, false);

                if (panelPowerView != null)
                {
                    panelPowerView.Configure(power);
                }
            }
        }

        /// <summary>
        /// Same rules as UpdateInnatePowerViewsImmediate, but as a coroutine. Powers that become
        /// usable fly out of their panel copy, and powers that stop being usable fly back into it
        /// before being destroyed. PlayAreaView is used without a null check here.
        /// </summary>
        public IEnumerator UpdateInnatePowerViewsAnimated()
        {
            List<PowerView> addedViews = new List<PowerView>();
            List<PowerView> viewsToRemove = new List<PowerView>();

            foreach (var power in _spirit.InnatePowerControllers)
            {
                PowerView playAreaPowerView = FindInnatePowerView(power, true);
                bool shouldShow = _spirit.DoesHaveEnoughElementsToUsePower(power) && power.DoesSpiritHavePowerElements();

                if (shouldShow && playAreaPowerView == null)
                {
                    PowerView newView = PlayAreaView.AddPowerView(power, this);
                    addedViews.Add(newView);
                    // New copies are made invisible at once so they do not flash at their layout
                    // position before the fly-in starts.
                    newView.Fade(0, 0);
                }
                else if (!shouldShow && playAreaPowerView != null)
                {
                    viewsToRemove.Add(playAreaPowerView);
                }
                else if (shouldShow && playAreaPowerView != null)
                {
                    playAreaPowerView.Configure(power);
                }

                PowerView panelPowerView = FindInnatePowerView(power, false);

                if (panelPowerView != null)
                {
                    panelPowerView.Configure(power);
                }
            }

            if (addedViews.Any() || viewsToRemove.Any())
            {
                // Waits one frame so the layout group places the new copies; the positions read
                // below are those final spots.
                yield return null;
                float animationDuration = GameConstants.CardMoveDuration;

                foreach (var view in addedViews)
                {
                    // Views leave the layout while they move, so their tweens do not fight the
                    // layout group, and they are drawn in front of their siblings.
                    view.IgnoreLayout(true);
                    view.SetInFront(true);
                    PowerView panelPowerView = FindInnatePowerView(view.Power, false);

                    if (panelPowerView != null)
                    {
                        Vector3 originalPosition = view.transform.position;
                        Vector3 originalScale = view.transform.localScale;
                        view.transform.position = panelPowerView.transform.position;
                        // The copy starts at the panel copy's position at 1% scale and grows into
                        // its layout slot while fading in. Without a panel copy it simply appears.
                        view.transform.localScale = Vector3.one * 0.01f;
                        view.transform.DOMove(originalPosition, animationDuration);
                        view.transform.DOScale(originalScale, animationDuration);
                        view.Fade(1, animationDuration, 0);
                    }
                    else
                    {
                        view.Fade(1, 0);
                    }
                }

                foreach (var view in viewsToRemove)
                {
                    view.IgnoreLayout(true);
                    view.SetInFront(true);
                    PowerView panelPowerView = FindInnatePowerView(view.Power, false);

                    if (panelPowerView != null)
                    {
                        // A removed copy with no panel copy is not moved; it just stays in place
                        // until the wait below ends and it is destroyed.
                        view.transform.DOMove(panelPowerView.transform.position, animationDuration);
                        view.transform.DOScale(0.01f, animationDuration);
                        view.Fade(0, animationDuration, 0);
                    }
                }

                yield return new WaitForSeconds(animationDuration);

                // Layout and draw order are restored only after the full duration, when every
                // tween has finished.
                foreach (var view in addedViews)
                {
                    view.IgnoreLayout(false);
                    view.SetInFront(false);
                }

                foreach (var view in viewsToRemove)
                {
                    Destroy(view.gameObject);
                }
            }
        }

        /// <summary>
        /// Energy deltas waiting to be animated, in arrival order; Update starts them one by one.
        /// </summary>
        private Queue<int> _energyAnimationQueue = new Queue<int>();
        /// <summary>
        /// The value the running energy animation is heading for; null means no animation is
        /// running.
        /// </summary>
        private int? _energyTargetValue;

        /// <summary>
        /// The change comes from the gain action, from the pay action (as a negative amount), or
        /// otherwise from the gap between the spirit's energy and the label. An unparseable label
        /// counts as 0, so the fallback always ends on the spirit's energy.
        /// </summary>
        public void UpdateEnergy(GainEnergyAction gain, PayEnergyAction pay, bool animated)
        {
            if (EnergyLabel != null)
            {
                int energy;
                int.TryParse(EnergyLabel.text, out energy);
                int? change;

                if (gain != null)
                {
                    change = gain.AmountOfEnergy;
                }
                else if (pay != null)
                {
                    change = -pay.AmountOfEnergy;
                }
                else
                {
                    change = _spirit.Energy - energy;
                }

                // Coroutines cannot start on an inactive GameObject, so a hidden label is always
                // updated at once.
                if (animated && !EnergyLabel.gameObject.activeInHierarchy)
                {
                    animated = false;
                }

                var newEnergyValue = energy + change;

                if (animated)
                {
                    // Only the delta is queued. The target is worked out later from the label text
                    // at that time, so queued changes stack on each other.
                    _energyAnimationQueue.Enqueue(change.Value);
                }
                else
                {
                    // An immediate update cancels any running or queued animation, so none of it
                    // can overwrite the value written here afterwards. The label's scale is also
                    // reset, in case it was caught mid-pulse.
                    EnergyLabel.StopAllCoroutines();
                    EnergyLabel.transform.DOKill();
                    EnergyLabel.transform.localScale = Vector3.one;
                    _energyTargetValue = null;
                    _energyAnimationQueue.Clear();
                    EnergyLabel.text = newEnergyValue.ToString();
                }
            }
        }

        IEnumerator AnimateEnergyChange()
        {
            // Runs the label's SetNumberAnimated toward the target. Clearing _energyTargetValue
            // afterwards is what lets Update start the next queued change.
            yield return EnergyLabel.StartCoroutine(EnergyLabel.SetNumberAnimated(_energyTargetValue.Value, 0.3f, 1.1f, EnergyLabel.transform.parent));
            _energyTargetValue = null;
        }

        public void UpdateEnergyPerTurn(MovePresenceAction move, bool animated)
        {
            if (EnergyPerTurnLabel != null)
            {
                EnergyPerTurnLabel.text = string.Format("+");
                // The label shows "+" followed by the highest uncovered number on the spirit's
                // energy track, for example "+3".
                EnergyPerTurnLabel.text += string.Format("{0}", _spirit.GetHighestUncoveredNumberOnEnergyTrack());
                var color = PreGainEnergyLabelColor;

                // The post-gain color is used once this turn's journal holds an energy gain for
                // this spirit whose source is a State.
                if (_spirit.GameController.Journal.FindJournalEntriesThisTurn<GainEnergyJournalEntry>(g => (g.Spirit == _spirit.Spirit) && (g.Source is State)).Any())
                {
                    Debug.Log("Using PostGainEnergyLabelColor");
                    color = PostGainEnergyLabelColor;
                }

                // A color tween on an inactive label is replaced by setting the color directly, as
                // with the energy label.
                if (animated && !EnergyPerTurnLabel.gameObject.activeInHierarchy)
                {
                    animated = false;
                }

                if (animated)
                {
                    EnergyPerTurnLabel.DOColor(color, 0.3f);
                }
                else
                {
                    EnergyPerTurnLabel.color = color;
                }
            }
        }

        public void UpdateCardPlays(MovePresenceAction move, AdjustCardPlaysAction adjust, bool animated)
        {
            if (CardPlaysPerTurnLabel != null)
            {
                // Always shows the spirit's current remaining card plays, whatever action
                // triggered the call.
                CardPlaysPerTurnLabel.text = _spirit.RemainingCardPlays.ToString();
            }
        }

        /// <summary>
        /// Only the listed elements are refreshed, each with the spirit's current count of that
        /// element. Elements with no matching indicator are skipped. ElementIndicators must not be
        /// null.
        /// </summary>
        public void UpdateElements(IEnumerable<ElementType> elements, bool animated)
        {
            foreach (var element in elements)
            {
                var elementIndicator = ElementIndicators.FirstOrDefault(e => e.ElementType == element);

                if (elementIndicator != null)
                {
                    elementIndicator.UpdateDisplay(_spirit.Elements[element], animated);
                }
            }
        }

        /// <summary>
        /// Only panels that are currently active are minimized; inactive ones are left alone. Both
        /// panels must be assigned.
        /// </summary>
        public void MinimizePanels(bool animated = true)
        {
            if (GrowthPanel.gameObject.activeSelf)
                GrowthPanel.Minimize(animated);

            if (PresencePanel.gameObject.activeSelf)
                PresencePanel.Minimize(animated);
        }

        /// <summary>
        /// Links the two views in both directions, including each one's growth and presence panels,
        /// so a single call pairs them. Both views need both panels assigned.
        /// </summary>
        public void SetSisterView(SpiritView sisterView)
        {
            this.SisterView = sisterView;
            this.GrowthPanel.SisterSpiritView = sisterView;
            this.PresencePanel.SisterSpiritView = sisterView;

            sisterView.SisterView = this;
            sisterView.GrowthPanel.SisterSpiritView = this;
            sisterView.PresencePanel.SisterSpiritView = this;
        }

        /// <summary>
        /// Move-presence decisions are handled entirely by PresencePanel; this view only forwards
        /// the call.
        /// </summary>
        public void ActivateForMovePresence(MovePresenceActivation activation, MovePresenceActivationView activationView, string restrictedChoice, Action<PresenceController, LocationController> completionHandler)
        {
            PresencePanel.ActivateForMovePresence(activation, activationView, restrictedChoice, completionHandler);
        }

        public void UpdateDisplayForMovePresence(MovePresenceActivation activation, MovePresenceActivationView activationView, string restrictedChoice, Action<PresenceController, LocationController> completionHandler)
        {
            PresencePanel.UpdateDisplayForMovePresence(activation, activationView, restrictedChoice, completionHandler);
        }

        public void ShowPresenceTrack(bool show)
        {
            PresencePanel.Show(show, null, true);
        }

        public void DeactivateForMovePresence(MovePresenceActivation activation)
        {
            PresencePanel.DeactivateForMovePresence(activation);
        }

        public void ActivateForSelectGrowthGroup(SelectGrowthGroupActivation activation, string restrictedChoice, Action<GrowthGroupController> completionHandler)
        {
            GrowthPanel.ActivateForSelectGrowthGroup(activation, restrictedChoice, completionHandler);
        }

        public void DeactivateForSelectGrowthGroup(SelectGrowthGroupActivation activation)
        {
            GrowthPanel.DeactivateForSelectGrowthGroup(activation);
        }

        public PresenceView FindPresenceView(PresenceController presence)
        {
            return PresencePanel.FindPresenceView(presence);
        }

        /// <summary>
        /// Returns null for locations that were never configured with a view.
        /// </summary>
        public LocationView FindLocationView(LocationController location)
        {
            _locationViews.TryGetValue(location, out LocationView view);
            return view;
        }

        /// <summary>
        /// Play-area copies are found through PlayAreaView, and panel copies through the lookup
        /// built in Configure. The result is null when the matching container is not assigned or
        /// the power has no copy there.
        /// </summary>
        public PowerView FindInnatePowerView(PowerController power, bool inPlayArea)
        {
            PowerView powerView = null;

            if (inPlayArea && PlayAreaView != null)
            {
                powerView = PlayAreaView.FindPowerView(power);
            }
            else if (!inPlayArea && InnatePowersPanel != null)
            {
                _innatePowerViews.TryGetValue(power, out powerView);
            }

            return powerView;
        }

        public void ActivateForUsePower(UsePowerActivation activation, Action<PowerTargetController> completionHandler)
        {
        }

        public void DeactivateForUsePower(UsePowerActivation activation)
        {
        }

        /// <summary>
        /// Only indicators for allowed elements are activated. The update and deactivate calls
        /// below go to every indicator, so each indicator must handle an activation it never
        /// received.
        /// </summary>
        public void ActivateForChooseElements(ChooseElementsActivationView activationView, ChooseElementsActivation activation, Func<ElementType, bool> completionHandler)
        {
            foreach (var elementIndicator in ElementIndicators)
            {
                if (activation.AllowedElements.Contains(elementIndicator.ElementType))
                {
                    elementIndicator.ActivateForChooseElements(activationView, activation, completionHandler);
                }
            }
        }

        public void UpdateDisplayForChooseElements(ChooseElementsActivationView activationView, ChooseElementsActivation activation)
        {
            foreach (var elementIndicator in ElementIndicators)
            {
                elementIndicator.UpdateDisplayForChooseElements(activationView, activation);
            }
        }

        public void DeactivateForChooseElements(ChooseElementsActivation activation)
        {
            foreach (var elementIndicator in ElementIndicators)
            {
                elementIndicator.DeactivateForChooseElements(activation);
            }
        }

        /// <summary>
        /// Index of the highlight layer passed to SetHighlighted: 0 marks this spirit as a
        /// clickable choice.
        /// </summary>
        public const int ClickHighlightIndex = 0;
        /// <summary>
        /// Highlight layer for "a dragged power could be dropped here".
        /// </summary>
        public const int CanDropHighlightIndex = 1;
        /// <summary>
        /// Highlight layer for "a valid power is being dragged over this view right now".
        /// </summary>
        public const int DragOverHighlightIndex = 2;

        public void ActivateForSelectSpirit(SelectSpiritActivation activation, Action completionHandler)
        {
            // Stored for Clicked and TransferActivations. A new activation replaces any earlier
            // one without deactivating it.
            _selectSpiritActivation = activation;
            _selectSpiritCompletionHandler = completionHandler;
            SetHighlighted(true, ClickHighlightIndex);
        }

        public void DeactivateForSelectSpirit(SelectSpiritActivation activation)
        {
            _selectSpiritActivation = null;
            _selectSpiritCompletionHandler = null;
            SetHighlighted(false, ClickHighlightIndex);
        }

        /// <summary>
        /// Prefers the indicator already showing an effect from the same source power, so repeated
        /// effects from one power share a slot. Otherwise it takes the first inactive indicator.
        /// When every indicator is in use, the effect is neither shown nor tracked.
        /// </summary>
        public void ShowStatusEffect(StatusEffectController effect, PowerView sourcePowerView = null)
        {
            Debug.Log("ShowStatusEffect: " + effect, this);
            EffectIndicator targetIndicator = null;

            if (sourcePowerView != null)
            {
                targetIndicator = EffectIndicators.FirstOrDefault(v => v.SourcePowerView?.Power == sourcePowerView.Power);
            }

            if (targetIndicator == null)
            {
                targetIndicator = EffectIndicators.FirstOrDefault(v => v.gameObject.activeSelf == false);
            }

            if (targetIndicator != null)
            {
                targetIndicator.gameObject.SetActive(true);
                targetIndicator.Configure(effect, sourcePowerView);
                // A reused indicator is also filed under the new effect; any older effect still
                // pointing at the same indicator keeps its entry.
                _statusEffectIndicators[effect] = targetIndicator;
            }
        }

        public void HideStatusEffect(StatusEffectController effect)
        {
            // Effects that were never shown, or were already hidden, are ignored.
            if (_statusEffectIndicators.TryGetValue(effect, out EffectIndicator indicator))
            {
                indicator.Cleanup();
                indicator.gameObject.SetActive(false);
                _statusEffectIndicators.Remove(effect);
            }
        }

        private void ClearStatusEffects()
        {
            // The keys are copied first because HideStatusEffect removes entries, and changing a
            // Dictionary while looping over it throws.
            foreach (var effect in _statusEffectIndicators.Keys.ToList())
            {
                HideStatusEffect(effect);
            }
        }

        /// <summary>
        /// Shows or hides each object. With animation and a CanvasGroup, it fades over duration;
        /// otherwise it switches at once. Objects already in the requested state are not touched on
        /// the animated path. Null entries are logged and skipped.
        /// </summary>
        private void ToggleVisibility(GameObject[] gameObjects, bool show, bool animated, float duration, float delay)
        {
            for (int i = 0; i < gameObjects.Length; i++)
            {
                var go = gameObjects[i];

                if (go != null)
                {
                    CanvasGroup cg = null;

                    if (animated)
                    {
                        cg = go.GetComponent<CanvasGroup>();
                    }

                    if (cg != null)
                    {
                        if (show && !go.activeSelf)
                        {
                            go.SetActive(true);
                            cg.alpha = 0;
                            // Raycasts come back only when the fade-in ends, so a half-visible
                            // object cannot be clicked.
                            cg.DOFade(1, duration).OnComplete(() => cg.blocksRaycasts = true);
                        }
                        else if (!show && go.activeSelf)
                        {
                            // Raycasts are turned off before the fade-out so the fading object
                            // stops catching clicks at once; it is deactivated when the fade ends.
                            cg.blocksRaycasts = false;
                            cg.DOFade(0, duration).OnComplete(() => go.SetActive(false));
                        }
                    }
                    else
                    {
                        cg = go.GetComponent<CanvasGroup>();

                        if (cg != null)
                        {
                            // Killing the group's tweens stops a pending fade from later calling
                            // its OnComplete and undoing this instant change.
                            cg.DOKill();

                            if (show)
                            {
                                cg.alpha = 1;
                                cg.blocksRaycasts = true;
                            }
                        }

                        go.SetActive(show);
                    }
                }
                else
                {
                    Debug.LogWarning("ToggleVisibility object is null at index: " + i, this);
                }
            }
        }

        /// <summary>
        /// Switches between normal and minimized size and position, and sets the focus button's
        /// sprite and rotation from the two flags. The button is disabled for the whole change and
        /// turned back on only when the position tween ends, or at once without animation, so
        /// toggles cannot overlap.
        /// </summary>
        public void SetMinimized(bool minimized, bool focused, bool animated)
        {
            var duration = GameConstants.SpiritFocusDuration;
            var halfDuration = duration / 2;
            // Objects fade in half the panel duration.
            var delay = minimized ? 0 : halfDuration;
            FocusToggleButton.interactable = false;
            ToggleVisibility(HideWhenMinimized, !minimized, animated, halfDuration, delay);
            ToggleVisibility(ShowWhenMinimized, minimized, animated, halfDuration, delay);

            var sizeDelta = minimized ? MinimizedSizeDelta : NormalSizeDelta;
            var anchoredPosition = minimized ? MinimizedAnchoredPosition : NormalAnchoredPosition;
            var buttonRotation = focused ? UnfocusButtonRotation : FocusButtonRotation;

            if (minimized && UseSameRotationForMinimized)
            {
                buttonRotation = MinimizedButtonRotation;
            }

            // Four sprites cover the four focused/minimized combinations; for example, focused and
            // not minimized uses NormalUnfocusSprite.
            var buttonSprite = focused ? (minimized ? MinimizedUnfocusSprite : NormalUnfocusSprite) : (minimized ? MinimizedFocusSprite : NormalFocusSprite);

            if (animated)
            {
                // The size tween changes the play area's screen corners every frame, so Update
                // re-lays it out until the position tween completes.
                _forceUpdatePlayAreaLayout = true;
                RectTransform.DOSizeDelta(sizeDelta, duration);
                RectTransform.DOAnchorPos(anchoredPosition, duration).OnComplete(() =>
                {
                    _forceUpdatePlayAreaLayout = false;
                    FocusToggleButton.interactable = true;
                });

                if (minimized && UseSameRotationForMinimized)
                {
                    // With a shared minimized rotation, the button snaps to its end state instead
                    // of spinning.
                    FocusToggleButton.transform.rotation = Quaternion.Euler(buttonRotation);
                    FocusToggleButton.image.sprite = buttonSprite;
                }
                else
                {
                    var rotationAnimationTime = duration / 2;
                    var rotationTarget = FocusButtonAnimationOffset;
                    var rotationAmount = FocusButtonAnimationRotation;

                    if (!minimized)
                    {
                        // Restoring spins the button the other way from minimizing.
                        rotationAmount *= -1;
                    }

                    FocusToggleButton.transform.DOBlendableLocalMoveBy(rotationTarget, rotationAnimationTime);
                    FocusToggleButton.transform.DOBlendableLocalRotateBy(rotationAmount, rotationAnimationTime).OnComplete(() =>
                    {
                        FocusToggleButton.image.sprite = buttonSprite;
                        // The offset added by the move tween is removed and the rotation set as an
                        // absolute value, so the button ends exactly in place no matter how the
                        // relative tweens added up.
                        FocusToggleButton.transform.localPosition -= FocusButtonAnimationOffset;
                        FocusToggleButton.transform.rotation = Quaternion.Euler(buttonRotation);
                    });
                }
            }
            else
            {
                // Without animation, everything is set at once, and a single layout pass stands in
                // for the per-frame updates.
                RectTransform.sizeDelta = sizeDelta;
                RectTransform.anchoredPosition = anchoredPosition;
                FocusToggleButton.transform.rotation = Quaternion.Euler(buttonRotation);
                FocusToggleButton.image.sprite = buttonSprite;
                UpdatePlayAreaLayout();
                FocusToggleButton.interactable = true;
            }
        }

        /// <summary>
        /// Hands every open decision from this view to another view of the same spirit:
        /// select-spirit, growth, presence, play-area powers, cards and element indicators. The
        /// select-spirit handler is passed on before this view drops it.
        /// </summary>
        public void TransferActivations(SpiritView toOtherView)
        {
            Debug.Log("SpiritView.TransferActivations from " + name + " to " + toOtherView.name, this);

            if (_selectSpiritActivation != null)
            {
                toOtherView.ActivateForSelectSpirit(_selectSpiritActivation, _selectSpiritCompletionHandler);
                DeactivateForSelectSpirit(_selectSpiritActivation);
            }

            GrowthPanel.TransferActivations(toOtherView.GrowthPanel);
            PresencePanel.TransferActivations(toOtherView.PresencePanel);

            // Inactive objects are included, and counterparts are matched by the Power they show;
            // only views that hold an activation are moved.
            var powerViews = PlayAreaView.CardParent.GetComponentsInChildren<PowerView>(true);
            var otherPowerViews = toOtherView.PlayAreaView.CardParent.GetComponentsInChildren<PowerView>(true);

            foreach (var view in powerViews)
            {
                if (view.HasActivation)
                {
                    PowerView otherView = otherPowerViews.FirstOrDefault(c => c.Power == view.Power);

                    if (otherView != null)
                    {
                        view.TransferActivations(otherView);
                    }
                    else
                    {
                        Debug.LogWarning("Could not find other power view to transfer to: " + view.name, view);
                    }
                }
            }

            // Card views anywhere under either view are matched by Card. Every card view
            // transfers, whether or not it has an activation, and cards with no counterpart are
            // logged.
            var cardViews = GetComponentsInChildren<CardView>(true);
            var otherCardViews = toOtherView.GetComponentsInChildren<CardView>(true);

            foreach (var view in cardViews)
            {
                var otherView = otherCardViews.FirstOrDefault(c => c.Card == view.Card);

                if (otherView != null)
                {
                    view.TransferActivations(otherView);
                }
                else
                {
                    Debug.LogWarning("Could not find other card view to transfer to: " + view.name, view);
                }
            }

            foreach (var indicator in ElementIndicators)
            {
                if (indicator.HasActivation)
                {
                    var otherIndicator = toOtherView.ElementIndicators.FirstOrDefault(i => i.ElementType == indicator.ElementType);

                    if (otherIndicator != null)
                    {
                        indicator.TransferActivations(otherIndicator);
                    }
                    else
                    {
                        Debug.LogWarning("Could not find other element indicator to transfer to: " + indicator.name, indicator);
                    }
                }
            }
        }

        public void AllowSubpanelAnimation(bool animate)
        {
            if (this.GrowthPanel != null)
            {
                this.GrowthPanel.AnimateShowHide = animate;
            }

            if (this.PresencePanel != null)
            {
                this.PresencePanel.AnimateShowHide = animate;
            }
        }

        public void OnDrop(PointerEventData data)
        {
            Debug.Log("SpiritView.OnDrop: " + name, this);
            BaseView droppedView = GetDroppedView(data);

            // Both a dragged PowerView and a PowerCardView carrying one count as a power. The
            // power is used on this spirit and the highlight is cleared.
            if (AcceptsDroppedView(droppedView, null))
            {
                Debug.Log("View dropped: " + droppedView.name, droppedView);

                PowerView powerView = droppedView as PowerView;

                if (powerView == null)
                {
                    powerView = (droppedView as PowerCardView)?.PowerView;
                }

                if (powerView != null)
                {
                    powerView.UsePowerOnSpirit(_spirit);
                    SetHighlighted(false);
                }
            }
        }

        public void OnPointerEnter(PointerEventData data)
        {
            BaseView droppedView = GetDroppedView(data);

            // While an acceptable power is over the view, the drag-over highlight replaces the
            // can-drop one; OnPointerExit swaps them back.
            if (AcceptsDroppedView(droppedView, null))
            {
                SetHighlighted(true, DragOverHighlightIndex);
                SetHighlighted(false, CanDropHighlightIndex);
            }
        }

        public void OnPointerExit(PointerEventData data)
        {
            BaseView droppedView = GetDroppedView(data);

            if (AcceptsDroppedView(droppedView, null))
            {
                SetHighlighted(false, DragOverHighlightIndex);
                SetHighlighted(true, CanDropHighlightIndex);
            }
        }

        /// <summary>
        /// Returns null when nothing is being dragged or the dragged object has no BaseView.
        /// </summary>
        private BaseView GetDroppedView(PointerEventData data)
        {
            BaseView droppedView = null;

            if (data != null && data.pointerDrag != null)
            {
                droppedView = data.pointerDrag.GetComponent<BaseView>();
            }

            return droppedView;
        }

        /// <summary>
        /// True only while a view is actively being dragged, carries a PowerView, and that power
        /// can target this spirit.
        /// </summary>
        public bool AcceptsDroppedView(BaseView draggedView, Activation activation)
        {
            bool isAccepted = false;

            if (draggedView != null && draggedView.IsBeingDragged())
            {
                PowerView powerView = draggedView.GetComponent<PowerView>();

                if (powerView != null)
                {
                    isAccepted = powerView.CanPowerTarget(_spirit);
                }
            }

            return isAccepted;
        }
    }
}
