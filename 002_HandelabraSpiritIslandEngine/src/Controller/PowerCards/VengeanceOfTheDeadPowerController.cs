/*
 * Generates 3 fear in the target land, then attaches a reflection status effect to that land.
 * Later, when a rule action follows the destruction of towns, cities or dahan there, the effect
 * deals that much damage to invaders in the land, and also in adjacent lands when at least 3
 * Animal elements were in use. CheckReflectionCriteria stores the matching destroy entries in a
 * field, and PerformReflectionResponse reads that field and then clears it. Automatic ravage
 * resolution is held off while such an effect targets a land that is about to ravage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
	public class VengeanceOfTheDeadPowerController : PowerController
	{
		/// <summary>
		/// Set by CheckReflectionCriteria and read by PerformReflectionResponse for the same
		/// action; it is null after a response finishes.
		/// </summary>
		private List<DestroyPiecesJournalEntry> _viableDestroys;
		public VengeanceOfTheDeadPowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController, powerOwner, power)
		{
			// Registers this controller so that AskIfPreventsAutoRavage is consulted before
			// ravages auto-resolve.
			GameController.AddToAskList(AskType.PreventsAutoResolvingRavage, this);
		}

		public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
		{
			LandController targetLand = target as LandController;
			IEnumerator routine = GameController.GenerateFear(source, 3, targetLand);
			GameController.ExhaustCoroutine(routine);
			yield return GameController.StartCoroutine(routine);

			// Add a reaction.  We don't use a persistent ability here because it would get confusing to undo the following steps inside the power.
			bool useElements = OwnerSpiritController.GetNumberOfElements(ElementType.Animal, elementsInUse) >= 3;
			// useElements is stored with the effect and returned as the useElements argument of
			// the reflection callbacks, where it widens the damage to adjacent lands.
			routine = GameController.CreateReflectionStatusEffect(this, this, OwnerSpiritController, TriggerTiming.After, targetLand, useElements);
			GameController.ExhaustCoroutine(routine);
			yield return GameController.StartCoroutine(routine);
		}

		private IEnumerable<DestroyPiecesJournalEntry> GetViableDestroyEntries(PowerTargetController originalTarget, GameAction action)
		{
			List<RuleActionJournalEntry> entriesUsedBefore = new List<RuleActionJournalEntry>();
			// When the action is itself a rule action or has no journal index, any rule action
			// qualifies; otherwise only rule actions logged before the action count. Entries are
			// kept only if at least one destroyed town, city or dahan was in the original target
			// land.
			return Journal.FindJournalEntriesSinceLastRuleAction((DestroyPiecesJournalEntry dpje) => true,
				    (RuleActionJournalEntry raje) => (action is RuleAction) || action.JournalIndex == null || Journal.GetJournalIndexOfEntry(raje) < action.JournalIndex, true, entriesUsedBefore).ToList()
				            .Where((DestroyPiecesJournalEntry djpe) => djpe.Destroys.Any((Tuple<Piece, Location> d) =>
					            (originalTarget != null && originalTarget is LandController && d.Item2 == (originalTarget as LandController).Land) &&
					            d.Item1.IsIslandPiece && ((d.Item1 as IslandPiece).IslandPieceType == IslandPieceType.Town || (d.Item1 as IslandPiece).IslandPieceType == IslandPieceType.City || (d.Item1 as IslandPiece).IslandPieceType == IslandPieceType.Dahan))).ToList();
		}

		public override bool CheckReflectionCriteria(BaseController source, ReflectionStatusEffectController sourceEffect, GameAction action, PowerTargetController originalTarget, bool useElements)
		{
			// Actions whose source chain already contains this effect are skipped, so the effect's
			// own damage cannot trigger it again.
			if (action.IsRuleAction && !action.FindTypeInSourceChain<StatusEffectController>().Contains(sourceEffect))
			{
				_viableDestroys = GetViableDestroyEntries(originalTarget, action).ToList();
				return _viableDestroys.Any();
			}
			return false;
		}

		public override IEnumerator PerformReflectionResponse(BaseController source, ReflectionStatusEffectController sourceEffect, GameAction action, PowerTargetController originalTarget, bool useElements)
		{
			LandController targetLand = originalTarget as LandController;
			// A single entry may also list pieces destroyed elsewhere, so only destroys in the
			// target land are kept.
			List<Tuple<Piece, Location>> lostPieces = _viableDestroys.SelectMany((DestroyPiecesJournalEntry dpje) => dpje.Destroys).Where((Tuple<Piece, Location> d) => d.Item2 == targetLand.Land).ToList();
			IEnumerable<BaseModel> sourceDiscriminators = _viableDestroys.Where((DestroyPiecesJournalEntry dpje) => dpje.SourceModel != null).Select((DestroyPiecesJournalEntry dpje) => dpje.SourceModel);
			// The sources of the destructions are passed on to DistributeDamage.
			List<BaseController> controllers = GameController.FindBaseControllers(sourceDiscriminators).Where((BaseController ds) => ds != null).ToList();

			// For example, two dahan and one town destroyed in the land give 3 damage.
			int numberOfDamage = lostPieces.Where((Tuple<Piece, Location> d) => d.Item1.IsIslandPiece &&
						((d.Item1 as IslandPiece).IsTown || (d.Item1 as IslandPiece).IsCity || (d.Item1 as IslandPiece).IsDahan)).Count();

			List<LandController> targetLands = new List<LandController>();
			targetLands.Add(targetLand);
			if (useElements)
				targetLands.AddRange(targetLand.GetAdjacentLands(this));


			IEnumerator routine = GameController.DistributeDamage(source, this.ToEnumerable(), numberOfDamage, null, (IslandPieceController ip) => ip.IsInvader && targetLands.Contains(ip.OwnerLandController), null, false, null, null, null, controllers, false);
			GameController.ExhaustCoroutine(routine);
			yield return GameController.StartCoroutine(routine);

			_viableDestroys = null;
		}
		public override bool? AskIfPreventsAutoRavage(List<LandController> landsToRavage)
		{
			IEnumerable<ReflectionStatusEffectController> statusEffects = GameController.StatusEffectControllers.Where((StatusEffectController se) => se is ReflectionStatusEffectController && se.SourceController == this).Cast<ReflectionStatusEffectController>();
			// Returns true if any land about to ravage is the target of one of this power's
			// reflection effects; otherwise the base answer applies.
			if (landsToRavage.Any((LandController l) => statusEffects.Any((ReflectionStatusEffectController se) => se.PowerTarget == l.Land)))
				return true;
			return base.AskIfPreventsAutoRavage(landsToRavage);
		}
	}
}
