/*
 * Drives the heads-up display for a running game. Configure binds each engine location (invader
 * slots, power decks and discards, earned fear) to its view, and fills the fear, blight, terror
 * level, state, scenario and adversary widgets from a GameController. Each binding is recorded in
 * a private map, and FindLocationView uses that map to turn engine locations back into views for
 * later animations. The Update methods refresh single widgets as engine actions arrive. The
 * coroutines FlipCardInInspector, FlipBlightCard and RemoveInvaderCardSlot play timed DOTween
 * animations and are meant to be run through StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Model;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class HUDView : MonoBehaviour
    {

        // Unity prefab properties

        public TextMeshProUGUI StateLabel;

        public TextMeshProUGUI FearLabel;
        public TextMeshProUGUI BlightLabel;

        public LocationView ExploreSlotView;
        public LocationView BuildSlotView;
        public LocationView RavageSlotView;

        public InvaderInspectorPanel InvaderInspectorPanel;

        public LocationView HighImmigrationSlotView;
        public TextMeshProUGUI HighImmigrationLabel;

        public PowerDeckView MinorPowerDeckView;
        public PowerDeckView MajorPowerDeckView;

        public LocationView EarnedFearView;

        public FearInspectorPanel FearInspectorPanel;

        public Image TerrorLevelImage;
        public ShowFullCard ShowFullTerrorLevelCard;

        public SpriteAtlas SpriteAtlas;

        public ShowFullCard ShowFullBlightCard;

        public Color BlightedTextColor;
        public Color HealthyTextColor;

        public Transform SmallBlightCardParent;
        public BlightCardView BlightCardButton;

        public TemporaryFullCardPanel TemporaryFullCardPanel;
        public DimmingPanel DimmingPanel;

        public ScenarioCardView ScenarioPanel;
        public TextMeshProUGUI ScenarioLabel;
        public AdversaryCardView AdversaryPanel;
        public TextMeshProUGUI AdversaryLabel;

        /// <summary>
        /// Their spacing is set to 2.5 when the high immigration slot is shown and to 5 when it is
        /// hidden.
        /// </summary>
        public HorizontalLayoutGroup[] ButtonContainers;


        // Core methods

        public void Configure(GameController gc)
        {

            UpdateStateLabel(gc.StateController);

            // Fear and Blight

            UpdateFear(gc, null, false);
            UpdateBlight(gc.BlightCardController);
            UpdateTerrorLevel(gc);

            // Locations

            ConfigureLocation(gc.ExploreSlot, ExploreSlotView);
            ConfigureLocation(gc.BuildSlot, BuildSlotView);
            ConfigureLocation(gc.RavageSlot, RavageSlotView);

            // Takes the fourth invader card slot, so the slot list needs at least four entries or
            // First throws. The slot is shown and bound only when its Identifier is exactly
            // "HighImmigrationSlot"; otherwise the slot and its label are hidden and left out of
            // the location map.
            var highImmigration = gc.InvaderCardSlots.Skip(3).First();
            if (highImmigration.Identifier == "HighImmigrationSlot")
            {
                HighImmigrationSlotView.gameObject.SetActive(true);
                HighImmigrationLabel.gameObject.SetActive(true);
                ConfigureLocation(highImmigration, HighImmigrationSlotView);
            }
            else
            {
                HighImmigrationSlotView.gameObject.SetActive(false);
                HighImmigrationLabel.gameObject.SetActive(false);
            }
            // Reads the activeSelf value set just above, so the spacing follows the choice made
            // for the fourth slot.
            for (int i = 0; i < ButtonContainers.Length; i++)
            {
                ButtonContainers[i].spacing = HighImmigrationSlotView.gameObject.activeSelf ? 2.5f : 5;
            }

            ConfigureLocation(gc.MinorPowerDeck, MinorPowerDeckView);
            ConfigureLocation(gc.MinorPowerDiscard, MinorPowerDeckView.DiscardView);
            ConfigureLocation(gc.MajorPowerDeck, MajorPowerDeckView);
            ConfigureLocation(gc.MajorPowerDiscard, MajorPowerDeckView.DiscardView);

            ConfigureLocation(gc.FearEarned, EarnedFearView);
            // The fear discard gets no view of its own; it is mapped to the earned fear view, so
            // FindLocationView on the discard returns that same view.
            _locationViews[gc.FearDiscard] = EarnedFearView;

            // Configure inspectors

            UpdateFearCardInspector(gc);
            UpdateInvaderCardInspector(gc);

            // The blight full-card viewer is pointed at the controller here; which side it shows
            // is set later by UpdateBlight.
            ShowFullBlightCard.Thing = gc.BlightCardController;
            // Scenario and adversary widgets are hidden when the game has no such controller, and
            // are configured front side up when it has one.
            var scenarioActive = gc.ScenarioController != null;
            ScenarioPanel.gameObject.SetActive(scenarioActive);
            ScenarioLabel.gameObject.SetActive(scenarioActive);
            if (scenarioActive)
            {
                ScenarioPanel.Configure(gc.ScenarioController, frontSide: true);

                // Scenario should always show here when available
                ScenarioPanel.ShowFullCard.OverrideShowFrontSide = false;
            }

            var adversaryActive = gc.AdversaryController != null;
            AdversaryPanel.gameObject.SetActive(adversaryActive);
            AdversaryLabel.gameObject.SetActive(adversaryActive);
            if (adversaryActive)
            {
                AdversaryPanel.Configure(gc.AdversaryController, frontSide: true);
            }
        }

        /// <summary>
        /// Each view configured here is also stored in _locationViews, replacing any earlier view
        /// for the same location, so calling Configure again rebinds entries rather than
        /// duplicating them.
        /// </summary>
        private void ConfigureLocation(
            LocationController location,
            LocationView view,
            Func<CardController, bool> filter = null
        )
        {
            view.Configure(location, cardFilter: filter);
            _locationViews[location] = view;
        }

        // Update methods

        public void UpdateState(ChangeStateAction action, bool animated)
        {
            // A null action clears the label, because UpdateStateLabel writes an empty title for a
            // null state.
            UpdateStateLabel(action?.ToStateController);
        }

        private void UpdateStateLabel(StateController state)
        {
            string title = "";
            if (state != null)
            {
                title = state.Title;
                // In this practice mode the grow phase is relabelled so it reads as extra
                // growth, not a normal turn.
                if (state.StateType == StateType.Grow && state.GameController.PracticeModeTypes.Contains(PracticeModeType.StartOfGameGrowth))
                {
                    title = "Bonus Growth";
                }
            }
            StateLabel.text = title;
        }

        /// <summary>
        /// The controller wins over the action when both are given; the action supplies the fear
        /// count as it stands after it was applied. With both null the label reads 0/0.
        /// </summary>
        public void UpdateFear(GameController gc, AdjustFearGeneratedAction action, bool animated)
        {
            int thresholdFear = 0;
            int generatedFear = 0;

            if (gc != null)
            {
                thresholdFear = gc.Game.FearRequiredForFearCard;
                generatedFear = gc.FearGenerated;
            }
            else if (action != null)
            {
                thresholdFear = action.GameController.Game.FearRequiredForFearCard;
                generatedFear = action.AmountOfGeneratedFearAfterAction;
            }

            ShowFear(generatedFear, thresholdFear);
        }

        /// <summary>
        /// Writes generated fear over the threshold passed as the second value, e.g. 3 and 4 show
        /// "3/4".
        /// </summary>
        public void ShowFear(int generatedFear, int totalFear)
        {
            FearLabel.text = $"{generatedFear}/{totalFear}";
        }

        public void UpdateFearCardInspector(GameController gc)
        {
            this.FearInspectorPanel.Configure(gc);
        }

        public void UpdateInvaderCardInspector(GameController gc)
        {
            this.InvaderInspectorPanel.Configure(gc);
        }

        /// <summary>
        /// Before the blight card flips, the count uses the healthy color and the full-card view is
        /// forced to its front side; once flipped, the blighted color is used and the override is
        /// cleared.
        /// </summary>
        public void UpdateBlight(BlightCardController card)
        {
            BlightLabel.text = card.BlightLocation.NumberOfBlight.ToString();
            BlightLabel.color = card.IsFlipped ? BlightedTextColor : HealthyTextColor;

            ShowFullBlightCard.OverrideShowFrontSide = !card.IsFlipped;
            BlightCardButton.Configure(card, !card.IsFlipped);
        }

        public void UpdateTerrorLevel(GameController gc)
        {
            // The sprite name is built from the level, e.g. terror level 2 looks up "TerrorLevel2"
            // in the atlas.
            TerrorLevelImage.sprite = this.SpriteAtlas.GetSprite("TerrorLevel" + gc.TerrorLevel);
            ShowFullTerrorLevelCard.Thing = gc.TerrorLevelCardController;
        }

        /// <summary>
        /// Returns null for a location that was never bound through ConfigureLocation or the fear
        /// discard entry.
        /// </summary>
        public LocationView FindLocationView(LocationController location)
        {
            LocationView view;
            _locationViews.TryGetValue(location, out view);
            return view;
        }

        /// <summary>
        /// Only fear and invader cards have an inspector; for any other card the coroutine ends
        /// without effect. The card's owning location picks the sub-view inside the panel. When
        /// that sub-view is active in the hierarchy the flip is animated and awaited; otherwise the
        /// card view is swapped at once for its small front face.
        /// </summary>
        public IEnumerator FlipCardInInspector(CardController card)
        {
            MultiInspectorPanel panel = null;
            if (card is FearCardController)
            {
                panel = FearInspectorPanel;
            }
            else if (card is InvaderCardController)
            {
                panel = InvaderInspectorPanel;
            }

            if (panel != null)
            {
                var specificView = panel.FindLocationView(card.OwnerLocationController);
                if (specificView != null)
                {
                    var cardView = specificView.FindCardView(card);
                    if (specificView.gameObject.activeInHierarchy)
                    {
                        Debug.Log("Animating inspector card flip");
                        yield return StartCoroutine(specificView.FlipCardView(cardView, CardViewFactory.CardViewType.SmallCardFront, true));
                    }
                    else
                    {
                        Debug.Log("Replacing inspector card view directly", cardView);
                        specificView.ReplaceCardView(cardView, CardViewFactory.CardViewType.SmallCardFront);
                    }
                }
                else
                {
                    Debug.LogWarning("Could not find fear card location: " + card.OwnerLocationController);
                }
            }
        }

        public CardView FindCardViewInFearInspector(CardController card)
        {
            return this.FearInspectorPanel.FindCardView(card);
        }

        /// <summary>
        /// Inverts the panel's active state, so two calls in a row restore it.
        /// </summary>
        public void ToggleFearInspector()
        {
            this.FearInspectorPanel.gameObject.SetActive(!this.FearInspectorPanel.gameObject.activeSelf);
        }

        public void ShowFearInspector(bool show)
        {
            this.FearInspectorPanel.gameObject.SetActive(show);
        }

        public void ToggleInvaderInspector()
        {
            this.InvaderInspectorPanel.gameObject.SetActive(!this.InvaderInspectorPanel.gameObject.activeSelf);
        }

        /// <summary>
        /// Maps each engine location to the view that shows it. It is filled by ConfigureLocation
        /// and the fear discard entry and read by FindLocationView, and it starts empty until
        /// Configure runs.
        /// </summary>
        [NonSerialized]
        private Dictionary<LocationController, LocationView> _locationViews = new Dictionary<LocationController, LocationView>();


        // Small card management

        [NonSerialized]
        private CardView _smallBlightCardView;

        /// <summary>
        /// Creates the small blight card under SmallBlightCardParent on the first call. Later calls
        /// return that same view, even for a different card, until HideSmallBlightCard destroys it.
        /// </summary>
        public CardView ShowSmallBlightCard(CardController card)
        {
            if (_smallBlightCardView == null)
            {
                _smallBlightCardView = CardViewFactory.CreateCardView(card, CardViewFactory.CardViewType.SmallCardFront, SmallBlightCardParent);
            }
            return _smallBlightCardView;
        }

        /// <summary>
        /// Must follow ShowSmallBlightCard, which leaves the field set; clearing the field
        /// afterwards makes the next show build a fresh view.
        /// </summary>
        public void HideSmallBlightCard()
        {
            Destroy(_smallBlightCardView.gameObject);
            _smallBlightCardView = null;
        }

        /// <summary>
        /// Turns the small blight button into a large card and back, with steps timed from
        /// CardFlipDuration D, half H = D/2 and quarter Q = D/4. For example, D = 1 s gives H = 0.5
        /// s and Q = 0.25 s. The full card starts invisible, and its scale is saved so it can be
        /// grown back to that size.
        /// </summary>
        public IEnumerator FlipBlightCard(BlightCardController card)
        {
            BlightCardView smallView = this.BlightCardButton;
            var fullView = this.TemporaryFullCardPanel.ShowSingleFullCard(card);
            var fullScale = fullView.transform.localScale;
            fullView.Fade(0, 0, 0);

            float duration = GameConstants.CardFlipDuration;
            float halfDuration = duration / 2f;
            float quarterDuration = halfDuration / 2f;

            // Positions are read one frame after the full card is shown.
            yield return null;

            smallView.SetInFront(true);
            var endTarget = smallView.transform.position;
            var target = fullView.transform.position;

            // Over the first Q the small card turns edge-on (-90 degrees about Y) while it heads
            // toward the full card's spot.
            smallView.transform.DOMove(target, halfDuration).SetEase(Ease.InCubic);
            smallView.transform.DOLocalRotate(new Vector3(0, -90, 0), quarterDuration).SetEase(Ease.InCubic);

            EffectsHelper.PlayEffect("Card-Reveal");

            // At the edge-on moment the full card appears, also edge-on at 90 degrees and at scale
            // 0.18 beside the small card. UpdateBlight runs here, so the label and button change
            // while neither face is visible.
            yield return new WaitForSeconds(quarterDuration);

            fullView.Fade(1, 0, 0);
            fullView.transform.position = smallView.transform.position * 1.05f;
            fullView.transform.localScale = Vector3.one * 0.18f;
            fullView.transform.localRotation = Quaternion.Euler(0, 90, 0);
            fullView.SetInFront(true);
            UpdateBlight(card);
            smallView.Fade(0, 0, 0);

            // Over H the full card turns face on, grows to its saved scale and settles at its own
            // position. It then stays over the dimming panel for H plus BlightCardDisplayDuration.
            fullView.transform.DOScale(fullScale, halfDuration);
            fullView.transform.DOMove(target, halfDuration).SetEase(Ease.OutCubic);
            fullView.transform.DOLocalRotate(Vector3.zero, halfDuration).SetEase(Ease.OutCubic);

            yield return StartCoroutine(this.DimmingPanel.ShowForDuration(halfDuration + GameConstants.BlightCardDisplayDuration));

            // Both cards head back to the button's original position over D; the small card's
            // rotation is reset first so it comes back face on.
            fullView.transform.DOMove(endTarget, duration);
            fullView.transform.DOScale(0.18f, duration).SetEase(Ease.Linear);
            smallView.transform.localRotation = Quaternion.identity;
            smallView.transform.DOMove(endTarget, duration);

            // Halfway back the two faces cross-fade over H, and the small card is stretched to (4,
            // 6, 1) and then scaled down to 1.
            yield return new WaitForSeconds(halfDuration);
            fullView.Fade(0, halfDuration);
            smallView.Fade(1, halfDuration);
            smallView.transform.localScale = new Vector3(4, 6, 1);
            smallView.transform.DOScale(1, halfDuration).SetEase(Ease.Linear);

            // By this point D has passed since the return moves began, so they have finished
            // before the panel is hidden.
            yield return new WaitForSeconds(halfDuration);
            smallView.SetInFront(false);
            this.TemporaryFullCardPanel.HideCard();
        }

        /// <summary>
        /// Hides the high immigration slot in two overlapping stages. The slot and its label fade
        /// out over FadeDuration F while their layout widths shrink to zero over 2F; for example, F
        /// = 0.3 s gives 0.3 s of fading inside 0.6 s of collapse. Minimum and preferred widths are
        /// saved first so they can be restored.
        /// </summary>
        public IEnumerator RemoveInvaderCardSlot(LocationController location)
        {
            var duration = GameConstants.FadeDuration;
            HighImmigrationSlotView.Fade(0, duration, 0);
            ShortcutExtensions46.DOFade(HighImmigrationLabel, 0, duration);

            duration *= 2;
            var layout = HighImmigrationSlotView.GetComponent<LayoutElement>();
            var layoutMin = layout.minWidth;
            var layoutPref = layout.preferredWidth;
            ShortcutExtensions46.DOMinSize(layout, Vector2.zero, duration);
            ShortcutExtensions46.DOPreferredSize(layout, Vector2.zero, duration);
            var labelLayout = HighImmigrationLabel.GetComponent<LayoutElement>();
            var labelLayoutMin = labelLayout.minWidth;
            var labelLayoutPref = labelLayout.preferredWidth;
            ShortcutExtensions46.DOMinSize(labelLayout, Vector2.zero, duration);
            ShortcutExtensions46.DOPreferredSize(labelLayout, Vector2.zero, duration);
            yield return new WaitForSeconds(duration);
            // After the collapse the objects are deactivated and their alpha and widths are put
            // back, so activating them again in Configure shows them at full size and opacity.
            HighImmigrationSlotView.Fade(1, 0, 0);
            HighImmigrationLabel.alpha = 1;
            HighImmigrationSlotView.gameObject.SetActive(false);
            HighImmigrationLabel.gameObject.SetActive(false);
            layout.minWidth = layoutMin;
            layout.preferredWidth = layoutPref;
            labelLayout.minWidth = labelLayoutMin;
            labelLayout.preferredWidth = labelLayoutPref;


            yield return null;
        }
    }
}
