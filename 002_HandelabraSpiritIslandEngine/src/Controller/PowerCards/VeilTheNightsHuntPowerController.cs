/*
 * Offers the owner a choice: the dahan in the target land each deal 1 damage to invaders, an
 * option conditioned on invaders being there, or up to 3 dahan are pushed out. For the damage
 * option, DahanDealDamage pairs dahan with invaders. If invaders outnumber dahan, the owner picks
 * which invaders are hit, and AllocateDamage fills a shared map with each pick. Otherwise every
 * invader is given 1 damage. The map and the dahan that take part then go into a single DealDamage
 * action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class VeilTheNightsHuntPowerController : PowerController
	{
		public VeilTheNightsHuntPowerController(GameController gameController, BaseController powerOwner, Power power)
		: base(gameController, powerOwner, power)
		{
		}
		
		public override IEnumerator UsePower(BaseController source,
			PowerTargetController target,
			Dictionary<ElementType, int> elementsInUse)
		{
			var targetLand = target as LandController;
			
			var effects = new List<Effect>();
			effects.Add(new Effect(GameController, "Each {Dahan} deals 1 Damage", () => DahanDealDamage(source, targetLand), () => targetLand.HasInvaders()));
			effects.Add(new Effect(GameController,
				"Push up to 3 {Dahan}",
				() => GameController.ActivatePush(source, OwnerSpiritController, targetLand, ip => ip.IsDahan, 0, 3)));
			IEnumerator coroutine = GameController.ActivateSelectEffect(source, OwnerSpiritController, effects, false);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);
		}
		
		private IEnumerator DahanDealDamage(BaseController source, LandController targetLand)
		{
			var invadersInLand = targetLand.Invaders.ToList();
			var dahanInLand = targetLand.Dahan.ToList();
			// Worked example: 5 invaders and 2 dahan give maxDamages 2, so the owner selects two
			// invaders. 2 invaders and 4 dahan also give 2, and both invaders take 1 each with no
			// selection.
			int maxDamages = Math.Min(invadersInLand.Count(), dahanInLand.Count());
			var damageMap = new Dictionary<DamageTargetController, int>();
			if (invadersInLand.Count() > dahanInLand.Count())
			{
				IEnumerator coroutine = GameController.SelectPiecesAndDoAction(
					source,
					p => invadersInLand.Contains(p),
					(bc, p) => AllocateDamage(p, damageMap),
					SelectPieceReason.DealDamage,
					null,
					maxDamages,
					OwnerSpiritController.ToEnumerable(),
					criteriaDescription: "Invaders");
				GameController.ExhaustCoroutine(coroutine);
				yield return GameController.StartCoroutine(coroutine);
			}
			else
			{
				// With at least as many dahan as invaders, every invader gets exactly 1 damage
				// without any selection.
				foreach (var piece in invadersInLand)
					damageMap.Add(piece, 1);
			}
			// The card itself heads the source list, followed by only as many dahan as there are
			// damaged invaders.
			var damageSources = new List<DamageSource>();
			damageSources.Add(this);
			damageSources.AddRange(dahanInLand.Take(maxDamages));
			var deal = GameController.DealDamage(source,
				damageSources,
				damageMap,
				false);
			var coroutine2 = GameController.DoAction(deal);
			GameController.ExhaustCoroutine(coroutine2);
			yield return GameController.StartCoroutine(coroutine2);
		}
		
		/// <summary>
		/// Selection callback that records 1 damage for the chosen piece. Dictionary.Add throws on
		/// a key that is already present, so each selected piece must be distinct. The yield return
		/// null only turns the method into a coroutine.
		/// </summary>
		private IEnumerator AllocateDamage(PieceController piece, Dictionary<DamageTargetController, int> chosenDamageMap)
		{
			var targetCard = piece as IslandPieceController;
			chosenDamageMap.Add(targetCard, 1);
			yield return null;
		}
	}
}
