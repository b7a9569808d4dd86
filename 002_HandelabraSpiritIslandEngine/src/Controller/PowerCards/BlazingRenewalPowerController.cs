/*
 * Returns up to two of the target spirit's presence that are out of the game to a land the player
 * picks, then deals 2 damage to towns and cities there. The land must be within range of the
 * owner's presence: GetPowerRange turns the base range of 2 into the range actually used, and
 * viableLands limits the selection to those lands. The chosen land is read back from storedResults
 * once the selection coroutine has been yielded. With at least 3 Fire, 3 Earth and 2 Plant in use,
 * 4 more damage is distributed in that same land. If the target has no presence out of the game,
 * nothing happens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class BlazingRenewalPowerController : PowerController
	{
		public BlazingRenewalPowerController(GameController gameController, BaseController powerOwner, Power power)
		: base(gameController, powerOwner, power)
		{
		}
		
		public override IEnumerator UsePower(BaseController source,
			PowerTargetController target,
			Dictionary<ElementType, int> elementsInUse)
		{
			// Precondition: the target must be a spirit controller, because the result of the cast
			// is used without a null check.
			var targetSpirit = target as SpiritController;
			var offPresences = targetSpirit.PresenceControllers
				.Where(p => p.OwnerLocationController == targetSpirit.OutOfGame);
			if (offPresences != null && offPresences.Any())
			{
				// With one presence out of the game only that one moves; with five, only the first
				// two move.
				var presence = offPresences.Take(2);
				var range = GameController.GetPowerRange(this, 2);
				var viableLands = GameController.GetLandsWithinRangeOfSpiritsPresence(
					source,
					OwnerSpiritController,
					range,
					c => true,
					false, 
					false,
					targetSpirit);

				// SelectLocationsAndDoAction fills this list with the chosen land, and a selection
				// count of 1 is passed to it. GetSelectedLocation reads it only after the
				// coroutine has been yielded, and a null land skips all damage.
				List<SelectLocationActivation> storedResults = new List<SelectLocationActivation>();
				IEnumerator coroutine = GameController.SelectLocationsAndDoAction(
					source,
					l => viableLands.Contains(l),
					(bc, l) => GameController.DoAction(GameController.MovePresence(bc, presence, l)),
					SelectLocationReason.AddingPresence,
					storedResults,
					1,
					targetSpirit.ToEnumerable(),
					criteriaDescription: "lands");
				GameController.ExhaustCoroutine(coroutine);
				yield return GameController.StartCoroutine(coroutine);
				
				var presenceLand = GetSelectedLocation(storedResults).ToLand();
				if (presenceLand != null)
				{
					var deal = GameController.DealDamage(source,
						this,
						presenceLand,
						2,
						ip => ip.IsTown || ip.IsCity);
					coroutine = GameController.DoAction(deal);
					GameController.ExhaustCoroutine(coroutine);
					yield return GameController.StartCoroutine(coroutine);

					int fireInUse = OwnerSpiritController.GetNumberOfElements(ElementType.Fire, elementsInUse);
					int earthInUse = OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse);
					int plantInUse = OwnerSpiritController.GetNumberOfElements(ElementType.Plant, elementsInUse);
					// Worked example: Fire 3, Earth 4 and Plant 1 fails the threshold because
					// Plant needs at least 2, so only the first 2 damage is dealt.
					if (fireInUse >= 3 && earthInUse >= 3 && plantInUse >= 2)
					{
						coroutine = GameController.DistributeDamage(source,
							this.ToEnumerable<BlazingRenewalPowerController>(),
							4,
							presenceLand);
						GameController.ExhaustCoroutine(coroutine);
						yield return GameController.StartCoroutine(coroutine);
					}
				}
			}
		}
	}
}
