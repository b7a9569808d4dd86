/*
 * Builds card, spirit-panel and innate-power views by choosing a prefab from a shared
 * CardViewPrefabs asset, instantiating it under a given parent, activating it and configuring it
 * with its engine controller. Each Create method loads that asset from Resources the first time it
 * finds the static field empty and caches it there, so later calls reuse it. For cards, the view
 * type together with the controller's class or card-kind flags picks the prefab. When no prefab is
 * found, a warning is logged and null is returned. Two predicates decide which face of a card to
 * show and whether the player may flip it, from the card's flipped state and the kind of location
 * that holds it.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public static class CardViewFactory
    {
        /// <summary>
        /// Full versus small picks the prefab size. Front versus back also becomes the frontSide
        /// flag passed to CardView.Configure.
        /// </summary>
        public enum CardViewType { FullCardFront, FullCardBack, SmallCardFront, SmallCardBack };

        /// <summary>
        /// Cached prefab set. It stays null until the first Create call loads it, unless something
        /// assigns it from outside first.
        /// </summary>
        public static CardViewPrefabs CardViewPrefabs;

        /// <summary>
        /// Returns a configured, active instance of the prefab chosen by type and controller, or
        /// null after a warning when nothing matches. Example: a FearCardController asked for
        /// SmallCardBack matches none of the specific checks and gets the generic
        /// SmallCardBackPrefab. Asked for SmallCardFront, it reaches the IsFearCard check and gets
        /// FearSmallCardFrontPrefab.
        /// </summary>
        public static CardView CreateCardView(CardController cardController, CardViewType type, Transform parent)
        {
            // Load Prefabs
            if (CardViewPrefabs == null)
            {
                // Loaded only when the field is empty, so later calls skip the Resources lookup.
                CardViewPrefabs = Resources.Load<CardViewPrefabs>("CardViewPrefabs");
            }

            CardView prefab = null;
            bool frontSide = true;

            switch (type)
            {
                case CardViewType.FullCardFront:
                    frontSide = true;
                    // Front prefabs are tested in order by controller class. A controller of none
                    // of these classes leaves prefab null and ends in the warning branch.
                    if (cardController is PowerCardController) prefab = CardViewPrefabs.PowerCardFrontPrefab;
                    else if (cardController is FearCardController) prefab = CardViewPrefabs.FearCardFrontPrefab;
                    else if (cardController is InvaderCardController) prefab = CardViewPrefabs.InvaderCardFrontPrefab;
                    else if (cardController is BlightCardController) prefab = CardViewPrefabs.BlightCardPrefab;
                    else if (cardController is TerrorLevelCardController) prefab = CardViewPrefabs.TerrorLevelCardPrefab;
                    else if (cardController is ScenarioController) prefab = CardViewPrefabs.ScenarioCardFrontPrefab;
                    else if (cardController is AdversaryController) prefab = CardViewPrefabs.AdversaryCardFrontPrefab;
                    break;
                case CardViewType.FullCardBack:
                    frontSide = false;
                    // Blight and terror level cards use one prefab for both faces, and
                    // frontSide=false tells Configure which face to draw. Any card type not listed
                    // falls back to the generic full back.
                    if (cardController is BlightCardController) prefab = CardViewPrefabs.BlightCardPrefab;
                    else if (cardController is TerrorLevelCardController) prefab = CardViewPrefabs.TerrorLevelCardPrefab;
                    else if (cardController is ScenarioController) prefab = CardViewPrefabs.ScenarioCardBackPrefab;
                    else if (cardController is AdversaryController) prefab = CardViewPrefabs.AdversaryCardBackPrefab;
                    else if (cardController is InvaderCardController) prefab = CardViewPrefabs.InvaderCardBackPrefab;
                    else prefab = CardViewPrefabs.FullCardBackPrefab;
                    break;
                case CardViewType.SmallCardFront:
                    frontSide = true;
                    // Small fronts test the IsPowerCard, IsFearCard and IsInvaderCard flags rather
                    // than the controller class, unlike the full-front case.
                    if (cardController.IsPowerCard) prefab = CardViewPrefabs.PowerSmallCardFrontPrefab;
                    else if (cardController.IsFearCard) prefab = CardViewPrefabs.FearSmallCardFrontPrefab;
                    else if (cardController.IsInvaderCard) prefab = CardViewPrefabs.InvaderSmallCardFrontPrefab;
                    else if (cardController is BlightCardController) prefab = CardViewPrefabs.BlightSmallCardPrefab;
                    else if (cardController is TerrorLevelCardController) prefab = CardViewPrefabs.TerrorLevelSmallCardPrefab;
                    break;
                case CardViewType.SmallCardBack:
                    frontSide = false;
                    // Only invader, blight and terror level cards get a dedicated small back.
                    // Every other card shares SmallCardBackPrefab.
                    if (cardController.IsInvaderCard) prefab = CardViewPrefabs.InvaderSmallCardBackPrefab;
                    else if (cardController is BlightCardController) prefab = CardViewPrefabs.BlightSmallCardPrefab;
                    else if (cardController is TerrorLevelCardController) prefab = CardViewPrefabs.TerrorLevelSmallCardPrefab;
                    else prefab = CardViewPrefabs.SmallCardBackPrefab;
                    break;
            };

            if (prefab != null)
            {
                var newCardView = Object.Instantiate<CardView>(prefab, parent);
                newCardView.gameObject.SetActive(true);
                // With a null controller the instance is still returned and active, but it is
                // unconfigured and keeps the cloned prefab's name.
                if (cardController != null)
                {
                    newCardView.Configure(cardController, frontSide);
                    // Example: a card with identifier X requested as SmallCardFront is named
                    // "CardView X SmallCardFront".
                    newCardView.name = string.Format("CardView {0} {1}", cardController.Identifier, type.ToString());
                }
                return newCardView;
            }
            else
            {
                Debug.LogWarning(string.Format("Prefab for card view is null: {0} {1}", cardController.Identifier, type.ToString()));
            }

            return null;
        }

        /// <summary>
        /// Only FullCardFront selects the front spirit panel; every other type, small ones
        /// included, gets the back panel. showHand and fullCardPanel are forwarded to Configure,
        /// and the third Configure argument is passed as null.
        /// </summary>
        public static SpiritView CreateSpiritView(SpiritController spirit, CardViewType type, Transform parent, FullCardPanel fullCardPanel, bool showHand = true)
        {
            // Load Prefabs
            if (CardViewPrefabs == null)
            {
                CardViewPrefabs = Resources.Load<CardViewPrefabs>("CardViewPrefabs");
            }

            SpiritView prefab = null;

            if (type == CardViewType.FullCardFront)
            {
                prefab = CardViewPrefabs.SpiritPanelFrontPrefab;
            }
            else
            {
                prefab = CardViewPrefabs.SpiritPanelBackPrefab;
            }

            if (prefab != null)
            {
                var newView = Object.Instantiate<SpiritView>(prefab, parent);
                newView.gameObject.SetActive(true);
                if (spirit != null)
                {
                    newView.Configure(spirit, fullCardPanel, null, showHand);
                    newView.name = "SpiritView " + spirit.Identifier;
                }
                return newView;
            }
            else
            {
                Debug.LogWarning("Prefab for spirit view is null!");
            }

            return null;
        }

        public static PowerView CreatePowerView(PowerController power, CardViewType type, Transform parent)
        {
            // Load Prefabs
            if (CardViewPrefabs == null)
            {
                CardViewPrefabs = Resources.Load<CardViewPrefabs>("CardViewPrefabs");
            }

            // Always uses the small innate power prefab; the type argument plays no part in the
            // choice.
            PowerView prefab = CardViewPrefabs.InnatePowerSmallPrefab;

            if (prefab != null)
            {
                var powerView = Object.Instantiate<PowerView>(prefab, parent);
                powerView.gameObject.SetActive(true);
                if (powerView != null)
                {
                    powerView.Configure(power);
                    powerView.name = "PowerView " + power.Identifier;
                }
                return powerView;
            }
            else
            {
                Debug.LogWarning("Prefab for power view is null!");
            }

            return null;
        }

        /// <summary>
        /// Returns true only when the card is flipped and its owner location is a deck or a
        /// discard. A flipped card with no owner location, or in any other location, gives false.
        /// </summary>
        public static bool ShouldShowFrontSideInsteadOfBack(CardController card)
        {
            bool frontSide = false;

            // if card is flipped
            if (card.IsFlipped)
            {
                // and it is in a deck or a discard
                LocationController locationController = card.OwnerLocationController;
                if (locationController != null)
                {
                    if (locationController.LocationType == LocationType.Deck ||
                        locationController.LocationType == LocationType.Discard)
                    {
                        // then show the front side
                        frontSide = true;
                    }
                }
            }

            return frontSide;
        }

        /// <summary>
        /// Blight cards may be flipped only when already flipped, and terror level cards never.
        /// Other cards may always be flipped, except in a progression deck, deck or discard, where
        /// the answer again follows IsFlipped. A card with no owner location is allowed.
        /// </summary>
        public static bool ShouldAllowViewingFlipSide(CardController card)
        {
            bool canFlip = true;

            if (card is BlightCardController blight)
            {
                canFlip = card.IsFlipped;
            }
            else if (card is TerrorLevelCardController)
            {
                canFlip = false;
            }
            else
            {
                LocationController locationController = card.OwnerLocationController;
                if (locationController != null)
                {
                    // if it is in a progression deck, deck or discard
                    if (locationController.LocationType == LocationType.ProgressionDeck ||
                        locationController.LocationType == LocationType.Deck ||
                        locationController.LocationType == LocationType.Discard)
                    {
                        // then only allow it when the card is flipped
                        canFlip = card.IsFlipped;
                    }
                }
            }

            return canFlip;
        }

    }

}
