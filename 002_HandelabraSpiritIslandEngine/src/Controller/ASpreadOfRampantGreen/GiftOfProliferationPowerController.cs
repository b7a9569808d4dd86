/*
 * Moves presence for the spirit that is the power's target, using a range taken from GetPowerRange
 * with 1 as the base value.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller.ASpreadOfRampantGreen
{
	public class GiftOfProliferationPowerController : PowerController
	{
		public GiftOfProliferationPowerController(GameController gameController, BaseController powerOwner, Power power) 
			: base(gameController, powerOwner, power)
		{
		}

		public override IEnumerator UsePower(BaseController source, PowerTargetController target, System.Collections.Generic.Dictionary<ElementType, int> elementsInUse)
		{
			// range is nullable but is read with .Value, so GetPowerRange must return a number
			// here; a null would throw InvalidOperationException.
			int? range = GameController.GetPowerRange(this, 1);

			// target is cast with as, so a target that is not a SpiritController reaches
			// ActivateMovePresence as null.
			IEnumerator movePresenceRoutine = GameController.ActivateMovePresence(source, target as SpiritController, range.Value);
			GameController.ExhaustCoroutine(movePresenceRoutine);
			yield return GameController.StartCoroutine(movePresenceRoutine);
		}
	}
}
