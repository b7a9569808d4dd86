/*
 * Asks decision makers to pick one spirit from a set of SpiritControllers, with the selection
 * itself run by the base SelectionActivation. After the selection, an optional Response callback
 * receives this activation and can read SelectedSpirit. SelectSpiritReason picks the prompt text,
 * and AssociatedAmount lets the caller attach a number to each spirit. When a journal entry
 * exists, a PayEnergy selection always reports that it should be skipped, while other reasons
 * defer to the base.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class SelectSpiritActivation : SelectionActivation<SpiritController>
    {
        public IEnumerable<SpiritController> SpiritChoices
        {
            get
            {
                return Choices;
            }
        }
        public SpiritController SelectedSpirit
        {
            get
            {
                return Selected;
            }
        }
        /// <summary>
        /// Set only in the constructor, and used in ActivationString, ToFriendlyString and the
        /// journal skip check.
        /// </summary>
        public SelectSpiritReason SelectSpiritReason { get; private set; }
        /// <summary>
        /// Optional follow-up that runs after the selection and reads the outcome from
        /// SelectedSpirit on the activation it receives.
        /// </summary>
        public Func<SelectSpiritActivation, IEnumerator> Response { get; private set; }
        public Func<SpiritController, int?> AssociatedAmount { get; private set; }
        public override string ActivationString
        {
            get
            {
                // The middle segment is always empty, so the key has two dashes in a row. With no
                // suffix or decision makers in the key, two selections with the same choices and
                // reason produce the same string.
                return string.Format("SelectSpiritActivation-{0}--{1}-", SpiritChoices.Select(l => l.Identifier).ToCommaList(), SelectSpiritReason);
            }
        }

        public SelectSpiritActivation(GameController gameController, BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<SpiritController> choices, SelectSpiritReason reason, Func<SelectSpiritActivation, IEnumerator> response = null, bool isOptional = false, IEnumerable<PieceController> associatedPieces = null, Func<SpiritController, int?> associatedAmount = null)
            : base(gameController, source, decisionMakers, choices, false, isOptional, null, associatedPieces, 1, false, false)
        {
            SelectSpiritReason = reason;
            Response = response;
            AssociatedAmount = associatedAmount;
        }

        public override IEnumerator DoActivation()
        {
            IEnumerator selectionRoutine = base.DoActivation();
            GameController.ExhaustCoroutine(selectionRoutine);
            yield return GameController.StartCoroutine(selectionRoutine);

            // Response runs whenever it is set, and nothing here checks that a spirit was actually
            // selected.
            if (Response != null)
            {
                selectionRoutine = Response(this);
                GameController.ExhaustCoroutine(selectionRoutine);
                yield return GameController.StartCoroutine(selectionRoutine);
            }
        }

        public override string ToFriendlyString()
        {
            // Intro sentence
            string output = "";
            // Only PayEnergy and ForgetPowerOrDestroyPresence have prompts. Any other reason
            // returns a warning string without the choices or selection text.
            switch (SelectSpiritReason)
            {
                case SelectSpiritReason.PayEnergy:
                    output = "Select spirit to pay energy...";
                    break;
                case SelectSpiritReason.ForgetPowerOrDestroyPresence:
                    output = "Select spirit to forget a power or destroy a presence...";
                    break;
                default:
                    return string.Format("WARNING: Incoming {0} has unhandled {1}: {2}",
                        nameof(SelectSpiritActivation),
                        nameof(SelectSpiritReason),
                        SelectSpiritReason);
            }

            // Choices
            output += $" [Choices: {Choices.Select(c => c.Title).ToCommaList()}]";

            // Selection
            if (HasSelectionBeenMade)
            {
                // A selection can be made with Selected still null, which prints as "nothing".
                string selectionString = Selected != null ? Selected.Title : "nothing";
                output += $" [Selected: {selectionString}]";
            }

            return output;
        }


        /// <summary>
        /// Returns the delegate's result, which may itself be null, or null when no delegate was
        /// supplied.
        /// </summary>
        public int? GetAssociatedAmount(SpiritController spirit)
        {
            if(AssociatedAmount != null)
            {
                return AssociatedAmount(spirit);
            }

            return null;
        }

        public override bool ShouldSkipIfUseActivationJournalEntryExists(UseActivationJournalEntry entry)
        {
            // For PayEnergy the answer is true whatever the entry holds, and every other reason
            // uses the base rule.
            if (SelectSpiritReason == SelectSpiritReason.PayEnergy) return true;

            return base.ShouldSkipIfUseActivationJournalEntryExists(entry);
        }
    }
}
