/*
 * Wraps a Card model in a controller so the engine can query it. Card flags are read straight from
 * the model, while power, invader and blight checks look at this controller's runtime subclass,
 * not at card data. ToPowerCard and ToInvaderCard return null when the controller is not that
 * subclass, which is why the power-card checks test IsPowerCard first.
 */
using System;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class CardController : BaseController
    {
        #region Property Overrides

        public override BaseModel BaseModel
        {
            get 
            { 
                return Card; 
            }
        }
        public LocationController OwnerLocationController
        { 
            get 
            {
                // Looked up on every read from the card's current OwnerLocation, so the result
                // follows the card as it moves.
                return FindLocationController(Card.OwnerLocation); 
            } 
        }

        #endregion Property Overrides

        #region Properties

        public Card Card { get; private set;}

        #endregion Properties
        #region Boolean Properties

        public bool IsFearCard { get { return Card.IsFearCard;} }
        public bool IsTerrorLevelCard { get { return Card.IsTerrorLevelCard;} }
        public bool IsFlipped { get { return Card.IsFlipped;} }
        /// <summary>
        /// Decided by which controller subclass was created for the card, not by any field on the
        /// Card model.
        /// </summary>
        public bool IsPowerCard { get { return this is PowerCardController; } }
        /// <summary>
        /// The &amp;&amp; short-circuits, so ToPowerCard() is only dereferenced once it is known
        /// not to return null.
        /// </summary>
        public bool IsMajorPowerCard { get { return IsPowerCard && ToPowerCard().IsMajor; } }
        public bool IsMinorPowerCard { get { return IsPowerCard && ToPowerCard().IsMinor; } }

        public bool IsInvaderCard { get { return this is InvaderCardController; } }
        public bool IsBlightCard { get { return this is BlightCardController; } }

        #endregion Boolean Properties

        #region Constructors

        public CardController(GameController gameController, Card card) : base(gameController)
        {
            Card = card;
        }
        #endregion Constructors
        #region ConvertTo

        /// <summary>
        /// Uses the as operator, so it returns null instead of throwing when this is not a
        /// PowerCardController.
        /// </summary>
        public PowerCardController ToPowerCard()
        {
            return this as PowerCardController;
        }

        public InvaderCardController ToInvaderCard()
        {
            return this as InvaderCardController;
        }
        #endregion ConvertTo
    }
}
