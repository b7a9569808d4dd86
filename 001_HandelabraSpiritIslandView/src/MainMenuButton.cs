/*
 * Holds one main-menu button's intro settings: its ship launch delay, its coast and button
 * targets, an optional chained next button, and a FlagPlanted flag that a ship sets once its
 * explorer reaches the button.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class MainMenuButton : MonoBehaviour
    {
        public float ShipDelay;
        public string Title;
        public Image SymbolImage;
        public RectTransform CoastTarget;
        public RectTransform ButtonTarget;

        public MainMenuButton NextButton;

        public bool FlagPlanted;

        public void ShowSymbol(bool show, bool animated)
        {
            if (animated)
            {
                // The animated path fades alpha to 1 or 0 over one second; the instant path sets
                // the same end colours, opaque white or fully transparent white.
                SymbolImage.DOFade(show ? 1 : 0, 1);
            }
            else
            {
                SymbolImage.color = show ? Color.white : new Color(1f, 1f, 1f, 0f);
            }
        }

        public void Clicked()
        {
            if (!FlagPlanted)
            {
                // User clicked too soon. Submit analytics event.
                SISocialHelper.RecordMainMenuButtonClicked(this);
            }
        }
    }
}
