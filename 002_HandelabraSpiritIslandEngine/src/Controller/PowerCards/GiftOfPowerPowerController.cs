/*
 * Has the target spirit reveal cards from the minor power deck and choose one to gain.
 * RevealPowerCardsAndSelectOneToGain handles the reveal, the choice and the gain.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class GiftOfPowerPowerController : PowerController
	{
		public GiftOfPowerPowerController(GameController gameController, BaseController powerOwner, Power power)
		: base(gameController, powerOwner, power)
		{
		}
		
		public override IEnumerator UsePower(BaseController source,
			PowerTargetController target,
			Dictionary<ElementType, int> elementsInUse)
		{
			// The target spirit is passed on, not the owner, so the choice is made for whichever
			// spirit the power was used on.
			var targetSpirit = target as SpiritController;
			IEnumerator coroutine = GameController.RevealPowerCardsAndSelectOneToGain(source,
				GameController.MinorPowerDeck,
				targetSpirit);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);
		}
	}
}
