/*
 * Runs ActivateMovePresence for the owner with the target land, then defends that land by 20. Both
 * sun and earth counts are read before either step runs. If the owner has at least 2 Sun and 3
 * Earth in use, the card generates 3 fear when invaders are present and creates a status effect
 * that skips invader actions in the land. A two-option choice can turn the threshold off again by
 * clearing shouldUseThreshold through a lambda that captures it.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class IndomitableClaimPowerController : PowerController
	{
		public IndomitableClaimPowerController(GameController gameController, BaseController powerOwner, Power power)
		: base(gameController, powerOwner, power)
		{
		}
		
		public override IEnumerator UsePower(BaseController source,
			PowerTargetController target,
			System.Collections.Generic.Dictionary<ElementType, int> elementsInUse)
		{
			var targetLand = target as LandController;
			// These are read once, up front, and shouldUseThreshold below is computed from these
			// values.
			int sun = OwnerSpiritController.GetNumberOfElements(ElementType.Sun, elementsInUse);
			int earth = OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse);
			
			IEnumerator coroutine = GameController.ActivateMovePresence(source, OwnerSpiritController, targetLand, true);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);
			
			var defend = GameController.DefendLand(source, targetLand, 20);
			coroutine = GameController.DoAction(defend);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);
			
			bool shouldUseThreshold = sun >= 2 && earth >= 3;
			
			bool thresholdMet = OwnerSpiritController.GetNumberOfElements(ElementType.Sun, elementsInUse) >= 2
				&& OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse) >= 3;
			// This is sampled after the move and defend steps. It is used both for the option
			// labels and to decide whether fear is generated.
			bool invadersPresent = targetLand.HasInvaders();
			// The choice is offered only when shouldUseThreshold is false and thresholdMet is
			// true. The first option keeps the flag true by doing nothing, while the second sets
			// it to false inside its lambda before returning DoNothing.
			if (!shouldUseThreshold
				&& thresholdMet)
			{
				shouldUseThreshold = true;
				var effects = new List<Effect>();
				var command1 = invadersPresent ? "3 {Fear} & skip invader actions" : "skip invader actions";
				var command2 = invadersPresent ? "No {Fear} & allow invader actions" : "allow invader actions";
				effects.Add(new Effect(GameController, command1, () => GameController.DoNothing()));
				effects.Add(new Effect(GameController, command2, () => { shouldUseThreshold = false; return GameController.DoNothing(); }));
				coroutine = GameController.ActivateSelectEffect(this, OwnerSpiritController, effects, false);
				GameController.ExhaustCoroutine(coroutine);
				yield return GameController.StartCoroutine(coroutine);
			}
			
			// Fear is generated only when invaders are present, but the skip status effect is
			// created either way. For example, an empty land with 2 Sun and 3 Earth in use gets
			// the skip and no fear.
			if (shouldUseThreshold)
			{
				if (invadersPresent)
				{
					coroutine = GameController.GenerateFear(source, 3, targetLand);
					GameController.ExhaustCoroutine(coroutine);
					yield return GameController.StartCoroutine(coroutine);
				}
				
				// skip invader actions
				coroutine = GameController.CreateSkipInvaderActionsStatusEffect(this, targetLand);
				GameController.ExhaustCoroutine(coroutine);
				yield return GameController.StartCoroutine(coroutine);
			}
		}
	}
}
