using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Abstract class for all Blight Card Controllers to inherit from. 
    /// </summary>
    public abstract class BlightCardController : CardController
    {
        #region Properties

        /// <summary>
        /// Utility reference to the Model's Card.
        /// </summary>
        public BlightCard BlightCard { get { return Card as BlightCard; } }

        /// <summary>
        /// To-CC Controller for Location
        /// </summary>
        public LocationController BlightLocation { get; private set; }
        #endregion Properties

        #region Healthy Island
        /// <summary>
        /// These are read straight from the card's healthy-island side.
        /// </summary>
        public int HealthyIslandNumberPerPlayer { get{ return BlightCard.HealthyIslandNumberPerPlayer;} }
        public IEnumerable<string> HealthyIslandBody { get{ return  BlightCard.HealthyIslandBody;} }

        #endregion Healthy Island

        #region Blighted Island
        /// <summary>
        /// This goes through the game controller, so rules can change it. Null means the blighted
        /// side has no per-player number.
        /// </summary>
        public int? BlightedIslandNumberPerPlayer { get { return GameController.GetBlightCardBlightedIslandNumberPerPlayer(this); } }

        public IEnumerable<string> BlightedIslandBody { get { return BlightCard.BlightedIslandBody; } }
        public string BlightedIslandEffectTitle { get { return BlightCard.BlightedIslandEffectTitle; } }
        public string BlightedIslandEffectBody { get { return BlightCard.BlightedIslandEffectBody; } }

        #endregion Blighted Island

        #region Boolean Properties

        /// <summary>
        /// Check to see if we should flip based on the divergence.
        /// </summary>
        public bool ShouldFlipWhenHasNoBlight
        {
            get
            {
                // The card flips only once, and only if its blighted side defines a per-player
                // number.
                return !IsFlipped && BlightedIslandNumberPerPlayer != null;
            }
        }

        /// <summary>
        ///  True if the Card only uses one rule action when a single, non-stacking change occurs on the board
        /// </summary>
        public virtual bool UseSingleRuleAction { get { return true; } }

        #endregion Boolean Properties
        #region Constructors

        public BlightCardController(GameController gameController, BlightCard blight) : base(gameController, blight)
        {
            // A separate location controller is built from the card's blight location when the
            // card is constructed.
            BlightLocation = LocationControllerFactory.CreateLocationController(gameController, BlightCard.BlightLocation);
        }
        #endregion Constructors

        /// <summary>
        /// Blighted Island Effect
        /// </summary>
        public abstract IEnumerator BlightedIslandEffect();
    }
}
