/*
 * Defends the target land by 2, then gathers up to two explorers into it, but only if no invaders
 * remain there.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class EntrancingApparitionsPowerController : PowerController
	{
		public EntrancingApparitionsPowerController(GameController gameController, BaseController powerOwner, Power power)
		: base(gameController, powerOwner, power)
		{
		}
		
		public override IEnumerator UsePower(BaseController source,
			PowerTargetController target,
			Dictionary<ElementType, int> elementsInUse)
		{
			var targetLand = target as LandController;
			
			var defend = GameController.DefendLand(source, targetLand, 2);
			var coroutine = GameController.DoAction(defend);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);
			
			// This test runs after the defend action has been yielded, so it sees the land as it
			// stands at that point. A land that still holds invaders gets only the defense.
			if (!targetLand.HasInvaders())
			{
				coroutine = GameController.ActivateGather(source, OwnerSpiritController, targetLand, p => p.IsExplorer, 0, 2);
				GameController.ExhaustCoroutine(coroutine);
				yield return GameController.StartCoroutine(coroutine);
			}
		}
	}
}
