/*
 * Binds the controller's fear deck, earned and discard locations to three location views, reports
 * each opening and closing of the panel to the tutorial manager, and relaxes the base class's
 * blocking so card selection, fear card flips and power use still work while the panel is shown.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class FearInspectorPanel: MultiInspectorPanel
    {
        public LocationView FearInspectorDeckView;
        public LocationView FearInspectorEarnedView;
        public LocationView FearInspectorDiscardView;

        /// <summary>
        /// Base configuration runs first, then each fear location is bound to its own view.
        /// </summary>
        public override void Configure(GameController gc)
        {
            base.Configure(gc);
            ConfigureLocation(gc.FearDeck, FearInspectorDeckView);
            ConfigureLocation(gc.FearDiscard, FearInspectorDiscardView);
            ConfigureLocation(gc.FearEarned, FearInspectorEarnedView);
        }

        /// <summary>
        /// Runs whenever the object is activated, and OnDisable whenever it is deactivated, so
        /// every open and close is recorded.
        /// </summary>
        private void OnEnable()
        {
            TutorialManager.MarkInterfaceUsed("OpenFear");
        }

        private void OnDisable()
        {
            TutorialManager.MarkInterfaceUsed("CloseFear");
        }

        public override bool ShouldBlockIntent(Intent intent)
        {
            // Only a blocking result is re-examined; this override can remove a block but never
            // add one.
            bool decision = base.ShouldBlockIntent(intent);

            // Exception for selecting a card
            if (decision && intent.Activation is SelectCardActivation)
            {
                decision = false;
            }

            return decision;
        }

        public override bool ShouldBlockGameAction(GameAction action)
        {
            // Like the intent check, this override only ever turns a block into a pass; all other
            // actions keep the base decision.
            bool decision = base.ShouldBlockGameAction(action);

            if (decision)
            {

                // Override blocking for FearCards flipping - they're everywhere now
                if (action is FlipCardAction fc && fc.CardBeingFlipped is FearCardController)
                {
                    decision = false;
                }
                else if (action is UsePowerAction)
                {
                    // Powers are also access in fear panes
                    decision = false;
                }
            }
            return decision;
        }
    }
}
