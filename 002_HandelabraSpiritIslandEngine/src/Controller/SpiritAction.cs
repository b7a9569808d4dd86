/*
 * Abstract base for game actions that are flagged as rule actions and always report the
 * SpiritAction rule type to subclasses.
 */
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public abstract class SpiritAction : GameAction
    {
        public override bool IsRuleAction => true;
        public SpiritAction(GameController gameController, BaseController source) : base(gameController, source)
        {

        }

        public override RuleActionType? GetRuleActionType()
        {
            // Never null here, though the return type is nullable.
            return RuleActionType.SpiritAction;
        }
    }
}
