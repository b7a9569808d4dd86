using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{

    /// <summary>
    /// A wrapper for the engine Piece class that implements game-specific logic and provides a simpler, more user-friendly interface.
    /// </summary>
    public abstract class PieceController : BaseController
    {
        /// <inheritdoc/>
        public override BaseModel BaseModel => Piece;

        /// <summary>
        /// Gives the identifier, a separator, then a dash and the land's short title. Off a land it
        /// ends in "-" followed by "-".
        /// </summary>
        public string IdentifierAndLand
        {
            get
            {
                string str = "-";
                if (OwnerLandController != null)
                {
                    str += OwnerLandController.ShortTitle;
                }

                return Identifier + "-" + str;
            }
        }

        /// <summary>
        /// Gets the underlying <see cref="Piece"/> class wrapped by the controller.
        /// </summary>
        public Piece Piece { get; private set; }

        /// <summary>
        /// Gets the location controller of the piece's current location.
        /// </summary>
        public LocationController OwnerLocationController => FindLocationController(Piece.OwnerLocation);

        /// <summary>
        /// Gets the land controller of the piece's current location, if it's on a land, otherwise null.
        /// </summary>
        public LandController OwnerLandController => OwnerLocationController as LandController;

        /// <summary>
        /// Gets a value indicator whether this a presence piece.
        /// </summary>
        public bool IsPresence => this is PresenceController;

        /// <summary>
        /// Gets a value indicator whether this a blight piece.
        /// </summary>
        public bool IsBlight => Piece.IsBlight;

        /// <summary>
        /// Gets a value indicator whether this an island piece and it's a dahan.
        /// </summary>
        public bool IsDahan => Piece is IslandPiece && ((IslandPiece)Piece).IsDahan;

        /// <summary>
        /// Gets a value indicator whether this an island piece and it's an explorer.
        /// </summary>
        public bool IsExplorer => Piece is IslandPiece && ((IslandPiece)Piece).IsExplorer;

        /// <summary>
        /// Gets a value indicator whether this an island piece and it's a town.
        /// </summary>
        public bool IsTown => Piece is IslandPiece && ((IslandPiece)Piece).IsTown;

        /// <summary>
        /// Gets a value indicator whether this an island piece and it's a city.
        /// </summary>
        public bool IsCity => Piece is IslandPiece && ((IslandPiece)Piece).IsCity;

        /// <summary>
        /// This assumes the piece has a location, since OwnerLocationController is read without a
        /// null check. The game controller has the final say on whether that land is in play.
        /// </summary>
        public bool IsOnIsland => OwnerLocationController.IsLand && GameController.IsLandInPlay(this, OwnerLandController);

        /// <summary>
        /// Gets a value indicator whether this is an island piece.
        /// </summary>
        public bool IsIslandPiece => Piece.IsIslandPiece;

        /// <summary>
        /// Gets a value indicator whether this is an invader.
        /// </summary>
        public bool IsInvader => IsExplorer || IsTown || IsCity;

        /// <summary>
        /// Set to true if the piece should be destroyed unless the next decision is canceled.
        /// </summary>
        public bool IsPretendDestroyed { get; set; }

        /// <summary>
        /// Gets a value indicator whether this piece was moved this rule action.
        /// </summary>
        public bool WasMovedThisRuleAction { get; private set; }

        /// <summary>
        /// Gets a value indicator whether this piece is in play.
        /// </summary>
        public virtual bool IsInPlay => OwnerLocationController != null && !OwnerLocationController.IsOutOfGame;

        /// <summary>
        /// Both flags start false, so a new piece is neither pretend-destroyed nor marked as moved.
        /// </summary>
        public PieceController(GameController gameController, Piece piece)
            : base(gameController)
        {
            Piece = piece;
            IsPretendDestroyed = false;
            WasMovedThisRuleAction = false;
        }

        /// <summary>
        /// Returns null for pieces that are not island pieces.
        /// </summary>
        public IslandPieceController ToIslandPiece()
        {
            return this as IslandPieceController;
        }

        /// <summary>
        /// Returns null for pieces that are not presence.
        /// </summary>
        public PresenceController ToPresence()
        {
            return this as PresenceController;
        }

        /// <summary>
        /// Gets a value indicator whether this piece is in the specified land.
        /// </summary>
        public bool IsInLand(LandController landController = null)
        {
            // A null land means "any land"; a piece that is not on a land is always false.
            return OwnerLandController != null && (landController == null || OwnerLandController == landController);
        }

        /// <summary>
        /// Gets a value indicator whether this piece is in a land matching the specified criteria.
        /// </summary>
        public bool IsInLand(System.Func<LandController, bool> landCriteria)
        {
            // The criteria are only called when the piece is on a land, so they never receive
            // null.
            return OwnerLandController != null && landCriteria(OwnerLandController);
        }

        /// <summary>
        /// Gets a value indicator whether this piece is indistinguishable from another piece for consolidation.
        /// </summary>
        public bool IsSameAs(PieceController otherPieceController)
        {

            // Pieces in different locations never match, so consolidation stays within one
            // location.
            if (OwnerLocationController == otherPieceController.OwnerLocationController)
            {
                if (IsIslandPiece && otherPieceController.IsIslandPiece)
                {
                    IslandPieceController me = ToIslandPiece();
                    IslandPieceController other = otherPieceController.ToIslandPiece();
                    // Island pieces must also agree on damage and maximum health, so a damaged
                    // town does not merge with an undamaged one.
                    return me.IslandPieceType == other.IslandPieceType && me.DamageTaken == other.DamageTaken && me.MaxHealth == other.MaxHealth;
                }
                else if (IsPresence && otherPieceController.IsPresence)
                {
                    PresenceController me = ToPresence();
                    PresenceController other = otherPieceController.ToPresence();
                    // Presence matches only when it has the same owning spirit.
                    return me.OwnerSpiritController == other.OwnerSpiritController;
                }
                else if (IsBlight && otherPieceController.IsBlight)
                {
                    // All blight in one location is interchangeable.
                    return true;
                }
            }

            // Mixed kinds, such as presence against blight, fall through to here and never match.
            return false;
        }

        /// <summary>
        /// Sets a flag that the piece was moved this rule action.
        /// </summary>
        public void SetPieceMovedThisRuleAction()
        {
            // This stays set until ResetRuleActionFlags is called.
            WasMovedThisRuleAction = true;
        }

        /// <summary>
        /// Resets a flag that the piece was moved this rule action.
        /// </summary>
        public void ResetRuleActionFlags()
        {
            WasMovedThisRuleAction = false;
        }
    }
}
