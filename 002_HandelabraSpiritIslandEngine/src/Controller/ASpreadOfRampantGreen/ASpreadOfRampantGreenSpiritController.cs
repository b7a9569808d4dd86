/*
 * Provides the card powers and the spirit controller for A Spread of Rampant Green. Each power's
 * UsePower treats its target as a land and reads element counts from the owning spirit. It then
 * runs engine actions as coroutines, passing each to ExhaustCoroutine before yielding it through
 * StartCoroutine. The spirit controller places starting presence in Setup and lets growth add
 * presence from out of game. It also registers triggers so that a Ravage or Build in a land with
 * its sacred site can be cancelled by destroying a presence there, and so that growth placements
 * from out of game cost energy while the blight card is flipped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.Engine.Controller.ASpreadOfRampantGreen
{
	//StemTheFlowOfFreshWaterController

	public class StemTheFlowOfFreshWaterPowerController : PowerController
	{
		public StemTheFlowOfFreshWaterPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power)
			: base(gameController, powerOwner, power)
		{
		}

		public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
		{
			LandController landUsingPower = target as LandController;
            // Mountain or sands lands take 1 damage through a single DealDamage action; every
            // other land has the same 1 damage handed out through DistributeDamage. In both
            // branches the filter limits damage to town and city pieces.
            if (landUsingPower.IsMountain || landUsingPower.IsSands)
            {
				DealDamageAction action = GameController.DealDamage(source, this, landUsingPower, 1, (IslandPieceController t) => t.IsTown || t.IsCity);
				IEnumerator coroutine = GameController.DoAction(action);
				GameController.ExhaustCoroutine(coroutine);
				yield return GameController.StartCoroutine(coroutine);
			}
            else
            {
				// This power is wrapped as a one-item sequence because DistributeDamage takes a
				// collection of damage sources.
				IEnumerator invaderCoroutine3 = GameController.DistributeDamage(source, this.ToEnumerable<StemTheFlowOfFreshWaterPowerController>(), 1, landUsingPower, (IslandPieceController t) => t.IsTown || t.IsCity);
				GameController.ExhaustCoroutine(invaderCoroutine3);
				yield return GameController.StartCoroutine(invaderCoroutine3);
			}
		}
	}

	//CreepersTearIntoMortarController

	public class CreepersTearIntoMortarPowerController : PowerController
	{
		public CreepersTearIntoMortarPowerController(GameController gameController, BaseController owner, Handelabra.SpiritIsland.Engine.Model.Power power)
			: base(gameController, owner, power)
		{
		}

		public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
		{
			LandController landUsingPower = target as LandController;
			// Counts come from GetNumberOfElements with the elements in use, so they can differ
			// from what the spirit's board alone shows.
			int moon = OwnerSpiritController.GetNumberOfElements(ElementType.Moon, elementsInUse);
            int plant = OwnerSpiritController.GetNumberOfElements(ElementType.Plant, elementsInUse);

			// Below Moon 1 and Plant 2 the power does nothing at all, repeats included.
			if (moon >= 1 && plant >= 2)
            {
				IEnumerator invaderCoroutine = GameController.DistributeDamage(source, this.ToEnumerable<CreepersTearIntoMortarPowerController>(), 1, landUsingPower, (IslandPieceController ip) => ip.IsTown || ip.IsCity);
				GameController.ExhaustCoroutine(invaderCoroutine);
				yield return GameController.StartCoroutine(invaderCoroutine);

				//Then if you have at least Moon 2 & Plant 3, this Spirit Power repeats.
				if (moon >= 2 && plant >= 3)
				{
					// The repeat effect is created only when the power's RepeatList is empty, so a
					// use made while repeats are listed adds no further repeats. For example, Moon
					// 3 and Plant 4 set repeats to 2, while Moon 2 and Plant 3 leave it at 1.
					if (!Power.RepeatList.Any())
                    {
						int repeats = 1;
						//Then if you have at least Moon 3 & Plant 4, this Power repeats 1 extra time (2 total).
						if (moon >= 3 && plant >= 4)
                        {
							repeats = 2;
                        }
						// The computed repeat count goes into a status effect tied to this power
						// and its owning spirit, so the engine runs the later uses rather than
						// this method.
						invaderCoroutine = GameController.CreateRepeatPowerStatusEffect(this, OwnerSpiritController, repeats, false, null, Power, false, null, true);
						GameController.ExhaustCoroutine(invaderCoroutine);
						yield return GameController.StartCoroutine(invaderCoroutine);
					}
				}
			}
		}
	}

	//AllEnvelopingGreenController

	public class AllEnvelopingGreenPowerController : PowerController
	{
		public AllEnvelopingGreenPowerController(GameController gameController, BaseController owner, Handelabra.SpiritIsland.Engine.Model.Power power)
			: base(gameController, owner, power)
		{
		}

		public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
		{
			LandController targetLand = target as LandController;
			int water = OwnerSpiritController.GetNumberOfElements(ElementType.Water, elementsInUse);
			int earth = OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse);
			// Earth is only checked for the blight-removal tier.
			int plant = OwnerSpiritController.GetNumberOfElements(ElementType.Plant, elementsInUse);

			// Defend 2 (Plant 3)
			// (Plant 4: Defend 4)
			if (water >= 1 && plant >= 3)
            {
				// Defend needs Water 1 as well as Plant 3. Water 2 with Plant 4 gives 4, while
				// Water 1 with Plant 5 still gives 2.
				int defend = 2;
				if (water >= 2 && plant >= 4)
                {
					defend = 4;
				}
				DefendAction defendAction = GameController.DefendLand(source, targetLand, defend);
				IEnumerator coroutine = GameController.DoAction(defendAction);
				GameController.ExhaustCoroutine(coroutine);
				yield return GameController.StartCoroutine(coroutine);
                // The blight removal sits inside the defend branch, so it needs that tier too,
                // which Water 3, Earth 1 and Plant 5 already meet. It runs after the defend
                // action.
                if (water >= 3 && earth >= 1 && plant >=5)
                {
					RemoveBlightAction removeBlight = GameController.RemoveBlight(source, targetLand, 1);
					coroutine = GameController.DoAction(removeBlight);
					GameController.ExhaustCoroutine(coroutine);
					yield return GameController.StartCoroutine(coroutine);
				}
            }
		}
	}

	//ASpreadOfRampantGreenController

	public class ASpreadOfRampantGreenSpiritController : SpiritController
	{
		public ASpreadOfRampantGreenSpiritController(GameController gameController, Spirit spirit) : base(gameController, spirit)
		{

		}

        public override IEnumerator Setup()
        {
			// The first presence goes to the highest-numbered wetland on the starting island
			// board, taken as one piece from the out-of-game pool.
			LandController firstWetland = FindHighestNumberedLandOnBoard(LandType.Wetland, StartingIslandBoardController);

			GameAction action = GameController.MovePresence(this, OutOfGame.AllPresenceControllers.Take(1), firstWetland, false);
			IEnumerator coroutine = GameController.DoAction(action);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);

			// Candidate jungles are limited to the starting board and to lands without Dahan.
			IEnumerable<LandController> jungles = FindLandControllers((LandController l) => StartingIslandBoardController.HasLandController(l) && l.LandType == LandType.Jungle && !l.Dahan.Any());
			// With exactly one candidate the presence is placed straight away; any other count
			// goes through a player selection of up to one land. That selection is routed through
			// AddOrExecuteStartOfGameCoroutine.
			if (jungles.Count() == 1)
            {
				action = GameController.MovePresence(this, OutOfGame.AllPresenceControllers.Take(1), jungles.First(), false);
				coroutine = GameController.DoAction(action);
				GameController.ExhaustCoroutine(coroutine);
				yield return GameController.StartCoroutine(coroutine);

			} else
            {
				coroutine = GameController.SelectLocationsAndDoAction(this, (l) => jungles.Contains(l), (bc, lc) => GameController.DoAction(GameController.MovePresence(bc, OutOfGame.AllPresenceControllers.Take(1), lc, false)), SelectLocationReason.AddingPresence, null, 1, null, false, true, null, false, false, null, "jungles");
				IEnumerator startOfGameCoroutine = GameController.AddOrExecuteStartOfGameCoroutine(coroutine);
				GameController.ExhaustCoroutine(startOfGameCoroutine);
				yield return GameController.StartCoroutine(startOfGameCoroutine);
			}
		}

        public override IEnumerable<PresenceController> GetAddablePresence(MovePresenceActivation mp)
        {
            // Growth sources may also add any out-of-game presence, but not when the blight card
            // is flipped and energy is 0.
            List<PresenceController> output = base.GetAddablePresence(mp).ToList();

            if (mp.SourceController is GrowthOptionController)
            {
                if (!BlightCardController.IsFlipped || Energy > 0)
                    output.AddRange(OutOfGame.AllPresenceControllers);
            }

            return output;
        }

        /// <summary>
        /// This is true only for a presence move started by a growth option while the blight card
        /// is flipped, with at least one piece coming from out of game.
        /// </summary>
        private bool IsMovePresenceActionFromGrow(MovePresenceAction mp)
        {
            if (mp.SourceController is MovePresenceActivation)
            {
                MovePresenceActivation mpActivation = mp.SourceController as MovePresenceActivation;
                if (mpActivation != null && mpActivation.SourceController is GrowthOptionController)
                    return GameController.BlightCardController.IsFlipped && mp.PieceOrigins.Any((LocationController l) => l == OutOfGame);
            }

            return false;
        }

		public override void AddTriggers()
		{
			base.AddTriggers();
			if (GameController != null)
			{
				// Each trigger ignores actions whose source chain already contains this spirit. It
				// also skips lands without this spirit's sacred site and actions a status effect
				// already prevents.
				GameController.AddTrigger<RavageAction>(this, (RavageAction r) =>
					!r.SourceChain.Contains(this)
					&& GameController.DoesLandContainSacredSiteOfSpirit(r.LandTargetForInvaderAction, this)
					&& !GameController.DoAnyStatusEffectsPreventInvaderAction(r, CancelActionType.Ravage, StateType.Ravage),
					(RavageAction r) => PreventInvaderActionResponse(r), TriggerTiming.Before);

				GameController.AddTrigger<BuildAction>(this, (BuildAction b) =>
					!b.SourceChain.Contains(this)
					&& GameController.DoesLandContainSacredSiteOfSpirit(b.LandTargetForInvaderAction, this)
					&& !GameController.DoAnyStatusEffectsPreventInvaderAction(b, CancelActionType.Build, StateType.Build),
					(BuildAction r) => PreventInvaderActionResponse(r), TriggerTiming.Before);

				//Grow Action: if Blight Card is flipped and a presence comes from Grow, pay 1 energy per presence
				GameController.AddTrigger<MovePresenceAction>(this, (MovePresenceAction mp) => IsMovePresenceActionFromGrow(mp),
					(MovePresenceAction mp) => GameController.DoAction(GameController.PayEnergy(this, this, mp.PieceOrigins.Where((LocationController l) => l == OutOfGame).Count())),
                    TriggerTiming.After);

			}
		}

		/// <summary>
		/// The player is offered one of this spirit's presence in the invader action's land to
		/// destroy. The selection reason depends on whether the action is a Build or a Ravage.
		/// </summary>
		private IEnumerator PreventInvaderActionResponse(InvaderAction invaderAction)
		{
			// The selection results are collected here so the step below can tell whether a
			// presence was actually destroyed.
			List<SelectPieceActivation> storedResults = new List<SelectPieceActivation>();
			IEnumerator coroutine = GameController.SelectAndDestroyPresence(this, this,
				(PresenceController pc) => pc.OwnerLocationController == invaderAction.LandTargetForInvaderAction,
				true, invaderAction is BuildAction ? SelectPieceReason.DestroyToPreventBuild : SelectPieceReason.DestroyToPreventRavage, storedResults);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);

			// The invader action is cancelled only if a piece was selected; declining lets the
			// Ravage or Build go ahead.
			if (DidSelectPiece(storedResults))
			{
				CancelAction cancelActionTrigger = GameController.CancelAction(this, invaderAction);
				coroutine = GameController.DoAction(cancelActionTrigger);
				GameController.ExhaustCoroutine(coroutine);
				yield return GameController.StartCoroutine(coroutine);
			}
		}
	}
}
