/*
 * Gives the target spirit 1 to 3 energy. The base is 1, plus 1 if the target is not the owner,
 * plus 1 if the owner has sacred sites in at least two lands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class GiftOfLivingEnergyPowerController : PowerController
	{
		public GiftOfLivingEnergyPowerController(GameController gameController, BaseController powerOwner, Power power)
		: base(gameController, powerOwner, power)
		{
		}
		
		public override IEnumerator UsePower(BaseController source,
			PowerTargetController target,
			Dictionary<ElementType, int> elementsInUse)
		{
			var targetSpirit = target as SpiritController;
			
			int energy = 1;
			
			// +1 Energy if they're not you.
			if (targetSpirit != OwnerSpiritController)
				energy++;
				
			// +1 Energy if you have 2+ Sacred Sites.
			if (FindLandControllers(l => GameController.DoesLandContainSacredSiteOfSpirit(l, OwnerSpiritController, false)).Count() >= 2)
				energy++;
			
			// Worked example: an owner with sacred sites in three lands, targeting another spirit,
			// gives 1 + 1 + 1 = 3 energy. Targeting itself with one sacred site gives only 1.
			var gainEnergy = GameController.GainEnergy(source, targetSpirit, energy);
			var coroutine = GameController.DoAction(gainEnergy);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);
		}
	}
}
