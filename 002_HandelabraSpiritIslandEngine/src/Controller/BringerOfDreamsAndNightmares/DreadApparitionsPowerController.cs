/*
 * Applies a reflection status effect to the targeted land and then generates 1 fear there. The
 * status effect is created before the fear, so fear from this same power can be checked against
 * it. CheckReflectionCriteria decides which fear actions qualify. PerformReflectionResponse
 * defends the land by the fear amount of a qualifying action.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.BringerOfDreamsAndNightmares
{
    public class DreadApparitionsPowerController : PowerController
    {
        public DreadApparitionsPowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = target as LandController;

            // Apply a status effect:
            // "Whenever a Power would generate Fear on this Land this turn,
            // Defend 1 for each Fear generated."
            IEnumerator applyRoutine = GameController.CreateReflectionStatusEffect(
                this,
                this,
                OwnerSpiritController,
                TriggerTiming.After,
                targetLand);
            GameController.ExhaustCoroutine(applyRoutine);
            yield return GameController.StartCoroutine(applyRoutine);

            // Add 1 fear:
            applyRoutine = GameController.GenerateFear(source, 1, targetLand);
            GameController.ExhaustCoroutine(applyRoutine);
            yield return GameController.StartCoroutine(applyRoutine);
        }

		public override bool CheckReflectionCriteria(BaseController source, ReflectionStatusEffectController sourceEffect, GameAction action, PowerTargetController originalTarget, bool useElements)
		{
			if (originalTarget != null && originalTarget is LandController && action is AdjustFearGeneratedAction)
			{
				AdjustFearGeneratedAction fearAct = action as AdjustFearGeneratedAction;
				// A qualifying action does not come from destroying towns or cities, carries a
				// positive amount, and names the same Land as the original target; the lands are
				// compared by their Land values, not by controller references.
				if (!fearAct.IsFromDestroyingTownsOrCities &&
					fearAct.AmountOfFearBeingGenerated > 0 &&
					fearAct.LandGeneratingFear != null && fearAct.LandGeneratingFear.Land == ((LandController)originalTarget).Land)
				{
					// The fear must also come from a power, either through the use-power action's
					// power or through a source power controller.
					if (action.SourceUsePowerAction?.PowerToUse != null || action.SourcePowerController != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		public override IEnumerator PerformReflectionResponse(BaseController source, ReflectionStatusEffectController sourceEffect, GameAction action, PowerTargetController originalTarget, bool useElements)
		{
			LandController targetedLand = originalTarget as LandController;
			AdjustFearGeneratedAction fearAct = action as AdjustFearGeneratedAction;
			// Defend equals the fear carried by the action, so 2 fear generated in the land gives
			// Defend 2.
			int fearAmt = fearAct.AmountOfFearBeingGenerated;
			DefendAction defAct = GameController.DefendLand(source, targetedLand, fearAmt);
			IEnumerator resultRoutine = GameController.DoAction(defAct);
			GameController.ExhaustCoroutine(resultRoutine);
			yield return GameController.StartCoroutine(resultRoutine);
		}
    }
}
