/*
 * Presents one land on the island. On configuration it reserves a lowest placement for a defend
 * indicator and land number, then passes the land's pieces to AddPiece. A map from piece
 * controllers to their views, filled through AddPieceView, is used to find towns or cities and to
 * reach presence views. It also takes part in player interactions: move-presence and use-power
 * activations make it a drop target, a push-pieces activation makes it clickable, and drag hover
 * is forwarded to power views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    /// <remarks>
    /// EXTENSION NOTES: This class has been extended to provide a commonality between the 2D and 3D land view
    /// classes.
    /// </remarks>
    public class LandView : LocationView
    {
        /// <summary>
        /// Candidate spots for pieces; Configure removes the spot taken by the defend indicator and
        /// any spot within 0.5 units of it.
        /// </summary>
        public List<Placement> PiecePlacements;

        public Gradient HighlightGradient;

        public DefendIndicator DefendIndicatorPrefab;

        public DefendIndicator DefendIndicator;

        public TMP_Text LandNumberLabelPrefab;

        public TMP_Text LandNumberLabel;

        public GameObject LandNumberBackground;

        [NonSerialized]
        protected LandController _land;

        [NonSerialized]
        protected HashSet<Placement> _usedPiecePlacements = new HashSet<Placement>();

        /// <summary>
        /// Maps each piece controller to its view; entries are added only by AddPieceView and
        /// removed by RemovePieceView.
        /// </summary>
        [NonSerialized]
        private Dictionary<PieceController, PieceView> _pieceViews = new Dictionary<PieceController, PieceView>();

        /// <summary>
        /// Activations that currently make this land a drop target; the activate and deactivate
        /// methods below add and remove them.
        /// </summary>
        [NonSerialized]
        protected HashSet<Activation> _dropActivations = new HashSet<Activation>();

        /// <summary>
        /// A key exists only while this land is a permitted destination for that move-presence
        /// activation. Its value holds the activation view and callback used when checking drops.
        /// </summary>
        [NonSerialized]
        protected Dictionary<MovePresenceActivation, BaseView.ActivationHandler<MovePresenceActivation, MovePresenceActivationView, PresenceController, LocationController>> _movePresenceActivationHandlers = new Dictionary<MovePresenceActivation, BaseView.ActivationHandler<MovePresenceActivation, MovePresenceActivationView, PresenceController, LocationController>>();

        /// <summary>
        /// Only one push-pieces activation is tracked; a newer one replaces the previous activation
        /// and its completion handler.
        /// </summary>
        [NonSerialized]
        protected PushPiecesActivation _pushPiecesActivation;

        [NonSerialized]
        protected Action _pushPiecesCompletionHandler;

        public override void Configure(
            LocationController location,
            Func<CardController, IEnumerable<CardController>> contextCards = null,
            Func<CardController, bool> cardFilter = null
        )
        {
            base.Configure(location, contextCards);
            // _land is used unchecked below, so location must be a LandController.
            _land = location as LandController;
            name = _land.Identifier;

            // Runs only when no indicator exists yet and there are placements, so reconfiguring
            // keeps the same defend spot.
            if (DefendIndicator == null && PiecePlacements.Any())
            {
                float lowestY = PiecePlacements.OrderBy(t => t.transform.position.y).First().transform.position.y;
                // Keeps every placement tied at the lowest y. With three tied the middle index is
                // 3/2 = 1, with four it is 2, and with one it is 0.
                var middleChoices = PiecePlacements.OrderBy(t => t.transform.position.y).Where(t => t.transform.position.y <= lowestY);
                int middleChoice = middleChoices.Count() / 2;

                Placement chosenPlacement = middleChoices.Skip(middleChoice).First();

                // Remove placements close to the chosen placement
                foreach (var placement in PiecePlacements.Where(t => Vector3.Distance(t.transform.position, chosenPlacement.transform.position) < 0.5f).ToList())
                {
                    // The chosen placement is at distance 0 from itself, so it is removed too.
                    // ToList copies the matches so the list can be changed inside the loop.
                    placement.name = "Ignored Placement";
                    PiecePlacements.Remove(placement);
                }

                DefendIndicator = Instantiate(DefendIndicatorPrefab, chosenPlacement.transform);
                DefendIndicator.name = "Defend Indicator " + _land.Identifier;
                // Renamed after the loop, replacing the "Ignored Placement" name it got there.
                chosenPlacement.name = "Defend Placement";

                // Add a land number component
                if (LandNumberLabel == null && LandNumberLabelPrefab != null) LandNumberLabel = Instantiate(LandNumberLabelPrefab, chosenPlacement.transform);
            }

            // Logs an error instead of showing defense if no indicator exists, for example when
            // PiecePlacements was empty and none was assigned.
            UpdateDefendIndicator();

            if (LandNumberLabel != null)
            {
                // A land number of 0 or less shows the owning board's identifier instead.
                if (_land.LandNumber > 0) LandNumberLabel.text = _land.LandNumber.ToString();
                else LandNumberLabel.text = _land.OwnerBoard.Identifier;
                // Setting world rotation to identity keeps the label unrotated however the
                // placement or land is turned.
                LandNumberLabel.transform.rotation = Quaternion.identity;
            }
            if (LandNumberBackground != null)
            {
                LandNumberBackground.transform.rotation = Quaternion.identity;
            }

            // Each existing piece goes through AddPiece, which in this class returns null and
            // registers nothing.
            foreach (var piece in _land.AllPieceControllers) AddPiece(piece, updateCountLabel: true);
        }

        public virtual Vector3 GetCenterLocalPosition()
        {
            // The land's own origin; FindTownOrCityPosition converts it to world space.
            return Vector3.zero;
        }

        /// <summary>
        /// Returns the global location of the Town or City on this land, if any.
        /// </summary>
        public virtual Vector3 FindTownOrCityPosition()
        {
            // Default to center
            Vector3 spawnSource = transform.TransformPoint(GetCenterLocalPosition());
            // Takes the first town or city in dictionary enumeration order; with none, the land
            // center is returned.
            foreach (var piece in _pieceViews.Values)
            {
                if (piece is CityView || piece is TownView)
                {
                    Debug.Log("Found town/city: " + piece, piece);
                    spawnSource = piece.transform.position;
                    break;
                }
            }
            return spawnSource;
        }

        public PieceView FindPieceView(PieceController piece)
        {
            // Returns null when the piece has no view on this land.
            _pieceViews.TryGetValue(piece, out PieceView pieceView);
            return pieceView;
        }

        public virtual PieceView AddPiece(PieceController piece, bool updateCountLabel)
        {
            return null;
        }

        public void AddPieceView(PieceView pieceView)
        {
            // A second view for the same piece replaces the first.
            _pieceViews[pieceView.Piece] = pieceView;
        }

        public void RemovePieceView(PieceView pieceView)
        {
            if (_pieceViews.ContainsKey(pieceView.Piece)) _pieceViews.Remove(pieceView.Piece);
        }

        public virtual void UpdateAllPieceViews()
        {
            foreach (var entry in _pieceViews)
            {
                // Don't call RemovePiece here - just Configure the view directly. The
                // subsequently-triggered RemovePiece call will actually destroy as needed, no need
                // to double-call.
                entry.Value.Configure(entry.Key, false);
            }
        }

        public void UpdateDefendIndicator()
        {
            if (DefendIndicator != null) DefendIndicator.ShowDefense(_land.DefenseValue);
            else Debug.LogError("Defend indicator is null on land: " + _land.Identifier, this);
        }

        public void ShowLandNumber(bool show)
        {
            // Label and background are toggled independently, since either may be absent.
            if (LandNumberLabel != null) LandNumberLabel.gameObject.SetActive(show);
            if (LandNumberBackground != null) LandNumberBackground.SetActive(show);
        }

        public void ShowStatusEffect(StatusEffectController effect, PowerView sourcePowerView = null)
        {
            if (DefendIndicator != null) DefendIndicator.ShowStatusEffect(effect, sourcePowerView);
            else Debug.LogError("Defend indicator is null on land: " + _land.Identifier, this);
        }

        public void ShowScenarioEffect(ScenarioController scenario)
        {
            if (DefendIndicator != null) DefendIndicator.ShowScenarioEffect(scenario);
            else Debug.LogError("Defend indicator is null on land: " + _land.Identifier, this);
        }

        public void HideStatusEffect(StatusEffectController effect)
        {
            if (DefendIndicator != null) DefendIndicator.HideStatusEffect(effect);
            else Debug.LogError("Defend indicator is null on land: " + _land.Identifier, this);
        }

        /// <summary>
        /// The base returns no placement and a zero offset.
        /// </summary>
        public virtual Placement GetAvailablePiecePlacement(PieceController piece, out Vector3 offset)
        {
            offset = Vector3.zero;
            return null;
        }

        public override bool AcceptsDroppedView(BaseView draggedView, Activation activation)
        {
            bool acceptsActivation = false;
            // Only a view that is being dragged can be accepted; anything else yields false.
            if (draggedView != null && draggedView.IsBeingDragged())
            {
                PresenceView presenceView = draggedView.GetComponent<PresenceView>();
                PowerView powerView = draggedView.GetComponent<PowerView>();
                if (presenceView != null)
                {
                    var presence = presenceView.Piece as PresenceController;
                    // If it's the activation this land is selecting for...
                    if (activation is MovePresenceActivation moveActivation && _movePresenceActivationHandlers.ContainsKey(moveActivation))
                    {
                        var handler = _movePresenceActivationHandlers[moveActivation];
                        // An activation registered here must be usable by the view, allow this
                        // presence to move to this land, and pass its view's destination filter.
                        acceptsActivation = moveActivation.CanBeUsedByView && moveActivation.CanPresenceBeMovedToDestination(presence, _land) && handler.ActivationView.AllowDestinationLand(moveActivation, _land);
                    }else{
                        // Otherwise, including a move activation not registered on this land, the
                        // drop is accepted if any registered handler would take this presence.
                        acceptsActivation = _movePresenceActivationHandlers.Values.Any(m => m.Activation.CanBeUsedByView && m.Activation.CanPresenceBeMovedToDestination(presence, _land) && m.ActivationView.AllowDestinationLand(m.Activation, _land));
                    }
                }
                else if (powerView != null)
                {
                    // The dragged power decides whether this land is a valid target.
                    acceptsActivation = powerView.CanPowerTarget(_land);
                }
            }
            return acceptsActivation;
        }
        public void ActivateForMovePresence(MovePresenceActivation activation, MovePresenceActivationView activationView, string restrictedDestination, Action<PresenceController, LocationController> callback)
        {
            // Presence views on this land that are among the choices are activated even when the
            // land itself is not a destination.
            foreach (var presence in activation.PresenceChoices)
            {
                if (_pieceViews.TryGetValue(presence, out PieceView pieceView))
                {
                    var presenceView = pieceView as PresenceView;
                    presenceView.ActivateForMovePresence(activation, activationView, callback);
                }
            }
            if (activation.DestinationChoices.Contains(_land))
            {
                // A non-null restrictedDestination limits the handler to the land with that
                // identifier.
                if (restrictedDestination == null || _land.Identifier == restrictedDestination)
                {
                    var handler = new BaseView.ActivationHandler<MovePresenceActivation, MovePresenceActivationView, PresenceController, LocationController>(activation, activationView, callback);
                    _movePresenceActivationHandlers[activation] = handler;
                    // Registering in _dropActivations as well makes the land a drop target for
                    // this activation.
                    _dropActivations.Add(activation);
                }
            }
            UpdateInteractions();
        }
        public void DeactivateForMovePresence(MovePresenceActivation activation)
        {
            foreach (var presence in activation.PresenceChoices)
            {
                if (_pieceViews.TryGetValue(presence, out PieceView pieceView) == true)
                {
                    var presenceView = pieceView as PresenceView;
                    presenceView.DeactivateForMovePresence(activation);
                }
            }
            // Handlers are removed only when the land is a destination; Remove on a missing key
            // does nothing.
            if (activation.DestinationChoices.Contains(_land))
            {
                _movePresenceActivationHandlers.Remove(activation);
                _dropActivations.Remove(activation);
            }
            UpdateInteractions();
        }

        public void UpdateDisplayForMovePresence(
            MovePresenceActivation activation,
            MovePresenceActivationView activationView,
            string restrictedChoice,
            string restrictedDestination,
            Action<PresenceController, LocationController> callback
        )
        {
            // A destination land without a handler is activated now, which also activates its
            // presence views before the update loop below. If restrictedDestination excludes this
            // land, no handler is added and the message logs again on each update.
            if (!_movePresenceActivationHandlers.ContainsKey(activation))
            {
                if (activation.DestinationChoices.Contains(_land))
                {
                    Debug.Log("Land view is a choice but doesn't have a handler", this);
                    ActivateForMovePresence(activation, activationView, restrictedDestination, callback);
                }
            }
            foreach (var presence in activation.PresenceChoices)
            {
                if (_pieceViews.TryGetValue(presence, out PieceView pieceView))
                {
                    var presenceView = pieceView as PresenceView;
                    presenceView.UpdateDisplayForMovePresence(activation, activationView, restrictedChoice, callback);
                }
            }
        }

        /// <summary>
        /// Only the drop registration is kept; the target check for powers goes through the dragged
        /// PowerView in AcceptsDroppedView.
        /// </summary>
        public void ActivateForUsePower(UsePowerActivation activation, Action<PowerTargetController> completionHandler)
        {
            _dropActivations.Add(activation);
            UpdateInteractions();
        }
        public void DeactivateForUsePower(UsePowerActivation activation)
        {
            _dropActivations.Remove(activation);
            UpdateInteractions();
        }
        public void ActivateForPushPieces(PushPiecesActivation activation, Action completionHandler)
        {
            _pushPiecesActivation = activation;
            _pushPiecesCompletionHandler = completionHandler;
            _clickActivations.Add(activation);
            UpdateInteractions();
        }
        public void DeactivateForPushPieces(PushPiecesActivation activation)
        {
            // Clears the stored activation whichever activation is passed in.
            _pushPiecesActivation = null;
            _pushPiecesCompletionHandler = null;
            _clickActivations.Remove(activation);
            UpdateInteractions();
        }

        protected override void HandleClick()
        {
            // The null-conditional with == true skips the call when no push activation is stored
            // or the view cannot use it.
            if (_pushPiecesActivation?.CanBeUsedByView == true) _pushPiecesCompletionHandler();
        }

        protected override void HandleDragEnter(BaseView draggedView)
        {
            // A PowerCardView is handled through the PowerView component on its game object.
            if (draggedView is PowerView || draggedView is PowerCardView)
            {
                draggedView.GetComponent<PowerView>().DraggedOnTarget(_land);
            }
        }
        protected override void HandleDragExit(BaseView draggedView)
        {
            if (draggedView is PowerView || draggedView is PowerCardView)
            {
                // Mirrors HandleDragEnter, so the power view is told when the drag leaves this
                // land.
                draggedView.GetComponent<PowerView>().DraggedOffTarget(_land);
            }
        }
    }

}
