/*
 * Cancels another game action at once by marking it unsuccessful and then letting it respond
 * through PerformOnCancel.
 */
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class CancelAction : GameAction
    {
        public GameAction GameAction { get; protected set; }
        
        public override bool ShouldUseCoroutines
        {
            get
            {
                return false;
            }
        }

        public CancelAction(GameController gameController, BaseController source, GameAction gameAction)
            : base(gameController, source)
        {
            GameAction = gameAction;
        }

        public override void DoAction()
        {
            // Marked unsuccessful first, so PerformOnCancel and any later check of IsSuccessful,
            // such as the one in an AfterAction, already see the cancelled state.
            GameAction.SetSuccessful(false);
            GameAction.PerformOnCancel(this);
        }


        public override string ToString()
        {
            return $"[{GetType().Name}: GameAction={GameAction}]";
        }

        public override string ToFriendlyString(bool past)
        {
            string tense = past ? "was" : "is";
            // The cancelled action is always described in the present tense; only the trailing
            // verb follows past.
            return $"\"{GameAction.ToFriendlyString(false)}\" {tense} cancelled by {SourceString}.";
        }
    }
}
