/*
 * Abstract base for movement actions, adding nothing beyond passing its controllers to GameAction.
 */
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public abstract class MoveAction : GameAction
    {
        public MoveAction(GameController gameController, BaseController source) : base(gameController, source) { }
    }
}
