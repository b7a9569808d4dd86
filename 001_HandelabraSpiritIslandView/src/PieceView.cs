/*
 * Shows one game piece, either as a 3D mesh with a collider or as a UI image with a button, and
 * turns mouse clicks and drags on it into calls to the completion handler of whichever activation
 * is currently active. Each Activate method stores an activation and its handler and adds the
 * activation to the click set. UpdateInteractions then enables input and starts a pulsing
 * highlight while any stored activation reports it can be used by the view, and Clicked invokes
 * the handler of each usable one. Configure binds the piece controller and resets the damage and
 * extra-health visuals, which are derived from the controller's damage and health values. Dragging
 * goes through the dragging-view field inherited from BaseView; Update moves a dragged 3D piece
 * along the mouse ray and ends the drag once the left button is no longer held.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace Handelabra.SpiritIsland.View
{
    public class PieceView : BaseView, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Enabled only while a click or drag activation is usable, so the Unity OnMouse callbacks
        /// below fire for the 3D piece only then.
        /// </summary>
        public Collider Collider;
        public MeshRenderer MeshRenderer;
        /// <summary>
        /// Added along Vector3.forward to every position SetSelected computes, both toward the
        /// target land and back to the slot origin.
        /// </summary>
        public float ZOffset;
        public Image Image;
        public Button Button;
        /// <summary>
        /// Instantiated once per AddDamageSelectionIndicator call; copies are placed at
        /// DamageSelectionOrigin plus count times DamageSelectionOffset, so the third copy (count
        /// 2) sits at Origin + 2 * Offset.
        /// </summary>
        public GameObject DamageSelectionIndicatorPrefab;
        public Vector3 DamageSelectionOrigin;
        public Vector3 DamageSelectionOffset;
        /// <summary>
        /// ShowDamage indexes both arrays with the same clamped damage value, so DamagePositions
        /// needs at least as many entries as DamageRotations.
        /// </summary>
        public Vector3[] DamageRotations;
        public Vector3[] DamagePositions;
        public Transform RotatingTransform;
        /// <summary>
        /// One indicator is shown for each point of health above the piece's normal maximum; the
        /// extra entries stay hidden.
        /// </summary>
        public ExtraHealthIndicator[] ExtraHealthIndicators;

        [System.NonSerialized] private PieceController _piece;
        /// <summary>
        /// Activations that allow dragging or clicking this view; only entries whose
        /// CanBeUsedByView is true count toward enabling input and highlighting.
        /// </summary>
        [System.NonSerialized] protected HashSet<Activation> _dragActivations = new HashSet<Activation>();
        [System.NonSerialized] protected HashSet<Activation> _clickActivations = new HashSet<Activation>();
        /// <summary>
        /// True only from a successful OnBeginDrag until the drag ends; OnDrag and PerformEndDrag
        /// act only while it is set.
        /// </summary>
        protected bool _draggingActualPiece;
        /// <summary>
        /// Set to true at the start of each drag; PerformEndDrag restores the layout only if it is
        /// still true at the end, so other code can clear it to leave the piece where it was
        /// dropped.
        /// </summary>
        public bool ShouldResetOnEndDrag;
        /// <summary>
        /// Each activation type keeps its own activation and handler pair, so a piece can be active
        /// for several kinds of action at once and Clicked checks each pair separately.
        /// </summary>
        [System.NonSerialized] private GatherPiecesActivation _gatherPiecesActivation;
        [System.NonSerialized] private System.Action _gatherPiecesCompletionHandler;
        [System.NonSerialized] private PushPiecesActivation _pushPiecesActivation;
        [System.NonSerialized] private System.Action _pushPiecesCompletionHandler;
        [System.NonSerialized] private DealDamageActivation _dealDamageActivation;
        [System.NonSerialized] private System.Action _dealDamageCompletionHandler;
        [System.NonSerialized] private SelectPieceActivation _selectPieceActivation;
        [System.NonSerialized] private System.Action _selectPieceCompletionHandler;
        [System.NonSerialized] private SelectPiecesActivation _selectPiecesActivation;
        [System.NonSerialized] private System.Action _selectPiecesCompletionHandler;

        public PieceController Piece => _piece;
        /// <summary>
        /// Indicators created for the current deal-damage activation; their count sets where the
        /// next one is placed, and they are destroyed when that activation ends.
        /// </summary>
        private List<GameObject> _damageSelectionIndicators = new List<GameObject>();

        /// <summary>
        /// Both arrays run parallel to MeshRenderer.materials: one looping highlight tween per
        /// material and the color each material had in Awake, which unhighlighting fades back to.
        /// </summary>
        private Tweener[] _meshHighlightTweeners;
        private Color[] _originalMaterialColors;

        /// <summary>
        /// Indexed by the highlight index constants below; SetHighlighted falls back to entry 0
        /// when no index is given.
        /// </summary>
        public static Color[] MeshHighlightColors = new Color[] {
            HexColor.HexToRGB("8c8c8c"),
            HexColor.HexToRGB("aea872"),
            HexColor.HexToRGB("5c5c5c"),
            HexColor.HexToRGB("5c5c5c"),
            HexColor.HexToRGB("3d3d3d"),
        };
        public const int CanClickHighlightIndex = 0;
        public const int SelectedHighlightIndex = 1;
        public const int TutorialHighlightIndex = 2;
        public const int ClickMouseOverHighlightIndex = 3;
        public const int ClickMouseDownHighlightIndex = 4;
        private Camera _camera;
        /// <summary>
        /// Screen position at mouse down; once the pointer has moved more than 10 pixels from it,
        /// Update sets _preventClick so releasing after a drag does not count as a click.
        /// </summary>
        private Vector3? _mouseDownPosition;
        private bool _preventClick;

        private void Awake()
        {
            // Finds the island camera by name; FirstOrDefault yields null if no active camera has
            // that name.
            _camera = Camera.allCameras.FirstOrDefault(c => c.name == "Island Camera");
            if (MeshRenderer != null)
            {
                // Sizes both highlight arrays to the material count so SetHighlighted can index
                // them together; without a MeshRenderer both stay null and mesh highlighting is
                // skipped.
                _originalMaterialColors = MeshRenderer.materials.Select(m => m.color).ToArray();
                _meshHighlightTweeners = new Tweener[MeshRenderer.materials.Length];
            }
        }

        protected override void Update()
        {
            base.Update();

            if (_draggingView == this)
            {
                // Ends the drag when the left button is up during a frame, which also covers
                // releases that never reach OnEndDrag.
                if (!Input.GetMouseButton(0))
                {
                    UnityEngine.Debug.LogWarning("PieceView.Update forcing end drag: " + name, this);
                    PerformEndDrag();
                    _draggingView = null;
                    _draggingActualPiece = false;
                }
                else if (RectTransform == null)
                {
                    // For a 3D piece, takes the point along the mouse ray at the piece's current
                    // distance from the camera, then restores the old z so the piece only slides
                    // in its own plane.
                    Vector3 position = transform.position;
                    var distance = Vector3.Distance(position, _camera.transform.position);
                    var ray = _camera.ScreenPointToRay(Input.mousePosition);
                    Vector3 newPosition = ray.GetPoint(distance);
                    newPosition.z = position.z;

                    transform.position = newPosition;
                }
            }
            if (_mouseDownPosition.HasValue && Vector3.Distance(_mouseDownPosition.Value, Input.mousePosition) > 10)
            {
                _preventClick = true;
            }
        }

        /// <summary>
        /// Binds the controller first, because the health and damage visuals and the interaction
        /// update all read _piece.
        /// </summary>
        public virtual void Configure(PieceController piece, bool updateInteractions = true)
        {
            _piece = piece;

            UpdateExtraHealthIndicators(false);
            ShowDamage(false);

            if (updateInteractions)
                UpdateInteractions();
        }

        public void UpdateExtraHealthIndicators(bool animated)
        {
            if (_piece is IslandPieceController pc)
            {
                // Extra health is the current maximum minus the normal maximum; with MaxHealth 4
                // and NormalMaxHealth 2 it is 2, so indicators 0 and 1 are shown and the rest
                // hidden.
                int extraHealth = pc.MaxHealth - pc.IslandPiece.NormalMaxHealth;
                var islandView = GetComponentInParent<IslandView>();
                for (int i = 0; i < ExtraHealthIndicators.Length; i++)
                {
                    ExtraHealthIndicator indicator = ExtraHealthIndicators[i];
                    indicator.gameObject.SetActive(i < extraHealth);

                    // Every indicator is reset to undamaged here; ShowDamage marks the damaged
                    // ones again afterwards.
                    indicator.ShowDamaged(false);
                    if (islandView?.Camera != null)
                    {
                        indicator.FaceCamera(islandView.Camera);
                    }
                }
            }
        }

        /// <summary>
        /// UI pieces punch their image scale, and 3D pieces punch their position along forward,
        /// giving a short bounce either way.
        /// </summary>
        public void AnimateDealingDamage()
        {
            if (Image != null)
            {
                Image.transform.DOPunchScale(Vector3.one * 1.1f, 0.4f);
            }
            else
            {
                transform.DOPunchPosition(Vector3.forward * 0.2f, 0.2f, 10, 1);
            }
        }

        public virtual void ShowDamage(bool animated)
        {
            if (RotatingTransform != null && DamageRotations.Any())
            {
                if (_piece is IslandPieceController islandPiece)
                {
                    // Clamps damage to the last pose; with two rotations and 3 damage taken, the
                    // index is 1.
                    int damageTaken = Mathf.Clamp(islandPiece.DamageTaken, 0, DamageRotations.Length - 1);
                    var targetRotation = DamageRotations[damageTaken];
                    var targetPosition = DamagePositions[damageTaken];

                    if (animated)
                    {
                        if (islandPiece.DamageTaken > 0)
                        {
                            EffectsHelper.PlayEffect("IslandPiece-TakeDamage");
                        }
                        RotatingTransform.DOLocalRotate(targetRotation, GameConstants.DamageRotationDuration);
                        RotatingTransform.DOLocalMove(targetPosition, GameConstants.DamageRotationDuration);
                    }
                    else
                    {
                        RotatingTransform.localRotation = Quaternion.Euler(targetRotation);
                        RotatingTransform.localPosition = targetPosition;
                    }

                    // Tells the owning placement about the new pose, passing the same animation
                    // flag, so it can lay this view out again.
                    var placement = FindPlacement();
                    if (placement != null)
                    {
                        placement.UpdatePieceView(this, animated);
                    }

                    // Damage past the last pose spills onto the extra-health indicators: with two
                    // rotations and 3 damage, extraHealthLeft is 3 - 2 + 1 = 2, so indicators 0
                    // and 1 show damaged.
                    if (islandPiece.DamageTaken >= DamageRotations.Length)
                    {
                        // handle extra health indicator
                        int extraHealthLeft = islandPiece.DamageTaken - DamageRotations.Length + 1;
                        for (int i = 0; i < ExtraHealthIndicators.Length; i++)
                        {
                            ExtraHealthIndicators[i].ShowDamaged(i < extraHealthLeft);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Coroutine that starts the fade or the slide backward and then waits the full duration,
        /// so a caller yielding on it resumes after the animation.
        /// </summary>
        public IEnumerator AnimateDestruction()
        {
            float duration = GameConstants.PieceDestructionDuration;
            if (Piece.IsIslandPiece)
            {
                EffectsHelper.PlayEffect("IslandPiece-Destroy");
            }
            if (Image != null)
            {
                Image.DOFade(0.0f, duration);
            }
            else
            {
                transform.DOBlendableLocalMoveBy(Vector3.back * 0.5f, duration);
            }
            yield return new WaitForSeconds(duration);
        }

        /// <summary>
        /// Same animation as AnimateDestruction but timed by the removal duration constant.
        /// </summary>
        public IEnumerator AnimateRemoval()
        {
            float duration = GameConstants.PieceRemovalDuration;
            if (Piece.IsIslandPiece)
            {
                EffectsHelper.PlayEffect("IslandPiece-Destroy");
            }
            if (Image != null)
            {
                Image.DOFade(0.0f, duration);
            }
            else
            {
                transform.DOBlendableLocalMoveBy(Vector3.back * 0.5f, duration);
            }
            yield return new WaitForSeconds(duration);
        }

        public IEnumerator AnimateEndOfGameRemoval()
        {
            // Random delay of 0 to 5 seconds and duration of 1 to 3 seconds stagger the pieces;
            // the wait covers both, for example delay 2 plus duration 1.5 gives 3.5 seconds.
            var delay = UnityEngine.Random.Range(0f, 5f);
            var duration = UnityEngine.Random.Range(1f, 3f);
            if (Image != null)
            {
                Image.DOFade(0.0f, duration).SetDelay(delay);
            }
            else
            {
                transform.DOBlendableLocalMoveBy(Vector3.back * 0.5f, duration).SetDelay(delay);
            }
            FadeOutSlotLabel(duration, delay);
            yield return new WaitForSeconds(delay + duration);
        }

        public void FadeOutSlotLabel(float duration, float delay)
        {
            // Fades the count label of the slot this piece sits in, with the same timing as the
            // piece, so the label does not outlive it.
            var slot = GetComponentInParent<PlacementSlot>();
            if (slot != null)
            {
                slot.CountLabel.DOFade(0.0f, duration).SetDelay(delay);
            }
        }

        public void AddDamageSelectionIndicator()
        {
            // The number of indicators already added is the position index of the new one, so the
            // first sits at DamageSelectionOrigin.
            var i = _damageSelectionIndicators.Count;
            var damageIndicator = Instantiate(DamageSelectionIndicatorPrefab, transform);
            var cameraFacingBillboard = damageIndicator.GetComponent<CameraFacingBillboard>();
            if (cameraFacingBillboard != null)
            {
                var islandView = GetComponentInParent<IslandView>();
                cameraFacingBillboard.Camera = islandView.Camera;
            }
            EffectsHelper.PlayEffect("IslandPiece-AddDamage");
            damageIndicator.transform.localPosition = DamageSelectionOrigin + i * DamageSelectionOffset;
            _damageSelectionIndicators.Add(damageIndicator);

            // animate to next spot!
            var slot = FindPlacementSlot();
            var islandPiece = this.Piece as IslandPieceController;
            // Moves on to the next slot only when the land holds more than one piece of this type
            // and the current slot is not the last child of its parent.
            if (slot != null && ((LocationController)Piece.OwnerLandController).AllIslandPieceControllers.Count(
                    p => p.IslandPieceType == islandPiece.IslandPieceType) > 1)
            {
                var siblingIndex = slot.transform.GetSiblingIndex();
                if (siblingIndex < slot.transform.parent.childCount - 1)
                {
                    var nextSlot = slot.transform.parent.GetChild(siblingIndex + 1).GetComponent<PlacementSlot>();
                    Debug.Log("Next slot: " + nextSlot, nextSlot);
                    nextSlot.AddPieceView(this, true);
                    var duration = GameConstants.DamageMoveDuration;
                    // After the view is re-added to the next slot, tweening the local position to
                    // zero slides it to that slot's origin.
                    transform.DOLocalMove(Vector3.zero, duration);
                }
            }
        }

        /// <summary>
        /// Stores the activation and handler, then moves the view to the end of its sibling order
        /// before refreshing input and highlight.
        /// </summary>
        public void ActivateForGatherPieces(GatherPiecesActivation activation, System.Action completionHandler)
        {
            _gatherPiecesActivation = activation;
            _gatherPiecesCompletionHandler = completionHandler;
            _clickActivations.Add(activation);
            transform.SetAsLastSibling();
            UpdateInteractions();
        }

        public void DeactivateForGatherPieces(GatherPiecesActivation activation)
        {
            // Clears both stored fields whatever activation is passed; only the set removal uses
            // the argument.
            _gatherPiecesActivation = null;
            _gatherPiecesCompletionHandler = null;
            _clickActivations.Remove(activation);
            UpdateInteractions();
        }

        public void ActivateForPushPieces(PushPiecesActivation activation, System.Action completionHandler)
        {
            _pushPiecesActivation = activation;
            _pushPiecesCompletionHandler = completionHandler;
            _clickActivations.Add(activation);
            transform.SetAsLastSibling();
            UpdateInteractions();
        }

        public void DeactivateForPushPieces(PushPiecesActivation activation)
        {
            _pushPiecesActivation = null;
            _pushPiecesCompletionHandler = null;
            _clickActivations.Remove(activation);
            UpdateInteractions();
        }

        public void ActivateForDealDamage(DealDamageActivation activation, System.Action completionHandler)
        {
            _dealDamageActivation = activation;
            _dealDamageCompletionHandler = completionHandler;
            _clickActivations.Add(activation);
            transform.SetAsLastSibling();
            UpdateInteractions();
        }

        public void DeactivateForDealDamage(DealDamageActivation activation)
        {
            _dealDamageActivation = null;
            _dealDamageCompletionHandler = null;
            _clickActivations.Remove(activation);
            UpdateInteractions();

            // Removes every damage indicator created during this activation, so the next
            // activation starts placing them from the origin again.
            foreach (var go in _damageSelectionIndicators)
            {
                Destroy(go);
            }
            _damageSelectionIndicators.Clear();
        }

        public void ActivateForSelectPiece(SelectPieceActivation activation, System.Action completionHandler)
        {
            _selectPieceActivation = activation;
            _selectPieceCompletionHandler = completionHandler;
            _clickActivations.Add(activation);
            transform.SetAsLastSibling();
            UpdateInteractions();
        }

        public void DeactivateForSelectPiece(SelectPieceActivation activation)
        {
            _selectPieceActivation = null;
            _selectPieceCompletionHandler = null;
            _clickActivations.Remove(activation);
            UpdateInteractions();
        }

        public void ActivateForSelectPieces(SelectPiecesActivation activation, System.Action completionHandler)
        {
            _selectPiecesActivation = activation;
            _selectPiecesCompletionHandler = completionHandler;
            _clickActivations.Add(activation);
            transform.SetAsLastSibling();
            UpdateInteractions();
        }

        public void DeactivateForSelectPieces(SelectPiecesActivation activation)
        {
            _selectPiecesActivation = null;
            _selectPiecesCompletionHandler = null;
            _clickActivations.Remove(activation);
            UpdateInteractions();
        }

        /// <summary>
        /// Returns whether any usable click or drag activation exists; the button reacts to clicks
        /// only, while the collider and the highlight react to either kind.
        /// </summary>
        public virtual bool UpdateInteractions()
        {
            bool anyClicksUsableByView = _clickActivations.Any(a => a.CanBeUsedByView);
            bool anyDragsUsableByView = _dragActivations.Any(a => a.CanBeUsedByView);

            if (Button != null)
            {
                Button.interactable = anyClicksUsableByView;
            }

            if (Collider != null)
            {
                Collider.enabled = anyClicksUsableByView || anyDragsUsableByView;
                // Pushes pending transform changes to the physics engine so raycasts see this
                // collider's current placement right away.
                Physics.SyncTransforms();
            }

            bool highlighted = anyClicksUsableByView || anyDragsUsableByView;
            SetHighlighted(highlighted, highlighted ? CanClickHighlightIndex : (int?)null);
            return highlighted;
        }

        public override void SetHighlighted(bool highlighted, int? index = null, bool exclusive = true)
        {
            // base behaviour
            base.SetHighlighted(highlighted, index, true);

            // handle mesh renderer
            if (MeshRenderer != null)
            {
                for (int i = 0; i < MeshRenderer.materials.Length; i++)
                {
                    var tweener = _meshHighlightTweeners[i];
                    var m = MeshRenderer.materials[i];

                    if (highlighted)
                    {
                        var targetColor = MeshHighlightColors[0];
                        if (index.HasValue)
                            targetColor = MeshHighlightColors[index.Value];

                        // Can-click, selected and tutorial highlights pulse forever; the
                        // mouse-over and mouse-down highlights are single 0.1 second color tweens.
                        bool infinite = true;
                        if (index == ClickMouseOverHighlightIndex || index == ClickMouseDownHighlightIndex) infinite = false;

                        if (tweener == null)
                        {
                            Debug.Log("Highlighting piece: " + name, this);
                            if (infinite)
                            {
                                // Loops of -1 with Yoyo make the color swing between the current
                                // color and the target every second until killed.
                                tweener = m.DOColor(targetColor, 1).SetLoops(-1, LoopType.Yoyo);
                                _meshHighlightTweeners[i] = tweener;
                            }
                            else
                            {
                                m.DOColor(targetColor, 0.1f);
                            }
                        }
                        else
                        {
                            if (infinite)
                            {
                                // Retargets the running pulse without restarting it; -1 keeps its
                                // duration and false keeps its start value.
                                tweener.ChangeEndValue(targetColor, -1, false);
                            }
                            else
                            {
                                // A one-shot highlight replaces the pulse, so the loop is killed
                                // and its slot cleared before the short tween starts.
                                tweener.Kill();
                                _meshHighlightTweeners[i] = null;
                                m.DOColor(targetColor, 0.1f);
                            }
                        }
                    }
                    else
                    {
                        // Unhighlighting kills any pulse and fades each material back to the color
                        // captured in Awake.
                        if (tweener != null)
                        {
                            tweener.Kill();
                            _meshHighlightTweeners[i] = null;
                        }

                        m.DOColor(_originalMaterialColors[i], 0.1f);
                    }
                }
            }
        }

        private void OnMouseUpAsButton()
        {
            // Unity calls this only when the button is released over the same collider it was
            // pressed on; the click is still dropped after a drag past the threshold or when the
            // pointer is over a UI element.
            if (!_preventClick && !EventSystem.current.IsPointerOverGameObject())
            {
                Debug.Log($"{nameof(PieceView)}.{nameof(OnMouseUpAsButton)}: {name} {transform.position}", this);
                Clicked();
            }
            // Both flags are reset after each release, so the next press starts a fresh click.
            _preventClick = false;
            _mouseDownPosition = null;
        }

        private void OnMouseDown()
        {
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                // A press on a 3D piece also tries to start a drag with no event data; OnBeginDrag
                // does nothing unless a drag activation is usable.
                OnBeginDrag(null);

                if (_clickActivations.Any(a => a.CanBeUsedByView))
                    SetHighlighted(true, ClickMouseDownHighlightIndex);
            }
            _mouseDownPosition = Input.mousePosition;
            _preventClick = false;
        }

        private void OnMouseUp()
        {
            _mouseDownPosition = null;
        }

        private void OnMouseEnter()
        {
            // While any view is being dragged, enter and exit events are passed to the containing
            // 3D land view instead of highlighting this piece.
            if (BaseView.DraggingView != null)
            {
                if (FindLandView() is LandView3D lv)
                {
                    lv.OnMouseEnter();
                }
            }
            else if (_clickActivations.Any(a => a.CanBeUsedByView))
            {
                SetHighlighted(true, ClickMouseOverHighlightIndex);
            }
        }

        private void OnMouseExit()
        {
            if (BaseView.DraggingView != null)
            {
                if (FindLandView() is LandView3D lv)
                {
                    lv.OnMouseExit();
                }
            }
            else if (_clickActivations.Any(a => a.CanBeUsedByView))
            {
                // Leaving the piece restores the pulsing can-click highlight rather than clearing
                // the highlight.
                SetHighlighted(true, CanClickHighlightIndex);
            }
        }

        /// <summary>
        /// Every usable activation's handler runs, so one click can complete more than one
        /// activation when several are active.
        /// </summary>
        public void Clicked()
        {
            EffectsHelper.PlayEffect("Piece-Select");
            if (_gatherPiecesActivation?.CanBeUsedByView == true)
            {
                _gatherPiecesCompletionHandler();
            }
            if (_pushPiecesActivation?.CanBeUsedByView == true)
            {
                _pushPiecesCompletionHandler();
            }
            if (_dealDamageActivation?.CanBeUsedByView == true)
            {
                _dealDamageCompletionHandler();
            }
            if (_selectPieceActivation?.CanBeUsedByView == true)
            {
                _selectPieceCompletionHandler();
            }
            if (_selectPiecesActivation?.CanBeUsedByView == true)
            {
                _selectPiecesCompletionHandler();
            }
        }

        /// <summary>
        /// Selecting for a gather or push moves the piece halfway toward the target land's center
        /// and lowers its slot count by one; from (0,0,0) toward (4,2,0) it stops at (2,1,0).
        /// Deselecting returns it to the slot origin and adds the count back.
        /// </summary>
        public void SetSelected(bool selected, LandController targetLand)
        {
            if (selected)
            {
                SetHighlighted(true, SelectedHighlightIndex);
                if (_gatherPiecesActivation?.CanBeUsedByView == true || _pushPiecesActivation?.CanBeUsedByView == true)
                {
                    SetInFront(true, 1, true);
                    var landView = GetComponentInParent<IslandView>().FindLandView(targetLand);
                    var localPosition = landView.GetCenterLocalPosition() + Vector3.forward * ZOffset;
                    var worldPosition = landView.transform.TransformPoint(localPosition);
                    var inBetweenPosition = Vector3.Lerp(transform.position, worldPosition, 0.5f);
                    EffectsHelper.PlayEffect("IslandPiece-Move-Short");

                    AdjustCountLabel(-1, true);
                    transform.DOMove(inBetweenPosition, 0.3f);
                }
                // Selected pieces move to the front of the sibling order, the opposite of the end
                // position used on activation.
                transform.SetAsFirstSibling();
            }
            else
            {
                SetHighlighted(true, CanClickHighlightIndex);
                SetInFront(false, 1);
                if (_gatherPiecesActivation?.CanBeUsedByView == true || _pushPiecesActivation?.CanBeUsedByView == true)
                {
                    Vector3 localPosition = Vector3.zero + Vector3.forward * ZOffset;
                    transform.DOLocalMove(localPosition, 0.3f);
                    AdjustCountLabel(1, true);
                }
            }
        }

        /// <summary>
        /// A drag starts only when no other view is dragging and a drag activation is usable; the
        /// piece is raised in front and freed from layout, and UI pieces lose their rotation and
        /// snap to the pointer.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (_draggingView == null)
            {
                if (_dragActivations.Any(a => a.CanBeUsedByView))
                {
                    UnityEngine.Debug.Log($"{nameof(PieceView)}.{nameof(OnBeginDrag)}: {name}", this);

                    ShouldResetOnEndDrag = true;
                    SetInFront(true, 1);
                    IgnoreLayout(true);
                    if (RectTransform != null)
                    {
                        transform.localRotation = Quaternion.identity;
                        SetDraggedPosition(eventData, RectTransform);
                    }

                    _draggingView = this;
                    _draggingActualPiece = true;
                }
            }
        }

        /// <summary>
        /// Only UI pieces follow the pointer here; 3D pieces are moved in Update, where no event
        /// data is needed.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (_draggingView == this && _draggingActualPiece && RectTransform != null)
            {
                SetDraggedPosition(eventData, RectTransform);
                RectTransform.MoveOnScreen(eventData.pressEventCamera);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // XXX HACK: force reset layout group.
            gameObject.SetActive(false);
            gameObject.SetActive(true);

            if (_draggingView == this)
            {
                UnityEngine.Debug.Log($"{nameof(PieceView)}.{nameof(OnEndDrag)}: {name}", this);
                PerformEndDrag();
                _draggingView = null;
                _draggingActualPiece = false;
            }
        }

        /// <summary>
        /// Restores layout only for a real drag that was not told to stay; x and y return to the
        /// slot origin while z keeps its depth offset.
        /// </summary>
        protected virtual void PerformEndDrag()
        {
            if (_draggingActualPiece && ShouldResetOnEndDrag)
            {
                SetInFront(false, 1);
                IgnoreLayout(false);
                Vector3 localPosition = transform.localPosition;
                localPosition.x = 0f;
                localPosition.y = 0f;
                transform.localPosition = localPosition;

                // XXX HACK: force reset layout group.
                gameObject.SetActive(false);
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// All three lookups search this object and its parents, so they return null when the piece
        /// is not under that kind of parent.
        /// </summary>
        public LandView FindLandView()
        {
            return GetComponentInParent<LandView>();
        }

        protected Placement FindPlacement()
        {
            return GetComponentInParent<Placement>();
        }

        private PlacementSlot FindPlacementSlot()
        {
            return GetComponentInParent<PlacementSlot>();
        }

        /// <summary>
        /// Both label helpers act on the slot this piece currently sits in, and do nothing when it
        /// is not in a slot.
        /// </summary>
        public void UpdateCountLabel()
        {
            PlacementSlot slot = FindPlacementSlot();
            if (slot != null)
            {
               slot.UpdateCountLabel();
            }
        }

        public void AdjustCountLabel(int adjustment, bool isFromActivation)
        {
            PlacementSlot slot = FindPlacementSlot();
            if (slot != null)
            {
                slot.AdjustCountLabel(adjustment, isFromActivation);
            }
        }
    }
}
