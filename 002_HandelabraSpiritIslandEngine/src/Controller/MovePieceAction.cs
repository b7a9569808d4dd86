/*
 * Moves one piece to another location and then deals with what the move caused. DoAction adds the
 * piece to the destination's model location, marks it as moved this rule action, and puts it on
 * the game controller's ask list. AfterAction first applies any max-health change the game
 * controller computes for this origin and destination. It then gathers island pieces at either end
 * that are not in play, and for each one it offers a choice among the nearest lands legal for that
 * piece, moving it to the land that is chosen.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class MovePieceAction : MoveAction
    {
        public PieceController PieceBeingMoved { get; protected set; }

        public LocationController ToLocationController { get; protected set; }

        public LocationController FromLocationController { get; protected set; }

        public override bool ShouldUseCoroutines
        {
            get
            {
                return false;
            }
        }

        public override bool ShouldCallAfterAction
        {
            get
            {
                return true;
            }
        }
        public MovePieceAction(GameController gameController, BaseController source, PieceController pieceController, LocationController toLocationController) : base(gameController, source)
        {
            PieceBeingMoved = pieceController;
            ToLocationController = toLocationController;
            // The origin is taken from the piece's owner at construction, so AfterAction compares
            // against where the piece was before DoAction ran.
            FromLocationController = pieceController.OwnerLocationController;
        }

        public override void DoAction()
        {
            Piece p = PieceBeingMoved.Piece;
            // A missing model piece or destination ends the move quietly; only a missing model
            // location is logged below.
            if (p == null || ToLocationController == null)
            {
                return;
            }

            Model.Location location = ToLocationController.Location;
            if (location == null)
            {
                Log.Warning("MovePieceAction could not find model ToLocationController: " + ToLocationController.Title);
                return;
            }
            location.AddPiece(p);
            // The moved flag and the ask-list entry are set only after the piece was actually
            // added; the early returns above skip both.
            PieceBeingMoved.SetPieceMovedThisRuleAction();
            GameController.AddToAskList(AskType.HasRuleActionFlag, PieceBeingMoved);
        }


        public override string ToString()
        {
            string fromStr = (FromLocationController == null) ? "null" : FromLocationController.Title;
            string toStr = (ToLocationController == null) ? "null" : ToLocationController.Title;
            return "[" + GetType().Name + ": PieceBeingMoved=" + PieceBeingMoved?.Identifier
                 + ", To=" + toStr + ", From=" + fromStr + "]";
        }

        public override string ToFriendlyString(bool past)
        {
            string to = ToLocationController.Title ?? "";
            string verbTense = past ? "moved" : "moves";
            return PieceBeingMoved.Title + " " + verbTense + " to " + to + ".";
        }

        /// <summary>
        /// Judges only the single moved piece; criteria must not be null.
        /// </summary>
        public override bool DoesMovePieces(Func<PieceController, bool> criteria)
        {
            return criteria.Invoke(PieceBeingMoved);
        }

        public override IEnumerator AfterAction()
        {
            IslandPieceController ip = PieceBeingMoved.ToIslandPiece();
            // A null or zero result skips the change. A result of +1 runs ModifyMaxHealth by 1 on
            // this piece alone, with a null source rather than this action.
            int? healthAdjustment = GameController.GetIslandPieceHealthAdjustmentsForMove(ip, this.FromLocationController, this.ToLocationController);
            if (healthAdjustment != null && healthAdjustment != 0)
            {
                ModifyMaxHealthAction mod = GameController.ModifyMaxHealth(null, ip.ToEnumerable(), healthAdjustment.Value);
                IEnumerator coroutine = GameController.DoAction(mod);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            List<IslandPieceController> movers = new List<IslandPieceController>();
            // Locations that are out of the game are not scanned, so pieces there are never
            // relocated by this step.
            if (!this.FromLocationController.IsOutOfGame)
            {
                IEnumerable<IslandPieceController> strandedAtOrigin = from ipc in this.FromLocationController.AllIslandPieceControllers where !ipc.IsInPlay select ipc;
                movers.AddRange(strandedAtOrigin);
            }

            if (!this.ToLocationController.IsOutOfGame)
            {
                IEnumerable<IslandPieceController> strandedAtDestination = from ipc in this.ToLocationController.AllIslandPieceControllers where !ipc.IsInPlay select ipc;
                movers.AddRange(strandedAtDestination);
            }
            // Pieces are handled in list order, origin first and then destination, and each
            // activation finishes its coroutine handling before the next piece's choice is built.
            foreach (IslandPieceController piece in movers)
            {
                // The search starts from the piece's current land and keeps lands that pass
                // IsLandLegalForIslandPiece; the distance it reports through the out parameter is
                // discarded.
                IEnumerable<LandController> nearestLands = GameController.FindNearestLands(this, piece.OwnerLandController, (LandController l) => piece.IsLandLegalForIslandPiece(l), out int _);
                SelectLocationActivation selectActivation = GameController.CreateSelectLocationActivation(this, null,
                                                      nearestLands,
                                                      SelectLocationReason.MovePieceToLegalPosition,
                                                      (SelectLocationActivation a) =>
                                                      {
                                                          // The chosen land is applied by running a new move
                                                          // for this piece, built through
                                                          // GameController.MovePiece with this action as its
                                                          // source.
                                                          return GameController.DoAction(GameController.MovePiece(this, piece, a.SelectedLocation));
                                                      },
                                                      false,
                                                      piece.ToEnumerable(),
                                                      null,
                                                      false,
                                                      "");
                IEnumerator coroutine = GameController.ActivateExclusive(this, new Activation[] { selectActivation }, null, false);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
