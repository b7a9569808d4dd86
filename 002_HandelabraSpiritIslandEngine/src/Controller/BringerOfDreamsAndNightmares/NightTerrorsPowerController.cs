/*
 * Generates fear on the targeted land, scaled by the owner's Moon, Air and Animal counts, which
 * are computed with the elements in use passed to this call.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.BringerOfDreamsAndNightmares
{
	public class NightTerrorsPowerController : PowerController
	{
		public NightTerrorsPowerController(GameController gameController, BaseController owner, Power power) : base(gameController, owner, power)
		{
		}

		public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
		{
			LandController targetLand = target as LandController;

			int numMoons = OwnerSpiritController.GetNumberOfElements(ElementType.Moon, elementsInUse);
			int numAir = OwnerSpiritController.GetNumberOfElements(ElementType.Air, elementsInUse);
			int numAnimals = OwnerSpiritController.GetNumberOfElements(ElementType.Animal, elementsInUse);

			if (numMoons >= 1 && numAir >= 1)
			{
				// Generate 1 Fear, more with additional elements.
				int amount = 1;
				// The tiers nest. 1 Moon and 1 Air give 1 fear. 2 Moon, 1 Air and 1 Animal give 2.
				// 3 Moon, 2 Air and 1 Animal give 3. With 3 Moon, 1 Air and 1 Animal the count
				// stops at 2 because Air is short. Below 1 Moon or 1 Air, no fear is generated.
				if (numMoons >= 2 && numAir >= 1 && numAnimals >= 1)
				{
					amount += 1; // 2 Fear
					if (numMoons >= 3 && numAir >= 2 && numAnimals >= 1)
					{
						amount += 1; // 3 Fear
					}
				}
				IEnumerator addFearRoutine = GameController.GenerateFear(source, amount, targetLand);
				GameController.ExhaustCoroutine(addFearRoutine);
				yield return GameController.StartCoroutine(addFearRoutine);
			}
		}
	}
}
