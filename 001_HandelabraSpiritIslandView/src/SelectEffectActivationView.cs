/*
 * Lets the player choose one effect on the card that is the source of the activation. GetCardView
 * finds that card's view, and when none exists for a blight card it creates a small blight card on
 * the HUD. Activate, Deactivate and ShowTutorialEffect all go through it. The chosen Effect comes
 * back through the view's callback and is passed on when the activation is intended. Deactivate
 * hides the small blight card again.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class SelectEffectActivationView : ActivationView
    {
        public override void Activate(Activation activation, bool allowProceed)
        {
            base.Activate(activation, allowProceed);

            SelectEffectActivation selectEffect = activation as SelectEffectActivation;
            Debug.Log("SelectEffectActivationView from " + selectEffect.SourceController);

            CardView view = GetCardView(selectEffect);
            // The restricted choice, possibly null, is handed to the view along with the callback.
            string restrictedChoice = GetRestrictedChoice(activation);
            if (view != null)
            {
                view.ActivateForSelectEffect(selectEffect, restrictedChoice, delegate (Effect effect)
                {
                    IntendActivation(selectEffect, allowProceed, effect);
                });
            }
        }

        public override bool Deactivate(Activation activation)
        {
            bool result = base.Deactivate(activation);

            SelectEffectActivation selectEffect = activation as SelectEffectActivation;

            CardView view = GetCardView(selectEffect);
            if (view != null)
            {
                view.DeactivateForSelectEffect(selectEffect);
                // Any blight card view leads to hiding the small blight card, whether it was found
                // or created.
                if (view is BlightCardView)
                {
                    HUDView.HideSmallBlightCard();
                }
            }

            return result;
        }

        private CardView GetCardView(SelectEffectActivation selectEffect)
        {
            CardView view = null;
            CardController ownerCard = selectEffect.SourceCardController;
            if (ownerCard != null)
            {
                view = GameViewController.FindCardView(ownerCard);
                // Only blight cards get a view made on demand. Other cards without a view yield
                // null, and every caller then skips its work.
                if (view == null && ownerCard is BlightCardController)
                {
                    Debug.Log("Creating blight card view");
                    view = HUDView.ShowSmallBlightCard(ownerCard);
                }
            }
            else
            {
                Debug.LogWarning("SelectEffectActivation has no SourceCardController: " + selectEffect);
            }
            return view;
        }

        public override void ShowTutorialEffect(Activation activation, bool show)
        {
            base.ShowTutorialEffect(activation, show);
            SelectEffectActivation selectEffect = activation as SelectEffectActivation;
            // If no view exists yet, this can also create the small blight card view.
            CardView view = GetCardView(selectEffect);

            if (view != null)
            {
                view.ShowTutorialEffectForSelectEffect(selectEffect, show);
            }
        }
    }
}
