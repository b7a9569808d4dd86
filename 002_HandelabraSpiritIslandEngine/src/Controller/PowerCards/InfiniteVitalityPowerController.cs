/*
 * Protects the dahan in the target land: each gets +4 health, and adding blight there is
 * cancelled, both set up as status effects. With 4 or more Earth in use, damage to and destruction
 * of dahan in the land are also cancelled. The owner then removes 1 blight from one chosen land
 * that has blight, chosen from the target land and its neighbours. Each status effect coroutine is
 * yielded before the next one is created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class InfiniteVitalityPowerController : PowerController
	{
		public InfiniteVitalityPowerController(GameController gameController, BaseController powerOwner, Power power)
		: base(gameController, powerOwner, power)
		{
		}
		
		public override IEnumerator UsePower(BaseController source,
			PowerTargetController target,
			Dictionary<ElementType, int> elementsInUse)
		{
			var targetLand = target as LandController;
			
			// Each {Dahan} here has +4 {Health} and "[on_blight_add]: Cancel."
			var statusEffect = GameController.CreateAdjustHealthStatusEffect(this, 4, IslandPieceType.Dahan, targetLand.Land.ToEnumerable<Land>());
			GameController.ExhaustCoroutine(statusEffect);
			yield return GameController.StartCoroutine(statusEffect);
			statusEffect = GameController.CreateCancelAddBlightStatusEffect(this, targetLand);
			GameController.ExhaustCoroutine(statusEffect);
			yield return GameController.StartCoroutine(statusEffect);
			
			if (OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse) >= 4)
			{
				statusEffect = GameController.CreateCancelDamageStatusEffect(this,
					IslandPieceType.Dahan.ToEnumerable(),
					targetLand);
				GameController.ExhaustCoroutine(statusEffect);
				yield return GameController.StartCoroutine(statusEffect);
				
				statusEffect = GameController.CreateCancelDestroyStatusEffect(this,
					IslandPieceType.Dahan.ToEnumerable(),
					targetLand);
				GameController.ExhaustCoroutine(statusEffect);
				yield return GameController.StartCoroutine(statusEffect);

				// The target land is included along with its neighbours, so its own blight can
				// also be chosen.
				List<LandController> viableLands = new List<LandController>();
				viableLands.Add(targetLand);
				viableLands.AddRange(targetLand.GetAdjacentLands(this));
				// The predicate casts each location to LandController, so any non-land location
				// fails the Contains test. No result list is passed because the chosen land is not
				// needed afterward.
				IEnumerator coroutine = GameController.SelectLocationsAndDoAction(source,
					l => l.HasBlight && viableLands.Contains(l as LandController),
					(bc, l) => GameController.DoAction(GameController.RemoveBlight(bc, l.ToLand(), 1)),
					SelectLocationReason.RemoveBlight,
					null,
					1,
					criteriaDescription: "adjacent lands with {Blight}");
				GameController.ExhaustCoroutine(coroutine);
				yield return GameController.StartCoroutine(coroutine);
			}
		}
	}
}
