/*
 * Offers the owner a choice between dealing 1 damage to each town and city in the target land and
 * defending the land by 10. The damage option has a condition that requires a town or city there,
 * while the defend option has no condition.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class QuickenTheEarthsStrugglesPowerController : PowerController
	{
		public QuickenTheEarthsStrugglesPowerController(GameController gameController, BaseController powerOwner, Power power)
		: base(gameController, powerOwner, power)
		{
		}
		
		public override IEnumerator UsePower(BaseController source,
			PowerTargetController target,
			Dictionary<ElementType, int> elementsInUse)
		{
			var targetLand = target as LandController;
			var effects = new List<Effect>();
			effects.Add(new Effect(GameController,
				"1 Damage to each {Town}/{City}",
				() => GameController.DoAction(GameController.DealDamage(source, this, targetLand, 1, ip => ip.IsTown || ip.IsCity)),
				() => targetLand.HasTowns || targetLand.HasCities));
			effects.Add(new Effect(GameController,
				"Defend 10",
				() => GameController.DoAction(GameController.DefendLand(source, targetLand, 10))));
			// The Effects above only capture source and targetLand in lambdas. Nothing is dealt or
			// defended until ActivateSelectEffect runs the chosen action.
			IEnumerator coroutine = GameController.ActivateSelectEffect(source, OwnerSpiritController, effects, false);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);
		}
	}
}
