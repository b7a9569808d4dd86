/*
 * Forgets a power card by moving it away from its owner, with the destination picked only when the
 * action runs.
 */
using Handelabra;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ForgetPowerCardAction : MoveCardAction
    {
        public SpiritController SpiritForgettingPowerCard { get; private set; }

        public PowerCardController PowerCardBeingForgotten { get { return CardBeingMoved as PowerCardController; } }

        /// <summary>
        /// Passes a null destination to the base move, so DoAction must set ToLocationController
        /// before calling base.DoAction.
        /// </summary>
        public ForgetPowerCardAction(GameController gameController, BaseController source, PowerCardController powerCardController) : base(gameController, source, powerCardController, null, MoveCardReason.ForgettingPowerCard)
        {
            SpiritForgettingPowerCard = powerCardController.OwnerSpiritController;
        }

        public override void DoAction()
        {
            // Unique cards leave the game for their owner; any other card goes to the major or
            // minor power discard, by its kind.
            if(PowerCardBeingForgotten.IsUnique)
            {
                ToLocationController = SpiritForgettingPowerCard.OutOfGame;
            }
            else
            {
                ToLocationController = PowerCardBeingForgotten.IsMajor ? GameController.MajorPowerDiscard : GameController.MinorPowerDiscard;
            }

            base.DoAction();
        }
    }
}
