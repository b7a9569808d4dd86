/*
 * Exposes an invader card's stage, land types and escalation flag to the engine by reading them
 * straight from the card model, adding no state of its own.
 */
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class InvaderCardController : CardController
    {
        public InvaderCard InvaderCard => (Card as InvaderCard);

        public int Stage => InvaderCard.Stage;

        public IEnumerable<LandType> LandTypes => InvaderCard.LandTypes;

        public bool Escalation => InvaderCard.Escalation;

        #region Constructors

        public InvaderCardController(GameController gameController, InvaderCard invaderCard)
            : base(gameController, invaderCard)
        {
        }

        #endregion
    }
}
