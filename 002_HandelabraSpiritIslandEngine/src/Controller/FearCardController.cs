/*
 * Wraps a fear card model in a controller. Its read-only properties pass straight through to the
 * card, and SetResolvedAtTerrorLevel writes the resolved level back into it. Each subclass
 * supplies one coroutine effect per terror level, and each effect receives the controller that
 * triggered it.
 */
using System.Collections;
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public abstract class FearCardController : CardController
    {

        public FearCard FearCard => (Card as FearCard);

        public IEnumerable<string> Body => FearCard.Body;

        /// <summary>
        /// Defaults to true; subclasses can override it to return false.
        /// </summary>
        public virtual bool UseSingleRuleAction => true;

        public int? ResolvedAtTerrorLevel => FearCard.ResolvedAtTerrorLevel;


        #region Constructors

        public FearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {
        }

        #endregion

        public void SetResolvedAtTerrorLevel(int? terrorLevel)
        {
            FearCard.SetResolvedAtTerrorLevel(terrorLevel);
        }
        
        public abstract IEnumerator TerrorLevel1Effect(BaseController source);

        public abstract IEnumerator TerrorLevel2Effect(BaseController source);

        public abstract IEnumerator TerrorLevel3Effect(BaseController source);
    }
}
