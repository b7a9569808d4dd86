/*
 * Offers the owning spirit a choice between two effects on the targeted land: push one town or
 * push three Dahan. Each option pairs its action with a second lambda that checks the land has
 * towns or Dahan, and the chosen effect runs through ActivateSelectEffect, which is exhausted and
 * then yielded.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.ASpreadOfRampantGreen
{
	public class FieldsChokedWithGrowthPowerController : PowerController
	{

		public FieldsChokedWithGrowthPowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController, powerOwner, power)
		{
		}

		public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
		{
			LandController targetLand = target as LandController;

			// Both bounds passed to each ActivatePush call equal the count in its label, 1 for the
			// town and 3 for the Dahan.
			List<Effect> effects = new List<Effect>
			{
				new Effect(
					this.GameController,
					"Push 1 {Town}",
					() => GameController.ActivatePush(source, OwnerSpiritController, targetLand, p => p.IsTown, 1, 1),
					() => targetLand.HasTowns
				),
				new Effect(
					this.GameController,
					"Push 3 {Dahan}",
					() => GameController.ActivatePush(source, OwnerSpiritController, targetLand, p => p.IsDahan, 3, 3),
					() => targetLand.HasDahan
				),
			};

			IEnumerator usePowerRoutine = GameController.ActivateSelectEffect(
				source,
				OwnerSpiritController,
				effects);
			GameController.ExhaustCoroutine(usePowerRoutine);
			yield return GameController.StartCoroutine(usePowerRoutine);
		}
	}
}
