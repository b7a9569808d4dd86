/*
 * Offers a choice on the targeted land between gathering up to 2 Dahan and generating fear equal
 * to the Dahan there, capped at 3. The fear option requires Dahan and at least one town or city.
 * Its response tests the towns and cities again before it works out the amount.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.BringerOfDreamsAndNightmares
{
	public class DreamsOfTheDahanPowerController : PowerController
	{

		public DreamsOfTheDahanPowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController, powerOwner, power)
		{
		}

		public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
		{
			LandController targetLand = target as LandController;

			List<Effect> effects = new List<Effect>
			{
				new Effect(
					this.GameController,
					"Gather up to 2 {Dahan}",
					() => GameController.ActivateGather(source, OwnerSpiritController, targetLand, p => p.IsDahan, 0, 2)
				),
				new Effect(
					this.GameController,
					"1 Fear per {Dahan} (Max 3)",
					() => GainFearResponse(source, targetLand),
					() => targetLand.HasDahan && targetLand.NumberOfTownsAndCities > 0
				),
			};

			IEnumerator usePowerRoutine = GameController.ActivateSelectEffect(
				source,
				OwnerSpiritController,
				effects);
			GameController.ExhaustCoroutine(usePowerRoutine);
			yield return GameController.StartCoroutine(usePowerRoutine);
		}

		private IEnumerator GainFearResponse(BaseController source, LandController targetLand)
		{
			if (targetLand.NumberOfTownsAndCities > 0)
			{
				int fearGain = targetLand.NumberOfDahan;
				// Example: 5 Dahan produce 3 fear and 2 Dahan produce 2. Only towns and cities are
				// tested here, so with 0 Dahan GenerateFear is still called with 0.
				if (fearGain > 3)
				{
					fearGain = 3;
				}
				IEnumerator fearRoutine = GameController.GenerateFear(source, fearGain, targetLand);
				GameController.ExhaustCoroutine(fearRoutine);
				yield return GameController.StartCoroutine(fearRoutine);
			}
		}
	}
}
