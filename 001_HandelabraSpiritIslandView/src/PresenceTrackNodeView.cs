/*
 * Renders one presence track node. Configure sets the number, the bottom caption, the border and
 * the icon from the node controller, and it places a presence piece on the node while the node is
 * still covered. The caption set by the starting-or-other branch comes first and may be
 * overwritten by the type switch that follows.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using TMPro;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.View
{
    public class PresenceTrackNodeView : BaseView
    {
        [SerializeField] public TextMeshProUGUI BottomLabel;
        [SerializeField] public TextMeshProUGUI MainLabel;
        [SerializeField] public Image MainImage;
        [SerializeField] public Image BorderImage;
        [SerializeField] public Sprite EnergySprite;
        [SerializeField] public Sprite CardPlaySprite;
        [SerializeField] public Sprite ReclaimCardsSprite;
        [SerializeField] public Sprite AnyElementSprite;
        [SerializeField] public Sprite StartingBorderSprite;
        [SerializeField] public Sprite OtherBorderSprite;
        [SerializeField] public RectTransform PresenceParent;
        [SerializeField] public PresenceView PresenceViewPrefab;
        [SerializeField] public SpriteAtlas SupportAtlas;

        public void Configure(PresenceTrackNodeController node)
        {
            MainLabel.text = $"{node.Number}";
            // Starting nodes caption what the track grants per turn; other nodes just repeat the
            // number in the bottom label.
            if (node.PresenceTrackNode.IsStartingNode)
            {
                BottomLabel.text = node.IsEnergyPerTurn ? "Energy/Turn" : "Card Plays";
                BorderImage.sprite = StartingBorderSprite;
            }
            else
            {
                BottomLabel.text = MainLabel.text;
                BorderImage.sprite = OtherBorderSprite;
            }

            // Node types without a case here keep whatever MainImage sprite the prefab already
            // had.
            switch (node.TrackNodeType)
            {
                case TrackNodeType.CardPlaysPerTurn:
                    MainImage.sprite = CardPlaySprite;
                    break;
                case TrackNodeType.EnergyPerTurn:
                    MainImage.sprite = EnergySprite;
                    break;
                case TrackNodeType.Element:
                    // The first element type's name serves as both the atlas sprite key and the
                    // caption; a null or empty list falls back to the any-element icon.
                    if (node.ElementTypes?.Any() ?? false)
                    {
                        var element = node.ElementTypes.First().ToString();
                        MainImage.sprite = SupportAtlas.GetSprite(element);
                        BottomLabel.text = element;
                    }
                    else
                    {
                        MainImage.sprite = AnyElementSprite;
                        BottomLabel.text = "Any";
                    }

                    // Element icons are drawn at 80% scale.
                    MainImage.transform.localScale = 0.8f * Vector3.one;
                    break;
                case TrackNodeType.ReclaimCards:
                    MainImage.sprite = ReclaimCardsSprite;
                    BottomLabel.text = "Reclaim One";
                    // Reclaim nodes show no number, only the icon and the caption.
                    MainLabel.text = "";
                    break;
            }

            // A presence view is spawned only while the node is covered, and the node's
            // PresenceController is used for both its setup and its object name.
            if (!node.IsUncovered)
            {
                var view = Instantiate(PresenceViewPrefab, PresenceParent);
                view.Configure(node.PresenceController, true);
                view.name = node.PresenceController.Identifier;
            }
        }
    }
}
