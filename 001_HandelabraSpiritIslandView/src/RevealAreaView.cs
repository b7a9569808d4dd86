/*
 * Shows the cards a spirit reveals when gaining a power. Each spirit gets one cloned location view
 * and one tab, held in two dictionaries keyed by SpiritController that are filled and emptied
 * together. AddGainPowerCardTab creates both, and ShowTabForSpirit then activates only that
 * spirit's view and highlights its tab. RevealCardsImmediate and RevealCardsAnimated add the card
 * views; the animated version is a coroutine that flips each card out of an origin location.
 * Minimize and Restore hide or show the area while toggling each listed spirit's restore button,
 * and ClearLocation and ResetAndClear destroy views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class RevealAreaView : MonoBehaviour
    {
        [NonSerialized]
        // Dictionary of location views, indexed by the spirit they belong to
        private Dictionary<SpiritController, LocationView> _locationViews = new Dictionary<SpiritController, LocationView>();
        [NonSerialized]
        // Dictionary of tab buttons, indexed by the spirit they belong to
        private Dictionary<SpiritController, RevealTabButton> _tabButtons = new Dictionary<SpiritController, RevealTabButton>();

        public GameObject Title;
        
        /// <summary>
        /// Template that AddGainPowerCardTab clones once per spirit under the template's own
        /// parent. The template itself never goes into the dictionary.
        /// </summary>
        public LocationView LocationView;
        
        public RevealTabButton TabButtonPrefab;
        
        public RectTransform TabContainer;
        
        public GameViewController GameViewController;

        public CardView FindCardView(CardController card)
        {
            CardView cardView = null;
            // Searches every spirit's view and returns the first match, or null if no view holds
            // the card.
            foreach (LocationView lv in _locationViews.Values)
            {
                cardView = lv.FindCardView(card);
                if (cardView != null)
                {
                    break;
                }
            }
            return cardView;
        }

        public PowerView FindPowerView(PowerController power)
        {
            PowerView powerView = null;
            // Only powers that belong to a power card can be found here; any other power gives
            // null.
            if (power.OwnerPowerCardController != null)
            {
                PowerCardView powerCardView = this.FindCardView(power.OwnerPowerCardController) as PowerCardView;
                if (powerCardView != null)
                {
                    powerView = powerCardView.PowerView;
                }
            }
            return powerView;
        }

        public LocationView FindLocationView(LocationController location)
        {
            LocationView lv = null;
            // Only a spirit's reveal location maps to a reveal view; any other location gives null.
            if (location.LocationType == LocationType.Reveal && location.Owner is SpiritController spirit)
            {
                _locationViews.TryGetValue(spirit, out lv);
            }
            return lv;
        }

        // Tell the reveal area view we're revealing cards for a specific spirit
        public void AddGainPowerCardTab(SpiritController spirit, IEnumerable<CardController> cards)
        {
            LocationView lv = Instantiate(LocationView, LocationView.transform.parent);
            lv.name = spirit.Identifier;
            lv.Configure(spirit.RevealLocation);
            _locationViews[spirit] = lv;
            // Figure out whether these are major or minor power cards, or mixed
            bool? isMajor = null;
            // Cast requires every card to be a PowerCardController and throws on the first other
            // card once All enumerates. All major gives true, all minor gives false, and a mix
            // gives null. An empty list counts as all major.
            var powerCards = cards.Cast<PowerCardController>();
            if (powerCards.All(c => c.IsMajorPowerCard))
            {
                isMajor = true;
            }
            else if (powerCards.All(c => c.IsMinorPowerCard))
            {
                isMajor = false;
            }
            // Add a tab for this location view
            RevealTabButton tab = Instantiate(TabButtonPrefab, TabContainer);
            tab.name = spirit.Identifier;
            // Clicking the tab shows this spirit's view through the same path the reveal methods
            // use.
            tab.Configure(spirit, isMajor, () =>
            {
                ShowTabForSpirit(spirit);
            });
            _tabButtons[spirit] = tab;
        }

        public void ShowForSpiritView(SpiritView spiritView)
        {
            gameObject.SetActive(true);
            ShowTabForSpirit(spiritView.SpiritController);
            // The restore button is hidden because the area is now open for this spirit.
            spiritView.RestoreRevealedCardsButton.gameObject.SetActive(false);
        }

        private void ShowTabForSpirit(SpiritController spirit)
        {
            foreach(var kv in _locationViews)
            {
                // Leaves exactly the chosen spirit's view active and its tab selected. A spirit
                // with no entry hides every view and deselects every tab.
                kv.Value.gameObject.SetActive(kv.Key == spirit);
            }
            foreach (var kv in _tabButtons)
            {
                kv.Value.SetSelected(kv.Key == spirit);
            }
        }

        public bool IsShowingCards(SpiritController spirit, IEnumerable<CardController> cards)
        {
            bool ret = false;
            if (_locationViews.TryGetValue(spirit, out var lv))
            {
                // Every card must already have a view in that spirit's location. An empty card
                // list gives true whenever the spirit has a view.
                ret = cards.All(c => lv.FindCardView(c) != null);
            }
            return ret;
        }

        public bool IsShowingForSpirit(SpiritController spirit)
        {
            // Checks the tab dictionary, which is filled and emptied alongside the view
            // dictionary.
            return _tabButtons.ContainsKey(spirit);
        }

        public void RevealCardsImmediate(IEnumerable<CardController> cards, SpiritController spirit)
        {
            AddGainPowerCardTab(spirit, cards);
            ShowTabForSpirit(spirit);
            // The lookup cannot miss, because AddGainPowerCardTab has just stored this spirit's
            // view.
            LocationView locationView = _locationViews[spirit];
            foreach(var card in cards)
            {
                locationView.CreateCardView(card, CardViewFactory.CardViewType.FullCardFront, c => cards);
            }
        }

        public IEnumerator RevealCardsAnimated(IEnumerable<CardController> cards, SpiritController spirit, LocationView originLocationView)
        {
            Debug.Log("RevealCardsAnimated: " + originLocationView?.name);
            AddGainPowerCardTab(spirit, cards);
            ShowTabForSpirit(spirit);
            LocationView locationView = _locationViews[spirit];
            
            // Example: a flip duration of 0.8 s gives 0.4 s halves and 0.2 s quarters. Each card
            // then takes about 0.6 s (a quarter, then a half) plus a frame.
            var duration = GameConstants.CardFlipDuration;
            var halfDuration = duration / 2;
            var quarterDuration = halfDuration / 2;
            
            var fullViews = new Dictionary<CardController, CardView>();
            // No layout, hidden
            foreach (var card in cards)
            {
                var fullView = locationView.CreateCardView(card, CardViewFactory.CardViewType.FullCardFront, c => cards);
                // Full views are created invisible so the layout can place them at their final
                // positions before any animation starts.
                fullView.Fade(0, 0, 0);
                fullViews[card] = fullView;
            }
            
            // Wait for layout
            yield return null;
            // After a frame of layout, each full view is detached from layout so the tweens can
            // move it without being reset. The position the layout gave it becomes the tween
            // target.
            foreach (var fullView in fullViews.Values)
            {
                fullView.IgnoreLayout(true);
            }
            
            yield return null;
            foreach (var card in cards)
            {
                Debug.Log("Revealed: " + card.Identifier);
                // With no origin view, the per-card animation is skipped.
                if (originLocationView != null)
                {
                    var smallView = originLocationView.CreateCardView(card, CardViewFactory.CardViewType.SmallCardBack);
                    var fullView = fullViews[card];
                
                    // Bring in front of the discard
                    yield return null;
                    smallView.SetInFront(true, 3);
                    smallView.IgnoreLayout(true);
                
                    // Move the small card to the target position, rotate it around
                    var target = fullView.transform.position;
                    // The card back turns edge-on (-90 degrees) during the first quarter, and the
                    // swap below happens at that moment. The full view then starts edge-on from
                    // the other side (90 degrees) and turns to face the viewer, so the switch is
                    // hidden.
                    smallView.transform.DOMove(target, halfDuration).SetEase(Ease.InCubic);
                    smallView.transform.DOLocalRotate(new Vector3(0, -90, 0), quarterDuration).SetEase(Ease.InCubic);
                    // Card view is faded out by default, need to reset now and position it well
                    // Fire a nice spark effect as the card turns to face us
                    // Convert to full size card view
                    // Fade in the new card
                    EffectsHelper.PlayEffect("Card-Reveal", true);
                    yield return new WaitForSeconds(quarterDuration);
                    fullView.Fade(1, 0, 0);
                    // The full card starts small, just beyond the card back's position, and grows
                    // to the location's card scale while moving to its laid-out spot.
                    fullView.transform.position = smallView.transform.position*1.05f;
                    fullView.transform.localScale = Vector3.one*0.18f;
                    fullView.transform.localRotation = Quaternion.Euler(0, 90, 0);
                    fullView.SetInFront(true, 3);
                    Destroy(smallView.gameObject);
                
                    fullView.transform.DOScale(locationView.CardScale, halfDuration);
                    fullView.transform.DOMove(target, halfDuration).SetEase(Ease.OutCubic);
                    // Waiting for the rotation to finish makes the cards reveal one after another
                    // rather than all at once.
                    yield return fullView.transform.DOLocalRotate(Vector3.zero, halfDuration).SetEase(Ease.OutCubic).WaitForCompletion();
                    
                    // Front ordering is dropped once the card has landed in place.
                    fullView.SetInFront(false, 1);
                }
            }
            
            // Restore layout, keep visible
            foreach (var fullView in fullViews.Values)
            {
                // Layout control is handed back only after every card has finished.
                fullView.IgnoreLayout(false);
            }
        }

        public void Minimize()
        {
            // Each spirit with a tab gets its restore button shown, so the area can be reopened
            // from that spirit.
            gameObject.SetActive(false);
            foreach (var spirit in _tabButtons.Keys)
            {
                var spiritView = GameViewController.FindSpiritView(spirit);
                if (spiritView != null)
                {
                    spiritView.RestoreRevealedCardsButton.gameObject.SetActive(true);
                }
            }
        }

        public void Restore()
        {
            // The reverse of Minimize: the area is shown and every listed spirit's restore button
            // is hidden again.
            gameObject.SetActive(true);
            foreach (var spirit in _tabButtons.Keys)
            {
                var spiritView = GameViewController.FindSpiritView(spirit);
                if (spiritView != null)
                {
                    spiritView.RestoreRevealedCardsButton.gameObject.SetActive(false);
                }
            }
        }

        public void ResetAndClear()
        {
            // Destroys every view and tab, empties both dictionaries and hides the area.
            foreach(var lv in _locationViews.Values)
            {
                Destroy(lv.gameObject);
            }
            _locationViews.Clear();
            foreach(var tab in _tabButtons.Values)
            {
                Destroy(tab.gameObject);
            }
            _tabButtons.Clear();
            gameObject.SetActive(false);
        }

        public void ClearLocation(LocationController location, bool hideIfEmpty)
        {
            // Only locations owned by a spirit are cleared, and the location's type is not
            // checked.
            if (location.Owner is SpiritController spirit)
            {
                // Close stuff out if it exists
                if (_locationViews.ContainsKey(spirit))
                {
                    LocationView lv = _locationViews[spirit];
                    _locationViews.Remove(spirit);
                    Destroy(lv.gameObject);
                }
                if (_tabButtons.ContainsKey(spirit))
                {
                    RevealTabButton tab = _tabButtons[spirit];
                    _tabButtons.Remove(spirit);
                    Destroy(tab.gameObject);
                }
                var spiritView = GameViewController.FindSpiritView(spirit);
                if (spiritView != null)
                {
                    spiritView.RestoreRevealedCardsButton.gameObject.SetActive(false);
                }
            }
            // Show the next in the list if one remains
            if (_locationViews.Count > 0)
            {
                // Shows whichever spirit the dictionary enumerates first. Dictionary does not
                // define that order.
                SpiritController first = _locationViews.Keys.First();
                ShowTabForSpirit(first);
            }
            else
            {
                // When nothing remains, the area is hidden only if hideIfEmpty is set; otherwise
                // it stays open with no tabs.
                if (_locationViews.Count == 0 && hideIfEmpty)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
