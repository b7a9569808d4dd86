/*
 * Wraps another game action as the use of a growth icon. Running it runs the wrapped action to
 * completion, and its friendly text is the wrapped action's text with a prefix.
 */
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
	public class UseGrowthIconAction : SpiritAction
	{
		public GameAction GrowthAction { get; private set; }

		public UseGrowthIconAction(GameController gameController, BaseController source, GameAction gameAction) : base(gameController, source)
		{
			GrowthAction = gameAction;
		}

		public override IEnumerator DoActionCoroutine()
		{
			var growthActionCoroutine = GameController.DoAction(GrowthAction);
			GameController.ExhaustCoroutine(growthActionCoroutine);
			yield return GameController.StartCoroutine(growthActionCoroutine);
		}

		public override string ToFriendlyString(bool pastTense = true)
		{
			return $"Use Growth Icon: {GrowthAction.ToFriendlyString(pastTense)}";
		}
	}
}
