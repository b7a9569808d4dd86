/*
 * Drives a button for picking one effect in a select-effect activation. Configure writes the
 * effect description to the label, stores the completion handler, brings the button in front and
 * can mark the involved spirits. OnPointerDown records when the press began, and Clicked uses that
 * time to tell a normal click, which runs the handler, from a long press on mobile, which only
 * hides the parent tooltip.
 */
using System;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class SelectEffectButton : BaseView, IPointerDownHandler
    {
        public TextMeshProUGUI Label;
        public Button Button;
        public ShowFullCard ShowFullCard;
        public Image[] SpiritImages;
        public SpriteAtlas SpriteAtlas;

        [NonSerialized]
        private SelectEffectActivation _selectEffectActivation;
        [NonSerialized]
        private Action _selectEffectCompletionHandler;
        /// <summary>
        /// Press start time, or null when no press has been recorded since the last click.
        /// </summary>
        private float? _touchDownTime;

        public void Configure(SelectEffectActivation activation, Effect effect, Action completionHandler, bool showSpirit)
        {
            Label.text = TextHelper.ReplaceTemplates(effect.Description);
            _selectEffectActivation = activation;
            _selectEffectCompletionHandler = completionHandler;
            SetInFront(true);
            if (showSpirit)
            {
                ShowSpiritImage(activation);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
		{
            _touchDownTime = Time.time;
		}

        public void Clicked()
        {
            float currentTime = Time.time;
            // The subtraction is lifted over the nullable, so with no recorded press downDuration
            // is null and the long-press test is false. Pressing at 10.0 and releasing at 11.2
            // gives 1.2, which cancels on mobile.
            float? downDuration = currentTime - _touchDownTime;
            // Clearing it makes each click need its own fresh press.
            _touchDownTime = null;
            if (Application.isMobilePlatform && downDuration >= 1f)
			{
                // A long press cancels the click.
                TooltipHelper tooltip = GetComponentInParent<TooltipHelper>();
                if (tooltip != null)
				{
                    tooltip.HideTooltip();
				}
                return;
			}
            _selectEffectCompletionHandler?.Invoke();
        }

        /// <summary>
        /// Unlike HintItem, the source spirit and every decision maker are marked together. Images
        /// are only switched on, and image i belongs to spirit i.
        /// </summary>
        private void ShowSpiritImage(Activation activation)
		{
            for (int i = 0; i < SpiritImages.Length; i++)
            {
                bool show = false;
                Image image = SpiritImages[i];
                SpiritController spirit = activation.GameController.SpiritControllers.ElementAtOrDefault(i);
                if (spirit != null)
                {
                    if ((activation.SourceSpiritController == spirit)
                        || (activation.DecisionMakers != null && activation.DecisionMakers.Contains(spirit)))
                    {
                        show = true;
                        image.sprite = SpriteAtlas.GetSprite("Flower_" + spirit.Identifier);
                    }
                }
                if (show)
                {
                    image.gameObject.SetActive(true);
                }
            }
        }
    }
}
