/*
 * Plays a named UI sound effect when a control is clicked. On a Button, Start hooks OnClick to
 * onClick unless a persistent listener already targets this component, so each click plays once.
 * Objects without a Button get OnClick from the pointer-click event instead.
 */
using Handelabra.SpiritIsland.Engine.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class PointerSFX : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
    {
        public enum PointerDownEffect
        {
            ClickLight,
            ClickHeavy,
            /// <summary>
            /// Has no case in OnClick's switch, so it plays the same sound as ClickLight.
            /// </summary>
            ClickGrow,
            ClickBack,
            ClickStart,
            ClickPanelMove
        }
        
        public PointerDownEffect PlayPointerDownEffect;
        public GameObject Highlight;
        public bool OnlyIfHighlighted;

        private void Start()
        {
            Button button = GetComponent<Button>();
            if (button != null)
            {
                bool found = false;
                // Only listeners saved in the inspector are counted; ones added from code are not
                // seen here.
                for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
                {
                    if (button.onClick.GetPersistentTarget(i) == this)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    button.onClick.AddListener(OnClick);
                }
            }
        }
        
        public bool PlayPointerEnterEffect = true;

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (PlayPointerEnterEffect)
            {
                bool playEffect = true;
                Button button = GetComponent<Button>();
                if (button != null)
                {
                    playEffect = button.interactable;
                }
            }
		}

		/// <summary>
		/// On a Button with this component, a click reaches OnClick through onClick only.
		/// </summary>
		public void OnPointerClick(PointerEventData pointerEventData)
		{
			if (GetComponent<Button>() != null)
			{
				return;
			}
			OnClick();
		}

		public void OnClick()
		{
			bool shouldPlayEffect = true;

			// With no Highlight set, the warning is logged and the sound still plays; otherwise an
			// inactive Highlight suppresses it.
			if(OnlyIfHighlighted)
			{
				if(Highlight == null)
				{
					Log.Warning("PointerSFX of " + this + " is true, but the Highlight GameObject is not set.");
				}
				else if(!Highlight.activeSelf)
				{
					shouldPlayEffect = false;
				}
			}

			if(shouldPlayEffect)
			{
				switch(PlayPointerDownEffect)
				{
					case PointerDownEffect.ClickHeavy:
                        EffectsHelper.PlayEffect("Click-Heavy");
						break;
					case PointerDownEffect.ClickBack:
						EffectsHelper.PlayEffect("Undo");
						break;
					case PointerDownEffect.ClickStart:
						EffectsHelper.PlayEffect("Click-Start");
						break;
					case PointerDownEffect.ClickPanelMove:
						EffectsHelper.PlayEffect("GrowthPanel-Exit");
						break;
					case PointerDownEffect.ClickLight:
					default:
                        EffectsHelper.PlayEffect("Click-Light");
						break;
				}
			}
		}
    }
}
