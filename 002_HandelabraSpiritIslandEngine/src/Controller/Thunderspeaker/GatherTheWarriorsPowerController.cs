/*
 * Defines a power that, when at least one Animal is among the elements used, runs a Dahan gather
 * on the target land sized by the Air count and then a Dahan push sized by the Sun count. It joins
 * the power-speed ask list and adds a before-use trigger. Both treat the power as fast only in the
 * FastPower state with 4 or more Air. DoesPowerHaveRequiredElements first checks the spirit's
 * element counts taken with a null set, then the chosen set, and otherwise falls back to the base
 * rules.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.Thunderspeaker
{
    public class GatherTheWarriorsPowerController : PowerController
    {
        /// <summary>
        /// Registers for PowerSpeed asks, which AskForPowerSpeed below answers; this is skipped
        /// when there is no GameController.
        /// </summary>
        public GatherTheWarriorsPowerController(GameController gameController, BaseController owner, Power power) : base(gameController, owner, power)
        {
            if (this.GameController != null)
            {
                GameController.AddToAskList(AskType.PowerSpeed, this);
            }
        }

        public override void AddTriggers()
        {
            base.AddTriggers();
            // At high priority, before any UsePowerAction for which CheckIfPowerShouldBeFast
            // holds, runs ModifyPowers on the power being used.
            AddTrigger<UsePowerAction>(up => CheckIfPowerShouldBeFast(up), up => GameController.DoAction(GameController.ModifyPowers(this, new PowerController[] { up.PowerToUse }, false, true, null)), TriggerTiming.Before, TriggerPriority.High);
        }

        private bool CheckIfPowerShouldBeFast(UsePowerAction up)
        {
            // Counts Air from the elements supplied with this particular use, whereas
            // AskForPowerSpeed counts with a null set.
            var airPresent = OwnerSpiritController.GetNumberOfElements(ElementType.Air, up.ElementsInUse);
            return up.PowerToUse == this && airPresent >= 4 && GameController.StateController.IsStateType(StateType.FastPower);
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            // Both counts come from elementsInUse, so the gather and push follow what is spent on
            // this use; with no Animal nothing happens.
            var sunPresent = OwnerSpiritController.GetNumberOfElements(ElementType.Sun, elementsInUse);
            var airPresent = OwnerSpiritController.GetNumberOfElements(ElementType.Air, elementsInUse);

            if (OwnerSpiritController.GetNumberOfElements(ElementType.Animal, elementsInUse) >= 1)
            {
                var targetLand = target as LandController;
                if (airPresent > 0)
                {
                    // Example: 3 Air passes 0 and 3 to ActivateGather; with 0 Air this step is
                    // skipped.
                    var coroutine = GameController.ActivateGather(source, OwnerSpiritController, targetLand, ip => ip.IsDahan, 0, airPresent);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }

                if (sunPresent > 0)
                {
                    // Runs only after the gather coroutine has been awaited; for example, 2 Sun
                    // passes 0 and 2.
                    var coroutine = GameController.ActivatePush(source, OwnerSpiritController, targetLand, ip => ip.IsDahan, 0, sunPresent);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }
        }

        public override bool? AskForPowerSpeed(BaseController source, PowerController power)
        {
            // Answers only about this power and only when another source asks; a call that passes
            // this power as its source gets the base answer.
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
            var airPresent = OwnerSpiritController.GetNumberOfElements(ElementType.Air, null);
            var animalPresent = OwnerSpiritController.GetNumberOfElements(ElementType.Animal, null);
            // Outside FastPower, or without 4 Air and 1 Animal in the null-set counts, or with no
            // elementsInUse, the base rules decide.
            if (IsCurrentState(StateType.FastPower))
            {
                if (airPresent >= 4 && animalPresent >= 1)
                {
                    if (elementsInUse != null)
                    {
                        bool hasSpeed = true;
                        bool hasCost = true;
                        // A key missing from elementsInUse leaves its flag true. Example: {Air: 3,
                        // Animal: 1} makes hasSpeed whatever GetPowerSpeed returns, with hasCost
                        // true; {Air: 4, Animal: 0} returns false.
                        if(elementsInUse.ContainsKey(ElementType.Air) && elementsInUse[ElementType.Air] < 4)
                        {
                            hasSpeed = GameController.GetPowerSpeed(this, this);
                        }

                        if(elementsInUse.ContainsKey(ElementType.Animal) && elementsInUse[ElementType.Animal] < 1)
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
