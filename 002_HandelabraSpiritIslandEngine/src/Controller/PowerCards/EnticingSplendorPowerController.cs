/*
 * Offers the owner a choice between gathering one explorer or town into the target land and
 * gathering up to two dahan into it. Each Effect holds a label, an action that runs only if that
 * option is chosen, and a condition that checks the adjacent lands for matching pieces.
 * ActivateSelectEffect presents both options and runs the one that is picked.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class EnticingSplendorPowerController : PowerController
	{
		public EnticingSplendorPowerController(GameController gameController, BaseController powerOwner, Power power)
		: base(gameController, powerOwner, power)
		{
		}
		
		public override IEnumerator UsePower(BaseController source,
			PowerTargetController target,
			Dictionary<ElementType, int> elementsInUse)
		{
			var targetLand = target as LandController;
			var effects = new List<Effect>();
			// The trailing 1, 1 here pairs with 0, 2 on the dahan option, whose label reads "up to
			// 2". The explorer and town option therefore asks for exactly one piece.
			effects.Add(new Effect(GameController,
				"Gather 1 {Explorer}/{Town}",
				() => GameController.ActivateGather(source,
					OwnerSpiritController,
					targetLand,
					ip => ip.IsExplorer || ip.IsTown,
					1,
					1),
				() => targetLand.GetAdjacentLands(this).Any(l => l.HasExplorers || l.HasTowns)));
			effects.Add(new Effect(GameController,
				"Gather up to 2 {Dahan}",
				() => GameController.ActivateGather(source, OwnerSpiritController, targetLand, ip => ip.IsDahan, 0, 2),
				() => targetLand.GetAdjacentLands(this).Any(l => l.HasDahan)));
			IEnumerator coroutine = GameController.ActivateSelectEffect(source, OwnerSpiritController, effects, false);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);
		}
	}
}
