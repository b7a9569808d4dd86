/*
 * Has a spirit use a power on a target with a given set of elements. The power is marked as
 * resolving while its coroutine runs, and a journal entry is recorded afterwards. A non-null
 * repeat source marks the use as a repeat and is passed to the journal. A save is requested after
 * every use.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class UsePowerAction : SpiritAction
    {
        /// <summary>
        /// Reports the power's model as this action's model.
        /// </summary>
        public override BaseModel BaseModel => PowerToUse.Power;

        public SpiritController SpiritUsingPower { get; private set; }

        public PowerController PowerToUse { get; private set; }

        public PowerTargetController PowerTarget { get; private set; }

        /// <summary>
        /// Null when the source controller is not a UsePowerActivation.
        /// </summary>
        public UsePowerActivation UsePowerActivation => SourceController as UsePowerActivation;

		public Dictionary<ElementType, int> ElementsInUse { get; private set; }

		public BaseModel RepeatSource { get; private set; }

		public bool IsBeingRepeated => RepeatSource != null;

		public UsePowerAction(GameController gameController, BaseController source, SpiritController spirit, PowerController power, PowerTargetController powerTarget, Dictionary<ElementType, int> elementsInUse, BaseModel repeatSource) : base(gameController, source)
        {
            SpiritUsingPower = spirit;
            PowerToUse = power;
            PowerTarget = powerTarget;
            ElementsInUse = elementsInUse;
            RepeatSource = repeatSource;
        }

        public override IEnumerator DoActionCoroutine()
        {
            // The flag is cleared only after the power's coroutine has finished, so code running
            // during the power sees it as resolving.
            PowerToUse.SetIsResolving(true);
            var usePowerCoroutine = PowerToUse.UsePower(this, PowerTarget, ElementsInUse);
            GameController.ExhaustCoroutine(usePowerCoroutine);
            yield return GameController.StartCoroutine(usePowerCoroutine);
            PowerToUse.SetIsResolving(false);

            JournalIndex = Journal.RecordUsePowerJournalEntry(SpiritUsingPower.Spirit, PowerToUse.Power, RepeatSource);
        }

        public override bool ShouldSaveAfterAction()
        {
            return true;
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            var use = pastTense ? "used" : "uses";

            return $"{SpiritUsingPower.Title} {use} {PowerToUse.Title} on {PowerTarget.Title}.";
        }

        public override string ToString()
        {
            // Null-conditional access lets this print even when the power or the target is
            // missing.
            return $"[{GetType().Name}: Source: {SourceString}, PowerToUse:{PowerToUse?.Identifier}, PowerTarget: {PowerTarget?.Identifier}]";
        }
    }
}
