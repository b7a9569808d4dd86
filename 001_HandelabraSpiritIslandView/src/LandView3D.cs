using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Handelabra.SpiritIsland.View
{
    public class LandView3D : LandView
    {
        // Components
        private MeshFilter _meshFilter;
        private MeshRenderer _meshRenderer;
        private Collider _collider;

        // Highlight
        private Tweener _highlightTweener;
        private Color _highlightColor;

        // Material
        private Material _originalMaterial;
        private Color _originalMaterialColor;

        private Color _flatMaterialColor;
        private bool _isFlat;

        /// <summary>
        /// One shared generator per land, so repeated placements don't reuse the same time-based
        /// seed.
        /// </summary>
        private System.Random _rng = new System.Random();

        private float _highlightColorMultiplier = 1f;

        /// <summary>
        /// Eight neighbour directions around a stacked placement, used clockwise from the right. A
        /// placement's child count selects the next slot, so it holds at most eight pieces before
        /// the index runs off the end.
        /// </summary>
        private static Vector3[] ExtraPiecePositions = new[]
        {
            new Vector3(1f,  0f, 0f),
            new Vector3(1f,  1f, 0f),
            new Vector3(0f,  1f, 0f),
            new Vector3(-1f, 1f, 0f),
            new Vector3(-1f, 0f, 0f),
            new Vector3(-1f, -1f, 0f),
            new Vector3(0f,  -1f, 0f),
            new Vector3(1f,  -1f, 0f),
        };

        private void Awake()
        {
            _meshFilter = GetComponent<MeshFilter>();
            _meshRenderer = GetComponent<MeshRenderer>();
            _collider = GetComponent<Collider>();
        }

        public override void Configure(LocationController location, Func<CardController, IEnumerable<CardController>> contextCards = null, Func<CardController, bool> cardFilter = null)
        {
            // Set the model and listen for changes
            base.Configure(location, contextCards, cardFilter);

            // Reset transform rotations for view (these aren't independent views)
            foreach (Placement placement in PiecePlacements)
            {
                // Placements are reset to world-aligned rotation so pieces stay upright whatever
                // the land mesh's rotation.
                placement.transform.rotation = Quaternion.identity;
            }

            if (DefendIndicator != null)
            {
                // Rotating 180° about Y makes the label and indicator face the camera from the
                // side the land is viewed from.
                DefendIndicator.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            }

            if (LandNumberLabel != null)
            {
                LandNumberLabel.transform.rotation = Quaternion.Euler(0f, 180f, 0f);

                // The two long direction names are split onto two lines so they fit on the 3D land
                // label.
                if (LandNumberLabel.text == "NorthEast")
                {
                    LandNumberLabel.text = "North\nEast";
                }
                else if (LandNumberLabel.text == "NorthWest")
                {
                    LandNumberLabel.text = "North\nWest";
                }
            }
        }

        public override Vector3 GetCenterLocalPosition()
        {
            // The center comes from the mesh's local bounds, not the transform, because the pivot
            // need not sit in the middle of the land.
            return _meshFilter.mesh.bounds.center;
        }
        
        public override PieceView AddPiece(PieceController piece, bool updateCountLabel)
        {
            PieceView pieceView = null;
            Vector3 offset;
            Placement placement = GetAvailablePiecePlacement(piece, out offset);

            if (placement != null)
            {
                pieceView = PieceViewFactory.CreatePieceView(piece, placement.transform, true);
                // Each piece is pushed along Z by its own ZOffset, so it layers in front of the
                // placement surface.
                pieceView.transform.localPosition = offset + Vector3.forward * pieceView.ZOffset;
                AddPieceView(pieceView);
            }
            else
            {
                // When placement is null, no view is created and null is returned, so callers must
                // handle a missing piece view.
                Debug.LogError($"AddPiece: no available piece placement for {piece}", this);
            }

            return pieceView;
        }


        /// <summary>
        /// To manage jointly-defended pieces, return our existing presence placement (with the right offset for the piece)
        /// Otherwise, try to select an empty placement, or one with less than 7 pieces
        /// If all are stacked with enough pieces, pick one at random and stack the piece there anyway
        /// Finally, select a random spot in the middle and add it there
        /// </summary>
        public override Placement GetAvailablePiecePlacement(PieceController piece, out Vector3 offset)
        {
            offset = Vector3.zero;

            // First, see if we have one of this player's presence pieces in play - we defend together
            if (piece.IsPresence)
            {
                // Children are scanned in reverse, so the most recently added presence of the same
                // spirit is found first. The new piece shares that presence's placement and exact
                // local position, which visually merges the stack.
                foreach (PresenceView presenceView in GetComponentsInChildren<PresenceView>().Reverse().Where(v => v.Piece != piece))
                {
                    if (presenceView.Piece.IsPresence && presenceView.Piece.ToPresence().OwnerSpiritController == piece.ToPresence().OwnerSpiritController)
                    {
                        offset = presenceView.transform.localPosition;
                        return presenceView.transform.parent.GetComponent<Placement>();
                    }
                }
            }

            // Next, try to find an unused placement that has enough space between it and other placements
            Placement empty = null;
            IEnumerable<Placement> unusedPlacements = PiecePlacements.Except(_usedPiecePlacements);

            if (unusedPlacements.Any())
            {
                // A placement qualifies only if it sits at least 0.4 world units from every used
                // placement. When none does, any unused one is accepted rather than stacking.
                IEnumerable<Placement> unusedAndFarEnough = unusedPlacements.Where(t => !_usedPiecePlacements.Any(u => Vector3.Distance(t.transform.position, u.transform.position) < 0.4f));

                if (unusedAndFarEnough.Any())
                {
                    empty = unusedAndFarEnough.TakeRandomFirstOrDefault(_rng);
                }
                else
                {
                    empty = unusedPlacements.TakeRandomFirstOrDefault(_rng);
                }
            }

            if (empty == null)
            {
                // We failed to find an empty placement, so incrementally look for the first one with less than 7 non-Presence pieces
                IEnumerable<Placement> above6Placements = PiecePlacements.Where(p => p.GetComponentInChildren<PresenceView>() == null);

                // Counts 0 to 8 are tried in order, so the least-filled placement wins, with
                // random ties. A placement with 9 or more children is never chosen here.
                for (int i = 0; i < 9; i++)
                {
                    IEnumerable<Placement> under7Placements = above6Placements.Where(p => p.transform.childCount == i);

                    if (under7Placements.Any())
                    {
                        empty = under7Placements.TakeRandomFirstOrDefault(_rng);

                        Debug.LogWarning($"Doubling up on placement, putting {piece.Identifier} in {empty.name}", empty);

                        break;
                    }
                }
                
                // We failed to find an empty placement, and were unable to find one with 7 or less non-presence pieces
                if (empty == null)
                {
                    // We failed to find an empty placement, so incrementally look for the first one with less than 7 pieces
                    IEnumerable<Placement> presencePlacements = PiecePlacements.Where(p => p.GetComponentInChildren<PresenceView>() != null);

                    // The same fill-level search runs over placements that already hold presence,
                    // as a last resort before random placement.
                    for (int i = 0; i < 9; i++)
                    {
                        IEnumerable<Placement> under7Placements = presencePlacements.Where(p => p.transform.childCount == i);

                        if (under7Placements.Any())
                        {
                            empty = under7Placements.TakeRandomFirstOrDefault(_rng);

                            Debug.LogWarning($"Doubling up on placement with presence, putting {piece.Identifier} in {empty.name}", empty);

                            break;
                        }
                    }
                }
            }

            Placement result = null;

            if (empty != null)
            {
                result = empty;

                // Place extra pieces slightly to the right of the current pieces
                if (empty.transform.childCount > 0)
                {
                    // With n children, the next piece goes at direction n-1, scaled by 0.6. For
                    // example, 3 children give (-1,1,0)·0.6 = (-0.6,0.6,0).
                    offset = ExtraPiecePositions[empty.transform.childCount - 1] * .6f;

                    // Scale the child placement for more cramped appearance
                    empty.transform.localScale = Vector3.one * .6f;
                }

                // The set records each chosen placement so later calls prefer fresh ones and keep
                // their distance from it.
                _usedPiecePlacements.Add(empty);
            }
            else
            {
                Debug.LogWarning($"Too many pieces for {piece.Identifier} placing it randomly!", this);

                // Fallback: a point within radius 0.5 of the mesh center, but the method still
                // returns null, so AddPiece logs an error and does not place the piece.
                Vector2 placementAroundCenter = UnityEngine.Random.insideUnitCircle * .5f;
                offset = GetCenterLocalPosition() + new Vector3(placementAroundCenter.x, placementAroundCenter.y);
            }

            return result;
        }

        public override void UpdateAllPieceViews()
        {
            // Fix the ordering of all the PieceViews (single pass)
            base.UpdateAllPieceViews();

            // Now we need to correct the ordering of PresenceViews in children piece placements
            List<PresenceView> remainingPresenceViews = GetComponentsInChildren<PresenceView>().ToList();
            // Each pass handles every presence of one spirit, then removes those views, so the
            // loop ends once each spirit is processed.
            while (remainingPresenceViews.Count > 0)
            {
                // Use the first presence found to determine spirit
                PresenceView firstView = remainingPresenceViews.First();

                SpiritController spirit = (firstView.Piece as PresenceController).OwnerSpiritController;

                // Order the presences
                List<PresenceView> views = remainingPresenceViews
                    .Where(v => (v.Piece as PresenceController).OwnerSpiritController == spirit)
                    .OrderBy(v => v.transform.localPosition.z)
                    .ToList();

                // Fix ordering
                int count = views.Count();
                for (int i = 0; i < count; i++)
                {
                    PresenceView view = views.ElementAt(i);

                    Vector3 fixedPosition = view.transform.localPosition;
                    // Z is rewritten as ZOffset×1, ×2, … in the current Z order, so every presence
                    // of a spirit sits at evenly stepped depths with no ties.
                    fixedPosition.z = view.ZOffset * (i + 1);
                    view.transform.localPosition = fixedPosition;
                }

                // Remove the fixed presence views
                remainingPresenceViews.RemoveAll(v => views.Contains(v));
            }
        }

        #region Events

        public void OnMouseEnter()
        {
            // World-space hover is ignored while the pointer is over UI, so mouse movement over
            // overlapping panels doesn't highlight lands.
            if (EventSystem.current?.IsPointerOverGameObject() == false)
            {
                // If the dragging view matches, do the drag enter
                if (_dropActivations.Any(a => AcceptsDroppedView(BaseView.DraggingView, a)))
                {
                    // Index 2 is the drop-hover colour and 1 the drop-available colour. For click
                    // targets, 3 is hover and 0 is idle. Leaving the land restores the idle index
                    // instead of clearing the highlight.
                    SetHighlighted(true, DragOverHighlightIndex);
                    HandleDragEnter(BaseView.DraggingView);
                } 
                else if (_clickActivations.Any(a => a.CanBeUsedByView))
                {
                    SetHighlighted(true, ClickMouseOverHighlightIndex);
                }
            }
        }
        
        public void OnMouseExit()
        {
            if (EventSystem.current?.IsPointerOverGameObject() == false)
            {
                if (_dropActivations.Any(a => AcceptsDroppedView(BaseView.DraggingView, a)))
                {
                    SetHighlighted(true, CanDropHighlightIndex);
                    HandleDragExit(BaseView.DraggingView);
                }
                else if (_clickActivations.Any(a => a.CanBeUsedByView))
                {
                    SetHighlighted(true, CanClickHighlightIndex);
                }
            }
            
        }
        
        #endregion

        public override void SetHighlighted(bool highlighted, int? index = default, bool exclusive = true)
        {
            // The caller's exclusive flag is replaced by true on every 3D highlight.
            base.SetHighlighted(highlighted, index, true);

            if (_meshRenderer != null)
            {
                if (highlighted)
                {
                    int actualIndex = index ?? 0;
                    // Use the sub-brand color set to determine highlighted and pressed colors
                    Dictionary<LandType, Color[]> colorSet = _land.OwnerBoard.IsThematic ? GameConstants.Land3DThematicHighlightColors : GameConstants.Land3DHighlightColors;

                    // An index past the colour array only logs a warning and leaves the current
                    // highlight unchanged.
                    if (actualIndex < colorSet[_land.LandType].Length)
                    {
                        _highlightColor = colorSet[_land.LandType][actualIndex] * _highlightColorMultiplier;

                        // Start highlight
                        if (_highlightTweener == null)
                        {
                            // The tween ping-pongs forever, once a second each way, until
                            // SetHighlighted(false) or a material swap kills it. Later highlights
                            // only retarget its end value.
                            _highlightTweener = _meshRenderer.material.DOColor(_highlightColor, 1f).SetLoops(-1, LoopType.Yoyo);
                        }
                        else
                        {
                            // If we're already tweening, update the highlight color
                            _highlightTweener.ChangeEndValue(_highlightColor);
                        }
                    }
                    else
                    {
                        Debug.LogWarning($"Unavailable Land3DHighlightColor for {_land.LandType} at index: {index}");
                    }
                }
                else
                {
                    if (_highlightTweener != null)
                    {
                        // Kill(false) stops the tween where it is, then the colour eases to the
                        // default over 0.3 s.
                        _highlightTweener.Kill(false);
                        _highlightTweener = null;

                        // Use the sub-brand color set to determine default color
                        Color defaultColor = _land.OwnerBoard.IsThematic ? GameConstants.Land3DThematicDefaultColor : GameConstants.Land3DDefaultColor;

                        _meshRenderer.material.DOColor(defaultColor, .3f);
                    }
                }
            }
        }

        /// <summary>
        /// Assigns a new material to this landview
        /// We use this to display "flat" lands
        /// </summary>
        public void SetFlatMaterial(Material flatMaterial, bool flat, bool isThematic)
        {
            // Just in case
            if (_meshRenderer == null)
            {
                _meshRenderer = GetComponent<MeshRenderer>();
            }

            // Store the original material and color if we haven't already
            if (_originalMaterial == null)
            {
                // Only the first call records the original material, so switching flat and back
                // always restores the mesh's starting material and colour.
                _originalMaterial = _meshRenderer.material;
                _originalMaterialColor = _originalMaterial.color;
            }

            // Swap material and color
            if (flat)
            {
                // The flat material is copied, so tinting this land doesn't alter the shared
                // asset. Each flat switch makes a new copy.
                Material matInstance = Material.Instantiate(flatMaterial);
                _flatMaterialColor = matInstance.color;
                _meshRenderer.material = matInstance;
            }
            else
            {
                _meshRenderer.material = _originalMaterial;
            }

            _meshRenderer.material.color = flat ? _flatMaterialColor : _originalMaterialColor;

            // Fix highlight color
            float newHighlightColorMultiplier;

            if (isThematic)
            {
                // Each style has its own brightness multiplier, because the same highlight colours
                // read differently on flat and shaded materials.
                newHighlightColorMultiplier = flat ? 1.6f : 1.7f;
            }
            else
            {
                newHighlightColorMultiplier = flat ? .5f : 1.2f;
            }

            // If we're currently highlighted...
            if (_highlightTweener != null)
            {
                _highlightTweener.Kill(false);

                Color highlightColor = _highlightColor;
                // The old multiplier is divided out before the new one is applied. For example,
                // base×1.2 switched to flat gives base×0.5. The tween is restarted because the
                // material instance has changed.
                highlightColor /= _highlightColorMultiplier;
                highlightColor *= newHighlightColorMultiplier;

                _highlightColor = highlightColor;

                // Start highlight again
                _highlightTweener = _meshRenderer.material.DOColor(_highlightColor, 1f).SetLoops(-1, LoopType.Yoyo);
            }

            // Refreshes global illumination after the material or colour change.
            _meshRenderer.UpdateGIMaterials();

            _isFlat = flat;

            // The multiplier is stored last, because the rescale above still needs the old value.
            _highlightColorMultiplier = newHighlightColorMultiplier;
        }
    }
}
