/*
 * Deals 2 damage in the targeted land, then lets the owner push Dahan from it; the damage routine
 * finishes before the push starts.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.BringerOfDreamsAndNightmares
{
	public class PredatoryNightmaresPowerController : PowerController
	{
		public PredatoryNightmaresPowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController, powerOwner, power)
		{
		}

		public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
		{
			LandController targetLand = target as LandController;
			// Deal 2 damage; you may push up to 2 Dahan.
			IEnumerator activateRoutine = GameController.DistributeDamage(source, this.ToEnumerable(), 2, targetLand);
			GameController.ExhaustCoroutine(activateRoutine);
			yield return GameController.StartCoroutine(activateRoutine);

			// The lower push bound is null and the upper is 2, which matches the "up to 2" in the
			// comment above.
			activateRoutine = GameController.ActivatePush(
				source, 
				OwnerSpiritController,
				targetLand,
				p => p.IsDahan,
				null,
				2);
			GameController.ExhaustCoroutine(activateRoutine);
			yield return GameController.StartCoroutine(activateRoutine);
		}
	}
}
