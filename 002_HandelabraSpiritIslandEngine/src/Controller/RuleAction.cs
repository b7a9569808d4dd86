/*
 * Wraps any rule step that produces a coroutine as a game action with several sources. The
 * delegate receives this action as its BaseController argument. IsRuleAction and GetRuleActionType
 * mark the action with the rule type it was given.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class RuleAction : GameAction
    {
        public Func<BaseController, IEnumerator> ActionToBePerformed { get; private set; }
        public RuleActionType RuleActionOfType { get; private set; }
        public override bool IsRuleAction => true;

        public RuleAction(GameController gameController, List<BaseController> sources, Func<BaseController, IEnumerator> actionToBePerformed, RuleActionType ruleActionType)
            : base(gameController, sources)
        {
            ActionToBePerformed = actionToBePerformed;
            RuleActionOfType = ruleActionType;
        }

        public override IEnumerator DoActionCoroutine()
        {
            // The delegate gets this action itself, so whatever the step does can name this action
            // as its source.
            var coroutine = ActionToBePerformed(this);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            // The text is fixed and does not describe the wrapped step.
            return "A RuleAction is being performed.";
        }

        public override RuleActionType? GetRuleActionType()
        {
            return RuleActionOfType;
        }
    }
}
