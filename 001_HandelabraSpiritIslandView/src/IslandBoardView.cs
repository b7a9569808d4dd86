/*
 * Binds an island board controller to the land views placed in its prefab and routes per-land
 * requests to them. Configure must run first: it matches each land controller to the LandViews
 * entry at its land number, passes down shared prefabs, configures the land, and stores the
 * pairing in a dictionary. Piece placement, move-presence activation, lookup and label toggling
 * all go through that dictionary, so a land that was not paired during Configure makes the indexer
 * throw KeyNotFoundException.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class IslandBoardView : BaseView
    {
        /// <summary>
        /// Sized for three neighbouring boards by default.
        /// </summary>
        public IslandBoardView[] AdjacentBoards = new IslandBoardView[3];
        public LandView[] LandViews;
        public PlacementUpdater PlacementUpdater;
        public DefendIndicator DefendIndicatorPrefab;
        public TMP_Text LandNumberLabelPrefab;
        public TextMeshProUGUI TitleLabel;
        public Material FlatMaterial;

        [NonSerialized]
        private Dictionary<LandController, LandView> _landViews = new Dictionary<LandController, LandView>();
        private Material _originalMaterial;

        [NonSerialized]
        private IslandBoardController _board;
        public IslandBoardController IslandBoard => _board;

        public virtual void Configure(IslandBoardController board)
        {
            _board = board;

            // Clearing first lets Configure be called again for another board without stale
            // pairings.
            _landViews.Clear();

            if (LandViews != null && LandViews.Length > 0)
            {
                foreach (LandController land in board.LandControllers)
                {
                    // Land numbers index LandViews directly, so land number 4 needs at least five
                    // entries; a missing slot logs an error and pauses the editor.
                    if (LandViews.Length > land.LandNumber)
                    {
                        LandView landView = LandViews[land.LandNumber];
                        // The board's shared prefabs are handed to each land view ahead of its own
                        // Configure call.
                        landView.DefendIndicatorPrefab = DefendIndicatorPrefab;
                        landView.LandNumberLabelPrefab = LandNumberLabelPrefab;

                        landView.Configure(land);
                        _landViews[land] = landView;
                    }
                    else
                    {
                        Debug.LogError("Island board view prefab does not have land number: " + land.LandNumber);
                        Debug.Break();
                    }
                }
            }

            if (TitleLabel != null)
            {
                TitleLabel.text = board.Title;
            }
        }

        public void SetFlatMaterial(bool flat, bool isThematic)
        {
            if (FlatMaterial != null)
            {
                // Applies the material and flags to every entry in the prefab array, not only the
                // lands paired during Configure.
                for (int i = 0; i < LandViews.Length; i++)
                {
                    var landView = LandViews[i] as LandView3D;
                    landView.SetFlatMaterial(FlatMaterial, flat, isThematic);
                }
            }
            else
            {
                Debug.LogError("FlatMaterial is null!");
            }
        }

        public PieceView AddPiece(PieceController piece, LandController land, bool updateCountLabel)
        {
            LandView landView = _landViews[land];
            return landView.AddPiece(piece, updateCountLabel);
        }

        public void ActivateForMovePresence(MovePresenceActivation activation, MovePresenceActivationView activationView, LandController land, string restrictedDestination, Action<PresenceController, LocationController> callback)
        {
            LandView landView = _landViews[land];
            landView.ActivateForMovePresence(activation, activationView, restrictedDestination, callback);
        }

        public void DeactivateForMovePresence(MovePresenceActivation activation, LandController land)
        {
            LandView landView = _landViews[land];
            landView.DeactivateForMovePresence(activation);
        }

        public void UpdateDisplayForMovePresence(MovePresenceActivation activation, MovePresenceActivationView activationView, LandController land, string restrictedChoice, string restrictedDestination, Action<PresenceController, LocationController> callback)
        {
            LandView landView = _landViews[land];
            landView.UpdateDisplayForMovePresence(activation, activationView, restrictedChoice, restrictedDestination, callback);
        }

        public LandView FindLandView(LandController land)
        {
            return _landViews[land];
        }

        public void ShowLandNumbers(bool show)
        {
            // Only lands paired during Configure are affected.
            foreach (var landView in _landViews.Values)
            {
                landView.ShowLandNumber(show);
            }
        }
    }
}
