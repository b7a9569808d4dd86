/*
 * Shows how many of one element a spirit has, and lets the player pick that element while
 * choose-elements activations are attached. Configure and UpdateDisplay set the shown amount.
 * ActivateForChooseElements registers a handler per activation and adds already-selected copies of
 * this element to the label. UpdateInteractions recomputes clickability from all registered
 * handlers. Clicked passes the element to a usable activation's callback and bumps the label when
 * the pick is accepted, and TransferActivations moves every handler to another indicator.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class ElementIndicator : BaseView
    {
        public ElementType ElementType;
        public Image ElementImage;
        public GameObject AmountContainer;
        public TextMeshProUGUI AmountLabel;
        public Button Button;
        [NonSerialized]
        private Dictionary<ChooseElementsActivation, ChooseElementsActivationHandler> _chooseElementsActivationHandlers = new Dictionary<ChooseElementsActivation, ChooseElementsActivationHandler>();

        public bool HasActivation { get { return _chooseElementsActivationHandlers.Any(); } }

        /// <summary>
        /// Bundles the view that owns the choice, the activation itself, and the callback that
        /// receives a clicked element and returns whether the pick was accepted.
        /// </summary>
        protected struct ChooseElementsActivationHandler
        {
            public readonly ChooseElementsActivationView ActivationView;
            public readonly ChooseElementsActivation Activation;
            public readonly Func<ElementType, bool> CompletionHandler;

            public ChooseElementsActivationHandler(ChooseElementsActivationView activationView, ChooseElementsActivation activation, Func<ElementType, bool> completion)
            {
                ActivationView = activationView;
                Activation = activation;
                CompletionHandler = completion;
            }
        }

        public void Configure(SpiritController spirit)
        {
            var amount = spirit.Elements[ElementType];
            UpdateDisplay(amount);
        }

        public void UpdateDisplay(int amount, bool animated = false)
        {
            // Zero or negative amounts hide the count badge and dim the icon to half grey at half
            // alpha. The label is still set to "0" so that later int.Parse calls on it succeed.
            if(amount > 0)
            {
                AmountContainer.gameObject.SetActive(true);
                AmountLabel.text = amount.ToString();
                ElementImage.color = Color.white;
            }
            else
            {
                AmountContainer.gameObject.SetActive(false);
                AmountLabel.text = "0";
                ElementImage.color = new Color(.5f, .5f, .5f, .5f);
            }
        }

        public void ActivateForChooseElements(ChooseElementsActivationView activationView, ChooseElementsActivation activation, Func<ElementType, bool> completionHandler)
        {
            var selectedElements = activationView.GetSelectedElements(activation);
            if(selectedElements != null)
            {
                var numSelected = selectedElements.Count(e => e == this.ElementType);
                if(numSelected > 0)
                {
                    // Relies on the label always holding a plain integer, which UpdateDisplay
                    // ensures; for example, label "2" with one selected copy becomes 3.
                    var amount = int.Parse(AmountLabel.text);
                    UpdateDisplay(amount + numSelected);
                }
            }

            var handler = new ChooseElementsActivationHandler(activationView, activation, completionHandler);
            _chooseElementsActivationHandlers[activation] = handler;
            
            // The indicator is brought in front only when the activation can be used by the view
            // and is exclusive.
            SetInFront(activation.CanBeUsedByView && activation.IsExclusive, 1, true, null);
            UpdateInteractions();
        }

        public void UpdateDisplayForChooseElements(ChooseElementsActivationView activationView, ChooseElementsActivation activation)
        {
            SetInFront(activation.CanBeUsedByView && activation.IsExclusive, 1, true, null);
            UpdateInteractions();
        }

        public void DeactivateForChooseElements(ChooseElementsActivation activation)
        {
            _chooseElementsActivationHandlers.Remove(activation);
            
            SetInFront(false, 1, false, null);
            UpdateInteractions();
        }

        void UpdateInteractions()
        {
            // Clickable when at least one registered activation is usable and its view still
            // allows this element. With no handlers, Any returns false and the button is disabled.
            bool interactable = _chooseElementsActivationHandlers.Values.Any(a => a.Activation.CanBeUsedByView && a.ActivationView.IsElementSelectable(a.Activation, ElementType));

            Button.interactable = interactable;
            ElementImage.raycastTarget = interactable;

            SetHighlighted(interactable, 0, true);
        }

        public void Clicked()
        {
            // Takes the first usable activation in dictionary enumeration order; if none is
            // usable, the click does nothing.
            var eligibleActivation = _chooseElementsActivationHandlers.Keys.FirstOrDefault(a => a.CanBeUsedByView);
            if(eligibleActivation != null)
            {
                var handler = _chooseElementsActivationHandlers[eligibleActivation];
                // The counter and icon change only when the callback accepts the element.
                if(handler.CompletionHandler.Invoke(ElementType))
                {
                    AmountContainer.gameObject.SetActive(true);
                    AmountLabel.AdjustNumber(1, 0);
                    ElementImage.color = Color.white;
                    
                    // Only the activation that handled the click is re-checked here, whereas
                    // UpdateInteractions considers every handler.
                    var interactable = eligibleActivation.CanBeUsedByView && handler.ActivationView.IsElementSelectable(eligibleActivation, ElementType);

                    Button.interactable = interactable;
                    ElementImage.raycastTarget = interactable;

                    SetHighlighted(interactable, 0, true);
                }
            }
        }

        public void TransferActivations(ElementIndicator toOtherView)
        {
            // The keys are copied first because DeactivateForChooseElements removes entries, and
            // changing a Dictionary while enumerating it throws.
            foreach(var activation in _chooseElementsActivationHandlers.Keys.ToList())
            {
                var handler = _chooseElementsActivationHandlers[activation];
                toOtherView.ActivateForChooseElements(handler.ActivationView, activation, handler.CompletionHandler);
                DeactivateForChooseElements(activation);
            }
        }
    }
}
