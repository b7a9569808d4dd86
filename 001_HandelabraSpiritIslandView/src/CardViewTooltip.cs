/*
 * Shows a tooltip for a card. Configure stores the card, its small view and the body text.
 * Enabling the tooltip builds a scaled full front view of the card as its child, and disabling it
 * destroys that view, so the full view exists only while the tooltip is active. Each frame the
 * tooltip resets its rotation and offsets a shrunken parent scale so its size stays the same.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using TMPro;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class CardViewTooltip : MonoBehaviour
    {
        public TextMeshProUGUI BodyLabel;

        public float ScaleFactor = 1f;
        public float FullCardScaleFactor = 0.5f;

        [System.NonSerialized]
        private CardController _card;
        private CardView _fullView;
        private CardView _smallView;

        public void Configure(CardController card, string body, CardView smallView)
        {
            _card = card;
            _smallView = smallView;
            BodyLabel.text = body;
        }

        private void Update()
        {
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            Vector3 parentScale = transform.parent.localScale;
            if (parentScale.x < 1f)
            {
                // Example: a parent scale of 0.5 with ScaleFactor 1 gives a local scale of 2, so
                // the tooltip still appears at size 1. Parents at scale 1 or larger leave it at
                // scale one.
                transform.localScale = new Vector3(ScaleFactor / parentScale.x, ScaleFactor / parentScale.y, ScaleFactor / parentScale.z);
            }
        }

        private void OnEnable()
        {
            // Configure must have run before the tooltip is enabled; otherwise no full view is
            // created.
            if (_card != null && _fullView == null)
            {
                _fullView = CardViewFactory.CreateCardView(_card, CardViewFactory.CardViewType.FullCardFront, transform);
                _fullView.transform.localScale = Vector3.one * FullCardScaleFactor;

                // Links the small card's power view to the power view of the newly created full
                // card.
                if (_fullView is PowerCardView otherView)
                {
                    (_smallView as PowerCardView).PowerView.UpdateOtherPowerView(otherView.PowerView);
                }
            }
        }

        private void OnDisable()
        {
            if (_fullView != null)
            {
                Destroy(_fullView.gameObject);
                _fullView = null;
            }
        }

    }

}
