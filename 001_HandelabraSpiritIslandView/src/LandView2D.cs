/*
 * Shows one land as a flat UI image, with fixed slots for blight, cities, Dahan, explorers,
 * presence and towns. Awake gives any highlight graphic that lacks a sprite the land's click
 * sprite. Configure then tints the button and those highlight graphics from a per-land-type color
 * table. AddPiece asks GetAvailablePiecePlacement for the slot of the piece's kind and lets that
 * slot build the view. HandleDroppedView turns a dragged power, power card or presence into a use
 * on this land.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class LandView2D : LandView, IPointerEnterHandler, IPointerExitHandler, IDropHandler
    {
        public Image ClickImage;
        public RectTransform BoundingBox;

        public Placement BlightPlacement;
        public Placement CityPlacement;
        public Placement DahanPlacement;
        public Placement ExplorerPlacement;
        public Placement PresencePlacement;
        public Placement TownPlacement;

        private void Awake()
        {
            // Pixels with alpha below 0.1 ignore pointer raycasts, so clicks on the transparent
            // corners of the land's sprite do not count as clicks on this land.
            ClickImage.alphaHitTestMinimumThreshold = 0.1f;

            for (int i = 0; i < HighlightGraphics.Length; i++)
            {
                HighlightGraphic highlightGraphic = HighlightGraphics[i];

                if (highlightGraphic != null)
                {
                    Image highlightGraphicImage = highlightGraphic.GetComponent<Image>();

                    // Only empty sprites are filled, so a highlight graphic that already has its
                    // own sprite keeps it.
                    if (highlightGraphicImage != null && highlightGraphicImage.sprite == null)
                    {
                        highlightGraphicImage.sprite = ClickImage.sprite;
                    }
                }
            }
        }

        public override void Configure(LocationController location, Func<CardController, IEnumerable<CardController>> contextCards = null, Func<CardController, bool> cardFilter = null)
        {
            // Set the model and listen for changes
            base.Configure(location, contextCards, cardFilter);

            // Reset transform rotation (these aren't independent views)
            DefendIndicator.transform.rotation = Quaternion.identity;

            // Fix rotations on the single placements
            BlightPlacement.FixRotation();
            CityPlacement.FixRotation();
            DahanPlacement.FixRotation();
            ExplorerPlacement.FixRotation();
            PresencePlacement.FixRotation();
            TownPlacement.FixRotation();

            // Fix colors
            ColorBlock colors = Button.colors;

            // Use the sub-brand color set to determine highlighted and pressed colors
            Dictionary<LandType, Color[]> colorSet = _land.OwnerBoard.IsThematic ? GameConstants.Land2DThematicHighlightColors : GameConstants.Land2DHighlightColors;

            // Highlighted
            Color highlightedColor = colorSet[_land.LandType][3];
            // Only the hue comes from the table; the alpha already set on the button is kept. For
            // example, a table color with alpha 1 and a button alpha of 0.5 gives 0.5.
            highlightedColor.a = colors.highlightedColor.a;
            colors.highlightedColor = highlightedColor;

            // Pressed
            Color pressedColor = colorSet[_land.LandType][4];
            pressedColor.a = colors.pressedColor.a;
            colors.pressedColor = pressedColor;

            // ColorBlock is a struct, so the edited copy must be assigned back before the button
            // uses it.
            Button.colors = colors;

            // Buttons (highlight/targeting)
            for (int i = 0; i < HighlightGraphics.Length; i++)
            {
                HighlightGraphic highlightGraphic = HighlightGraphics[i];

                if (highlightGraphic != null)
                {
                    // The table entry with the same index as the graphic is used, and the
                    // graphic's own end alpha is kept, as with the button colors above.
                    Color highlightGraphicEndColor = colorSet[_land.LandType][i];
                    highlightGraphicEndColor.a = highlightGraphic.HighlightEndColor.a;
                    highlightGraphic.HighlightEndColor = highlightGraphicEndColor;
                }
            }
        }

        public override Vector3 GetCenterLocalPosition()
        {
            return BoundingBox.localPosition;
        }

        public override PieceView AddPiece(PieceController piece, bool updateCountLabel)
        {
            Vector3 offset;
            // The offset from the lookup is always zero here; the slot positions the new view
            // itself.
            Placement placement = GetAvailablePiecePlacement(piece, out offset);

            PieceView pieceView = placement.AddPieceView(piece, updateCountLabel);
            AddPieceView(pieceView);

            return pieceView;
        }

        public override Placement GetAvailablePiecePlacement(PieceController piece, out Vector3 offset)
        {
            // Ignore offset for 2D piece placement
            offset = Vector3.zero;

            Placement placement = null;

            IslandPieceController islandPiece = piece as IslandPieceController;
            if (islandPiece != null)
            {
                // An island piece type other than these four leaves the placement null.
                switch (islandPiece.IslandPieceType)
                {
                    case IslandPieceType.City:
                        placement = CityPlacement;
                        break;
                    case IslandPieceType.Dahan:
                        placement = DahanPlacement;
                        break;
                    case IslandPieceType.Explorer:
                        placement = ExplorerPlacement;
                        break;
                    case IslandPieceType.Town:
                        placement = TownPlacement;
                        break;
                }
            }
            else if (piece is BlightPieceController)
            {
                placement = BlightPlacement;
            }
            else if (piece is PresenceController)
            {
                placement = PresencePlacement;
            }

            // Only a warning is logged, and the caller receives null.
            if (placement == null)
            {
                Debug.LogWarning($"Could not find placement on {_land.Identifier} for piece {piece.Identifier}", this);
            }

            return placement;
        }

        protected override void HandleDroppedView(BaseView draggedView)
        {
            if (draggedView is PowerView powerView)
            {
                powerView.UsePowerOnLand(_land);
            }
            else if (draggedView is PowerCardView powerCardView)
            {
                powerCardView.PowerView.UsePowerOnLand(_land);
            }
            else if (draggedView is PresenceView presenceView)
            {
                PresenceController presence = presenceView.Piece as PresenceController;

                // Of the move-presence activations the view may use that offer this presence, the
                // one with the fewest destination choices wins, and ties go to the smaller range.
                // For example, activations with 3 and 5 destinations lead to the one with 3.
                MovePresenceActivation movePresenceActivation = _movePresenceActivationHandlers.Keys
                    .Where(m => m.CanBeUsedByView && m.PresenceChoices.Contains(presence))
                    .OrderBy(m => m.DestinationChoices.Count())
                    .ThenBy(m => m.Range)
                    .FirstOrDefault();

                // If no activation matches, the dropped presence is ignored.
                if (movePresenceActivation != null)
                {
                    _movePresenceActivationHandlers[movePresenceActivation].CompletionHandler2(presence, _land);
                }
            }
        }
    }
}
