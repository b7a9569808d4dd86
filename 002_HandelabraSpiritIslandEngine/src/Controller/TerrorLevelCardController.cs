/*
 * Exposes a terror level card's level number and victory conditions, read directly from the card
 * model, so the engine can handle that card through a controller.
 */
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class TerrorLevelCardController : CardController
    {
        public TerrorLevelCard TerrorLevelCard => (Card as TerrorLevelCard);

        public int TerrorLevel => TerrorLevelCard.TerrorLevel;

        public IEnumerable<VictoryCondition> VictoryConditions => TerrorLevelCard.VictoryConditions;

        #region Constructors

        public TerrorLevelCardController(GameController gameController, TerrorLevelCard card)
            : base(gameController, card)
        {
        }


        #endregion
    }
}
