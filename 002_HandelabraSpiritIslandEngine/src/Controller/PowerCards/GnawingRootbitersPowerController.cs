/*
 * Pushes up to two towns out of the target land, with the owner spirit directing the push.
 */
using System.Collections;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class GnawingRootbitersPowerController : PowerController
	{
		public GnawingRootbitersPowerController(GameController gameController, BaseController powerOwner, Power power)
		: base(gameController, powerOwner, power)
		{
		}
		
		public override IEnumerator UsePower(BaseController source,
			PowerTargetController target,
			System.Collections.Generic.Dictionary<ElementType, int> elementsInUse)
		{
			// A target that is not a land gives null here, and the push is then handed a null
			// land.
			var targetLand = target as LandController;
			
			var coroutine = GameController.ActivatePush(source, OwnerSpiritController, targetLand, ip => ip.IsTown, 0, 2);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);
		}
	}
}
