/*
 * Lets the owning spirit choose, on the targeted land, between adding presence and generating 3
 * fear. The presence option calls ActivateMovePresence with false as its last argument and has no
 * condition lambda. The fear option is paired with a check that the land exists, holds the owner's
 * presence and has invaders.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.ASpreadOfRampantGreen
{
	public class OvergrowInANightPowerController : PowerController
	{

		public OvergrowInANightPowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController, powerOwner, power)
		{
		}

		public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
		{
			LandController targetLand = target as LandController;

			// Only the fear condition tests targetLand for null, because the as cast yields null
			// when the target is not a land.
			List<Effect> effects = new List<Effect>
			{
				new Effect(
					this.GameController,
					"Add 1 {Presence}",
					() => GameController.ActivateMovePresence(source, OwnerSpiritController, targetLand, false)
				),
				new Effect(
					this.GameController,
					"3 {Fear}", 
					() => GameController.GenerateFear(source, 3, targetLand),
					() => targetLand != null && targetLand.PresenceOfSpirit(OwnerSpiritController) > 0 && targetLand.HasInvaders()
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
