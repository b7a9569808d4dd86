/*
 * Defines a power that, with at least 2 Sun and 1 Fire among the elements used, has pieces
 * selected and destroyed in the target land: one Town per two Dahan there. With 4 Sun and 3 Fire
 * it also destroys one City per three Dahan. Speed works as in the other Thunderspeaker power: the
 * ask list and a before-use trigger treat it as fast in the FastPower state with 4 or more Air.
 * DoesPowerHaveRequiredElements checks Sun, Fire and Air counts taken with a null set, then the
 * chosen set, and otherwise defers to the base rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.Thunderspeaker
{
    public class LeadTheFuriousAssaultPowerController : PowerController
    {
        public LeadTheFuriousAssaultPowerController(GameController gameController, BaseController owner, Power power) : base(gameController, owner, power)
        {
            // Registers for PowerSpeed asks answered by AskForPowerSpeed; this is skipped when
            // GameController is null.
            if (this.GameController != null)
            {
                GameController.AddToAskList(AskType.PowerSpeed, this);
            }
        }

        public override void AddTriggers()
        {
            base.AddTriggers();
            // Before this power is used with 4 or more Air in its elements during FastPower, runs
            // ModifyPowers on it at high priority.
            AddTrigger<UsePowerAction>(up => CheckIfPowerShouldBeFast(up), up => GameController.DoAction(GameController.ModifyPowers(this, new PowerController[] { up.PowerToUse }, false, true, null)), TriggerTiming.Before, TriggerPriority.High);
        }

        private bool CheckIfPowerShouldBeFast(UsePowerAction up)
        {
            var airPresent = OwnerSpiritController.GetNumberOfElements(ElementType.Air, up.ElementsInUse);
            // Air here comes from the elements of this use, not from the null-set count that
            // AskForPowerSpeed uses.
            return up.PowerToUse == this && airPresent >= 4 && GameController.StateController.IsStateType(StateType.FastPower);
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var sunPresent = OwnerSpiritController.GetNumberOfElements(ElementType.Sun, elementsInUse);
            var firePresent = OwnerSpiritController.GetNumberOfElements(ElementType.Fire, elementsInUse);

            // Both thresholds read elementsInUse; below 2 Sun or 1 Fire the power does nothing at
            // all.
            if (sunPresent >= 2 && firePresent >= 1)
            {
                var targetLand = target as LandController;
                // Integer division: 5 Dahan gives 2 Towns, while 1 Dahan gives 0 and skips the
                // selection.
                int towns = targetLand.NumberOfDahan / 2;
                if (towns > 0)
                {
                    // The selection runs only when HasInvaders(null, true) holds; only Towns in
                    // this land can be picked, up to the computed count.
                    if (targetLand.HasInvaders(null, true))
                    {
                        var coroutine = GameController.SelectPiecesAndDoAction(source, p => targetLand.Towns.Contains(p), (bc, p) => GameController.DoAction(GameController.DestroyPiece(bc, p)), SelectPieceReason.DestroyPiece, numberOfPieces: towns, criteriaDescription: "{Town}");
                        GameController.ExhaustCoroutine(coroutine);
                        yield return GameController.StartCoroutine(coroutine);
                    }
                }


                // Nested inside the first tier and checked after the Town step, so 4 Sun with 2
                // Fire destroys Towns but no Cities.
                if (sunPresent >= 4 && firePresent >= 3)
                {
                    // Dahan are counted again here: 5 Dahan gives 1 City, and 2 Dahan gives 0,
                    // which skips the step.
                    int cities = targetLand.NumberOfDahan / 3;
                    if (cities > 0)
                    {
                        // Only Cities in this land can be picked, and only when HasInvaders(null,
                        // null, true) holds.
                        if (targetLand.HasInvaders(null, null, true))
                        {
                            var coroutine = GameController.SelectPiecesAndDoAction(source, p => targetLand.Cities.Contains(p), (bc, p) => GameController.DoAction(GameController.DestroyPiece(bc, p)), SelectPieceReason.DestroyPiece, numberOfPieces: cities, criteriaDescription: "{City}");
                            GameController.ExhaustCoroutine(coroutine);
                            yield return GameController.StartCoroutine(coroutine);
                        }
                    }
                }
                
            }
        }

        public override bool? AskForPowerSpeed(BaseController source, PowerController power)
        {
            // Answers only for this power and only when another source asks; a call with this
            // power as source gets the base answer.
            if(source != this && power == this)
            {
                var airPresent = OwnerSpiritController.GetNumberOfElements(ElementType.Air, null);
                if (airPresent >= 4 && GameController.StateController.IsStateType(StateType.FastPower))
                {
                    return true;
                }
            }

            return base.AskForPowerSpeed(source, power);
        }

        public override bool DoesPowerHaveRequiredElements(PowerTargetController target, Dictionary<ElementType, int> elementsInUse = null)
        {
            var sunPresent = OwnerSpiritController.GetNumberOfElements(ElementType.Sun, null);
            var firePresent = OwnerSpiritController.GetNumberOfElements(ElementType.Fire, null);
            var airPresent = OwnerSpiritController.GetNumberOfElements(ElementType.Air, null);
            // All three null-set totals must be met in FastPower before the chosen set is checked;
            // otherwise, or with no elementsInUse, the base rules decide.
            if (IsCurrentState(StateType.FastPower))
            {
                if (sunPresent >= 2 && firePresent >= 1 && airPresent >= 4)
                {
                    if (elementsInUse != null)
                    {
                        bool hasSpeed = true;
                        bool hasCost = true;
                        if(elementsInUse.ContainsKey(ElementType.Air) && elementsInUse[ElementType.Air] < 4)
                        {
                            hasSpeed = GameController.GetPowerSpeed(this, this);
                        }

                        // && binds tighter than ||, so either a Sun entry under 2 or a Fire entry
                        // under 1 fails the cost. Example: {Sun: 1, Fire: 2, Air: 4} returns
                        // false; {Sun: 2, Fire: 1, Air: 3} returns whatever GetPowerSpeed gives.
                        if(elementsInUse.ContainsKey(ElementType.Sun) && elementsInUse[ElementType.Sun] < 2 || elementsInUse.ContainsKey(ElementType.Fire) && elementsInUse[ElementType.Fire] < 1)
                        {
                            hasCost = false;
                        }
                        return hasSpeed && hasCost;
                    }
                }
            }
            return base.DoesPowerHaveRequiredElements(target, elementsInUse);
        }
    }
}
