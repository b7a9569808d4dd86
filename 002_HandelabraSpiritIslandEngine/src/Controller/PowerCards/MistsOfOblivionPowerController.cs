/*
 * Deals 1 damage to each invader in the target land. With at least 2 Moon, 3 Air and 2 Water in
 * use, it then distributes 3 more damage among invaders there. Afterward it counts the towns and
 * cities destroyed in journal entries since the last rule action and generates that much fear,
 * capped at 4. Because that count is taken after both damage steps have been yielded, destructions
 * from either step are included.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class MistsOfOblivionPowerController : PowerController
	{
		public MistsOfOblivionPowerController(GameController gameController, BaseController powerOwner, Power power)
		: base(gameController, powerOwner, power)
		{
		}
		
		public override IEnumerator UsePower(BaseController source,
			PowerTargetController target,
			Dictionary<ElementType, int> elementsInUse)
		{
			var targetLand = target as LandController;
			
			var deal = GameController.DealDamage(source, this, targetLand, 1, ip => ip.IsInvader);
			var coroutine = GameController.DoAction(deal);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);
			
			if (OwnerSpiritController.GetNumberOfElements(ElementType.Moon, elementsInUse) >= 2 &&
				OwnerSpiritController.GetNumberOfElements(ElementType.Air, elementsInUse) >= 3 &&
				OwnerSpiritController.GetNumberOfElements(ElementType.Water, elementsInUse) >= 2)
			{
				coroutine = GameController.DistributeDamage(source,
					this.ToEnumerable<MistsOfOblivionPowerController>(),
					3,
					targetLand,
					ip => ip.IsInvader);
				GameController.ExhaustCoroutine(coroutine);
				yield return GameController.StartCoroutine(coroutine);
			}
			
			// Only destroy entries that include a town or city are kept. The next line then counts
			// only the town and city destructions inside them, so other pieces destroyed in the
			// same entry do not add fear.
			var destroyTownsAction = Journal.FindJournalEntriesSinceLastRuleAction<DestroyPiecesJournalEntry>(
				dpje => dpje.Destroys.Any(d => d.Item1.IsIslandPiece && ((d.Item1 as IslandPiece).IsTown || (d.Item1 as IslandPiece).IsCity)));
			var townsDestroyed = destroyTownsAction.SelectMany(dpje => dpje.Destroys.Where(d => d.Item1.IsIslandPiece && ((d.Item1 as IslandPiece).IsTown || (d.Item1 as IslandPiece).IsCity)));
			// Worked example: five towns and cities destroyed gives Math.Min(4, 5) = 4 fear. None
			// destroyed gives 0, which is still passed to GenerateFear.
			int maxFear = Math.Min(4, townsDestroyed.Count());
			
			var generateFear = GameController.GenerateFear(source, maxFear, targetLand);
			GameController.ExhaustCoroutine(generateFear);
			yield return GameController.StartCoroutine(generateFear);
		}
	}
}
