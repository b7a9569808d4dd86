/*
 * Displays a spirit's presence piece and lets it be dragged to move it. Configure sets the sacred
 * site markings, the spirit-specific materials or sprite, and a destroyed marker. Move-presence
 * activations are registered one by one with their view and completion callback, and
 * UpdateDisplayForMovePresence adds or removes a registration as the activation's choices change.
 * When a drag ends, the registered activations are tried in a fixed order, and the first one whose
 * land under the pointer accepts the drop completes the move.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using UnityEngine.U2D;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using System;

namespace Handelabra.SpiritIsland.View
{
    public class PresenceView : PieceView
    {
        public MeshRenderer GlowMeshRenderer;
        public MeshRenderer SacredSiteRenderer;
        public MeshRenderer SwirlRenderer;
        public UnityEngine.UI.Image SacredSiteImage;
        public MaterialLibrary MainMaterialLibrary;
        public MaterialLibrary SideMaterialLibrary;
        public MaterialLibrary HighlightMaterialLibrary;
        public MaterialLibrary SymbolMaterialLibrary;
        public ColorLibrary ColorLibrary;
        public SpriteAtlas SpriteAtlas;
        public UnityEngine.UI.Image DestroyedImage;

        /// <summary>
        /// Holds one registration per move-presence activation; registering the same activation
        /// again replaces it. NonSerialized keeps Unity from serializing the dictionary.
        /// </summary>
        [NonSerialized]
        Dictionary<MovePresenceActivation, ActivationHandler<MovePresenceActivation, MovePresenceActivationView, PresenceController, LocationController>>
            _movePresenceActivationHandlers
            = new Dictionary<MovePresenceActivation, ActivationHandler<MovePresenceActivation, MovePresenceActivationView, PresenceController, LocationController>>();

        /// <summary>
        /// Last highlight state applied to the materials; UpdateMaterial compares against it to
        /// skip rebuilding when nothing changed.
        /// </summary>
        bool _isHighlighted;

        public override void Configure(PieceController piece, bool updateInteractions = true)
        {
            base.Configure(piece, updateInteractions);
            PresenceController presence = piece as PresenceController;
            bool isSacredSite = false;
            bool isFirstSpiritPresence = false;
            if (piece.OwnerLandController != null)
            {
                // Whether this land holds a sacred site of this spirit is decided by the game
                // controller; the final false argument is passed as is.
                isSacredSite = piece.GameController.DoesLandContainSacredSiteOfSpirit(piece.OwnerLandController, presence.OwnerSpiritController, false);
                // Only the first of the spirit's presences in the location shows the sacred site
                // marker, while every presence in that site gets the glow.
                isFirstSpiritPresence = isSacredSite
                    && piece.OwnerLocationController.AllPresenceControllers.First(p => p.OwnerSpiritController == presence.OwnerSpiritController) == piece;
            }

            ShowSacredSiteIndicator(isFirstSpiritPresence, isSacredSite);

            string identifier = presence.OwnerSpiritController.Identifier;
            Color color = ColorLibrary.colors[identifier];

            // The 3D path runs only when the spirit has a main material, and it forces a material
            // refresh even when the highlight flag is unchanged.
            if (MeshRenderer != null && MainMaterialLibrary.materials.ContainsKey(identifier))
            {
                UpdateMaterial(false, true);
                GlowMeshRenderer.material.color = color;
                SacredSiteRenderer.material.SetColor("_EmissionColor", color);
                SwirlRenderer.material.SetColor("_EmissionColor", color);
            }
            if (Image != null)
            {
                // The sprite name is "Presence-" followed by the spirit identifier, so the atlas
                // needs one sprite per spirit.
                Image.sprite = SpriteAtlas.GetSprite("Presence-" + identifier);
                SacredSiteImage.color = color;
            }
            // The destroyed marker shows only for a presence that is out of the game after the
            // game has started, so pieces out of the game during setup stay unmarked.
            if (DestroyedImage != null)
                DestroyedImage.gameObject.SetActive(piece.OwnerLocationController.LocationType == LocationType.OutOfGame && piece.GameController.HasGameStarted);
        }

        /// <summary>
        /// showIndicator drives the sacred site marker in both 3D and 2D, while showGlow drives
        /// only the 3D glow.
        /// </summary>
        public void ShowSacredSiteIndicator(bool showIndicator, bool showGlow)
        {
            if (GlowMeshRenderer != null)
                GlowMeshRenderer.enabled = showGlow;
            if (SacredSiteRenderer != null)
                SacredSiteRenderer.enabled = showIndicator;
            if (SacredSiteImage != null)
                SacredSiteImage.gameObject.SetActive(showIndicator);
        }

        public void ActivateForMovePresence(MovePresenceActivation activation, MovePresenceActivationView activationView, Action<PresenceController, LocationController> completionHandler)
        {
            Debug.Log("PresenceView.ActivateForMovePresence: " + name, this);
            // Registration happens only when the activation view permits moving this particular
            // presence.
            if (activationView.AllowMovingPresence(activation, Piece as PresenceController))
            {
                var registration = new ActivationHandler<MovePresenceActivation, MovePresenceActivationView, PresenceController, LocationController>
                    (activation, activationView, completionHandler);

                _movePresenceActivationHandlers[activation] = registration;

                // The activation is also recorded in the base drag activations before interactions
                // are refreshed.
                _dragActivations.Add(activation);

                UpdateInteractions();
            }
        }

        public void DeactivateForMovePresence(MovePresenceActivation activation)
        {
            // Dictionary.Remove ignores an activation that was never registered.
            _movePresenceActivationHandlers.Remove(activation);
            _dragActivations.Remove(activation);

            UpdateInteractions();
        }

        /// <summary>
        /// Keeps the registration in step with the activation. It registers when this presence is
        /// among the choices, the view allows it, and it matches the restricted choice if one is
        /// given; otherwise it unregisters. A restrictedChoice naming another piece removes an
        /// existing registration here.
        /// </summary>
        public void UpdateDisplayForMovePresence(MovePresenceActivation activation, MovePresenceActivationView activationView, string restrictedChoice, Action<PresenceController, LocationController> completionHandler)
        {
            bool isActivationRegistered = _movePresenceActivationHandlers.ContainsKey(activation);

            if (activation.PresenceChoices.Contains(Piece as PresenceController) &&
                activationView.AllowMovingPresence(activation, Piece as PresenceController) &&
                (restrictedChoice == null || Piece.Identifier == restrictedChoice))
            {
                if (!isActivationRegistered)
                {
                    Debug.Log("Adding handler for " + Piece.Identifier, this);
                    ActivateForMovePresence(activation, activationView, completionHandler);
                }
            }
            else if (isActivationRegistered)
            {
                Debug.Log("Removing handler for " + Piece.Identifier, this);
                DeactivateForMovePresence(activation);
            }

            // Interactions are refreshed even when registration did not change.
            UpdateInteractions();
        }

        /// <summary>
        /// Rebuilds the materials only when the highlight state changes or force is set, choosing
        /// the highlight or the normal main library. The side and symbol materials come from the
        /// same spirit identifier. _isHighlighted is updated even without a mesh renderer.
        /// </summary>
        void UpdateMaterial(bool highlighted, bool force)
        {
            if (MeshRenderer != null)
            {
                PresenceController presence = Piece as PresenceController;
                if (force || highlighted != _isHighlighted)
                {
                    string identifier = presence.OwnerSpiritController.Identifier;
                    var main = highlighted ? HighlightMaterialLibrary : MainMaterialLibrary;
                    Material mainMaterial = main.materials[identifier];
                    Material sideMaterial = SideMaterialLibrary.materials[identifier];
                    // The main material fills the first slot and the side material the second slot
                    // of the mesh's material array.
                    MeshRenderer.materials = new Material[] { mainMaterial, sideMaterial };
                    SwirlRenderer.material = SymbolMaterialLibrary.materials[identifier];
                }
            }
            _isHighlighted = highlighted;
        }

        public override void SetHighlighted(bool highlighted, int? index = null, bool exclusive = true)
        {
            if (MeshRenderer != null)
                UpdateMaterial(highlighted, false);

            // exclusive is always passed to the base as true, whatever the caller gave.
            base.SetHighlighted(highlighted, index, true);
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            // Effects and begin-drag notices run only if the base actually started a drag, once
            // for each registered activation usable by the view.
            if (IsBeingDragged())
            {
                foreach (var registration in _movePresenceActivationHandlers)
                {
                    if (registration.Value.Activation.CanBeUsedByView)
                    {
                        EffectsHelper.PlayEffect("Piece-BeginDrag");
                        registration.Value.ActivationView.BeginDrag(registration.Key, this);
                    }
                }
            }
        }

        protected override void PerformEndDrag()
        {
            if (IsBeingDragged())
            {
                bool dragCompleted = false;
                // Candidates are activations usable by the view that still offer this presence.
                // They are tried from fewest destinations up and then by range, so the narrowest
                // activation gets the first chance at the drop.
                foreach (var activation in _movePresenceActivationHandlers.Keys
                    .Where(m => m.CanBeUsedByView && m.PresenceChoices.Contains(Piece as PresenceController))
                    .OrderBy(m => m.DestinationChoices.Count())
                    .ThenBy(m => m.Range))
                {
                    var registration = _movePresenceActivationHandlers[activation];
                    EffectsHelper.PlayEffect("Piece-EndDrag");
                    registration.ActivationView.EndDrag(activation, this);

                    // Every candidate's view receives EndDrag, but once one activation accepts the
                    // drop, later ones skip the drop test.
                    if (dragCompleted == false)
                    {
                        // The piece's own collider is turned off during the raycast so the ray is
                        // not stopped by the dragged piece, and it is turned back on afterwards.
                        if (Collider != null)
                            Collider.enabled = false;
                        if (Physics.Raycast(registration.ActivationView.IslandView.Camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
                        {
                            LandView land = hit.transform.GetComponent<LandView>();
                            if (land == null)
                            {
                                Debug.Log("Not dropped directly on land view, trying in parent..");
                                // A hit on a child of a land is resolved to the land view above
                                // it.
                                land = hit.transform.GetComponentInParent<LandView>();
                            }
                            if (land != null)
                            {
                                Debug.Log("Dropped on land view " + land.name, land);
                                if (land.AcceptsDroppedView(this, activation) &&
                                    activation.CanPresenceBeMovedToDestination(Piece as PresenceController, land.Location) == true)
                                {
                                    Debug.Log("Dropped on land view!", land);
                                    // ShouldResetOnEndDrag is cleared only when a drop is
                                    // accepted.
                                    ShouldResetOnEndDrag = false;
                                    // The move is reported through the registration's callback
                                    // with this presence and the land's location.
                                    registration.CompletionHandler2(Piece as PresenceController, land.Location);
                                    dragCompleted = true;
                                }
                                else
                                {
                                    Debug.Log("Land does not accept dropped presence view: " + land.name, land);
                                }
                            }
                            else
                            {
                                Debug.Log("Presence dropped on something other than a land: " + hit.transform.name, hit.transform);
                            }
                        }
                        if (Collider != null)
                            Collider.enabled = true;
                    }
                }
            }
            // The base end-drag runs in every case, after any drop handling.
            base.PerformEndDrag();
        }

    }

}
