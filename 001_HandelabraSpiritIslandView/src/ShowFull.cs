/*
 * Opens a full-size view of a card, island board or spirit in a shared FullCardPanel on
 * right-click, on left-click when allowed, or on double-tap on mobile. The generic base handles
 * the input and picks what to show: the explicitly set Thing, or else whatever the attached
 * MainView displays. Each subclass supplies that lookup and the call into FullCardPanel, passing
 * Context along unchanged.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Handelabra.SpiritIsland.View
{
    public abstract class ShowFull<T,U>: MonoBehaviour,  IPointerClickHandler
        where T: BaseController
        where U: BaseView
    {

        /// <summary>
        /// Called only when Thing is null and MainView is set; returns the controller that MainView
        /// displays.
        /// </summary>
        protected abstract T GetThingToShow();
        protected abstract void ShowThing(T thing);

        public U MainView; // will show controller from here
        public FullCardPanel FullCardPanel; // will show card here
        /// <summary>
        /// When set, replaces each subclass's default side choice in ShowThing; null keeps the
        /// default.
        /// </summary>
        public bool? OverrideShowFrontSide;

        public T Thing { get { return _thing; } set { _thing = value; } }
        public Func<T, IEnumerable<T>> Context { get { return _context; } set { _context = value; } }

        public bool AllowLeftClick;
        public bool AllowDoubleClickOnMobile = true;

        [NonSerialized]
        private T _thing;
        [NonSerialized]
        private Func<T, IEnumerable<T>> _context;

        public void OnPointerClick(PointerEventData eventData)
        {
            // This is largely for IPad Mini, for which we can't detect a
            // right click, so double-clicking on a card is what brings
            // up the big version.
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                Show();
                return;
            }

            if (AllowLeftClick && eventData.button == PointerEventData.InputButton.Left)
            {
                Show();
                return;
            }

            // A second click within 0.35 seconds shows the item, e.g. clicks at 10.0 and 10.2 open
            // it, while 10.0 and 10.5 just restart the timer at 10.5. Clearing the time after a
            // show makes a third quick tap start a new pair.
            if (Application.isMobilePlatform && AllowDoubleClickOnMobile)
            {
                const float doubleClickTime = 0.35f;
                if (_lastClickTime != null && Time.time - _lastClickTime < doubleClickTime)
                {
                    _lastClickTime = null;
                    Show();
                }
                else
                {
                    _lastClickTime = Time.time;
                }
            }
        }

        // This is deliberately public!
        public void Show()
        {
            // Does nothing without a FullCardPanel, or when neither Thing nor MainView yields a
            // controller.
            if (FullCardPanel != null)
            {
                T thingToShow = _thing;
                if (thingToShow == null && MainView != null)
                {
                    // If they haven't given us a controller to show, then we
                    // assume they want to show the full size version of whatever
                    // it is this thing is placed on top of.
                    thingToShow = GetThingToShow();
                }

                if (thingToShow != null)
                {
                    // The panel object is activated before ShowThing fills it.
                    FullCardPanel.gameObject.SetActive(true);
                    ShowThing(thingToShow);
                }
            }
        }

        /// <summary>
        /// Copies only Thing, MainView and FullCardPanel; Context, OverrideShowFrontSide and the
        /// click settings stay as they are. A null argument changes nothing.
        /// </summary>
        public void Configure(ShowFull<T, U> other)
        {
            if (other != null)
            {
                Thing = other.Thing;
                MainView = other.MainView;
                FullCardPanel = other.FullCardPanel;
            }
        }

        /// <summary>
        /// Time of the last unpaired click, or null when no click is waiting for a second one.
        /// </summary>
        private float? _lastClickTime = null;
    }

    public class ShowFullCard: ShowFull<CardController, CardView>
    {
        protected override CardController GetThingToShow()
        {
            return MainView.Card;
        }

        protected override void ShowThing(CardController thing)
        {
            // An OverrideShowFrontSide value, if set, replaces the factory's answer.
            bool shouldAllowViewingFlipSide = CardViewFactory.ShouldAllowViewingFlipSide(thing);
            if (OverrideShowFrontSide != null)
            {
                shouldAllowViewingFlipSide = OverrideShowFrontSide.Value;
            }
            FullCardPanel.ShowCard(thing, shouldAllowViewingFlipSide, Context);
        }
    }

    public class ShowFullIslandBoard : ShowFull<IslandBoardController, IslandBoardView>
    {
        protected override IslandBoardController GetThingToShow()
        {
            return MainView.IslandBoard;
        }

        protected override void ShowThing(IslandBoardController thing)
        {
            // Boards and spirits show the front side unless an override says otherwise.
            bool showFront = OverrideShowFrontSide ?? true;
            FullCardPanel.ShowIslandBoard(thing, showFront, Context);
        }
    }

    public class ShowFullSpirit : ShowFull<SpiritController, SpiritView>
    {
        protected override SpiritController GetThingToShow()
        {
            return MainView.SpiritController;
        }

        protected override void ShowThing(SpiritController thing)
        {
            // Plays an effect keyed by the spirit's Identifier before the panel is filled.
            EffectsHelper.PlayEffect("Spirit-" + thing.Identifier);
            bool showFront = OverrideShowFrontSide ?? true;
            FullCardPanel.ShowSpirit(thing, showFront, Context);
        }
    }
}
