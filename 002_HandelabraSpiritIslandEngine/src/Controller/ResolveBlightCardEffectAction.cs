/*
 * Runs the island-blighted effect of a blight card as a nested coroutine and reports it as a
 * blight-type rule action.
 */
using System.Collections;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ResolveBlightCardEffectAction : GameAction
    {
        public BlightCardController BlightCardBeingResolved { get; private set; }

        /// <summary>
        /// Whether this counts as a rule action is decided by the card's UseSingleRuleAction flag,
        /// not by this class.
        /// </summary>
        public override bool IsRuleAction => BlightCardBeingResolved.UseSingleRuleAction;

        public ResolveBlightCardEffectAction(GameController gameController, BaseController source, BlightCardController blightCard) : base(gameController, source)
        {
            BlightCardBeingResolved = blightCard;
        }

        public override IEnumerator DoActionCoroutine()
        {
            // The card supplies the coroutine, and this action only runs it to completion.
            var coroutine = BlightCardBeingResolved.BlightedIslandEffect();
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

		public override string ToFriendlyString(bool pastTense = true)
		{
			return $"Resolving Blight Effect: {BlightCardBeingResolved.BlightedIslandEffectBody}";
		}

		public override RuleActionType? GetRuleActionType()
		{
			return RuleActionType.BlightAction;
		}
	}
}
