/*
 * Defends a targeted land by 5 and answers range queries for this one card, reporting a range of 1
 * while its owner spirit holds at least one Air. The constructor joins the game controller's
 * PowerRange ask list so AskPowerRange can take part in range lookups. The element check then uses
 * that range to judge targets when Air is listed in use with a count below 1.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Handelabra;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class SapTheStrengthOfMultitudesPowerController : PowerController
	{
		public SapTheStrengthOfMultitudesPowerController(GameController gameController, BaseController powerOwner, Power power)
			: base(gameController, powerOwner, power) 
		{
			if (GameController != null)
			{
				GameController.AddToAskList(AskType.PowerRange, this);
			}
		}

		public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
		{
			// The target is assumed to be a land; any other target type becomes null here.
			var land = target as LandController;
			DefendAction defendAction = GameController.DefendLand(source, land, 5);
			// Exhausted before being yielded.
			IEnumerator defendEnumerator = GameController.DoAction(defendAction);
			GameController.ExhaustCoroutine(defendEnumerator);
			yield return GameController.StartCoroutine(defendEnumerator);
		}

		public override int? AskPowerRange(PowerController power)
		{
			// Only this card's own range is answered; returning null supplies no range.
			if (power == this && power.OwnerSpiritController != null && power.OwnerSpiritController.GetNumberOfElements(ElementType.Air) >= 1)
			{
				return 1;
			}

			return null;
		}

		public override bool DoesPowerHaveRequiredElements(PowerTargetController target, Dictionary<ElementType, int> elementsInUse = null)
		{
			// Owner holds Air, yet Air is listed in use below 1, so the target must lie within one
			// less than the looked-up range.
			if (OwnerSpiritController.GetNumberOfElements(ElementType.Air) >= 1 && elementsInUse != null && elementsInUse.ContainsKey(ElementType.Air) && elementsInUse[ElementType.Air] < 1)
			{
                int? range = GameController.GetPowerRange(this);
                // A null range stays null; otherwise it drops by one, for example 1 becomes 0.
                int? targetRange = range == null ? null : range - 1;
                return GetPowerTargetChoices(null, targetRange).Contains(target);
			}

			return base.DoesPowerHaveRequiredElements(target, elementsInUse);
		}
	}
}
