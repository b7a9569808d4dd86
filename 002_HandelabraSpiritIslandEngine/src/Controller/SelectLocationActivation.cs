/*
 * Asks decision makers to pick one location from a set of LocationControllers, with the selection
 * itself run by the base SelectionActivation. After the selection, an optional Response callback
 * receives this activation and can read SelectedLocation. SelectLocationReason picks the prompt
 * text and is part of ActivationString. AssociatedAmount lets the caller attach a number to each
 * location, which is read through GetAssociatedAmount. A UseActivationJournalEntry can restore the
 * choice either by a stored location or by a selection index.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class SelectLocationActivation : SelectionActivation<LocationController>
    {
        public IEnumerable<LocationController> LocationChoices
        {
            get
            {
                return Choices;
            }
        }
        public LocationController SelectedLocation
        {
            get
            {
                return Selected;
            }
        }
        /// <summary>
        /// Set only in the constructor, and it drives both the ActivationString key and the intro
        /// text in ToFriendlyString.
        /// </summary>
        public SelectLocationReason SelectLocationReason { get; private set; }
        /// <summary>
        /// Optional follow-up that runs after the selection. It receives the activation itself, so
        /// it reads the outcome from SelectedLocation.
        /// </summary>
        public Func<SelectLocationActivation, IEnumerator> Response { get; private set; }
        /// <summary>
        /// Optional per-location number. When it is absent, GetAssociatedAmount returns null for
        /// every location.
        /// </summary>
        public Func<LocationController, int?> AssociatedAmount { get; private set; }

        public override string ActivationString
        {
            get
            {
                // The suffix comes first in the key, so callers can tell apart otherwise identical
                // selections by passing different suffixes. The default empty suffix gives
                // "SelectLocation--…". A null DecisionMakers or LocationChoices yields an empty
                // segment.
                return string.Format("SelectLocation-{0}-{1}-{2}-{3}", _instanceIdentifierSuffix, DecisionMakers?.Select(d => d.Identifier).ToCommaList(), SelectLocationReason, LocationChoices?.Select(l => l.Identifier).ToCommaList());
            }
        }

        public override bool ShouldConfigureWithUseActivationJournalEntry
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Fixed at construction and used only in ActivationString.
        /// </summary>
        private string _instanceIdentifierSuffix { get; set; }

        public override bool DoesAffectIsland
        {
            get
            {
                // True as soon as one choice IsLand. A set containing no land reports false.
                return LocationChoices.Where(l => l.IsLand).Any();
            }
        }

        public SelectLocationActivation(GameController gameController, BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<LocationController> choices, SelectLocationReason reason, Func<SelectLocationActivation, IEnumerator> response = null, bool isOptional = false, IEnumerable<PieceController> associatedPieces = null, Func<LocationController, int?> associatedAmount = null, bool skipToAutoResolve = false, string instanceIdentifierSuffix = "")
            : base(gameController, source, decisionMakers, choices, false, isOptional, null, associatedPieces, 1, skipToAutoResolve, false)
        {
            // The base constructor has already stored the choices; these fields only add reason,
            // callback, amount and key suffix.
            SelectLocationReason = reason;
            Response = response;
            AssociatedAmount = associatedAmount;
            _instanceIdentifierSuffix = instanceIdentifierSuffix;
        }

        public override IEnumerator DoActivation()
        {
            IEnumerator selectionRoutine = base.DoActivation();
            GameController.ExhaustCoroutine(selectionRoutine);
            yield return GameController.StartCoroutine(selectionRoutine);

            // Response runs whenever it is set, and nothing here checks that a location was
            // actually selected.
            if (Response != null)
            {
                // The same variable is reused for the callback's coroutine, which is also
                // exhausted before it is started.
                selectionRoutine = Response(this);
                GameController.ExhaustCoroutine(selectionRoutine);
                yield return GameController.StartCoroutine(selectionRoutine);
            }
        }

        public override string ToFriendlyString()
        {
            // Intro sentence
            string output = "";
            // Each handled reason sets a fixed intro sentence. An unhandled reason returns a
            // warning string at once, without the choices or selection text.
            switch (SelectLocationReason)
            {
                case SelectLocationReason.PowerDeckToDrawFrom:
                    output = "Select which power deck to draw from...";
                    break;
                case SelectLocationReason.CascadingBlight:
                    output = "Select which land blight will cascade into...";
                    break;
                case SelectLocationReason.AddingPresence:
                    output = "Select which land to add presence to...";
                    break;
                case SelectLocationReason.RemovingInvaders:
                    output = "Select which land to remove invaders from...";
                    break;
                case SelectLocationReason.PerformPower:
                    output = "Select which land to perform power in...";
                    break;
                case SelectLocationReason.Push:
                    output = "Select which land to push pieces from...";
                    break;
                case SelectLocationReason.MovePieceToLand:
                    output = "Select which land to move piece to...";
                    break;
                case SelectLocationReason.DealDamage:
                    output = "Select the land in which damage will be dealt...";
                    break;
                case SelectLocationReason.SelectEffect:
                    output = "Select a land in which something will happen...";
                    break;
                case SelectLocationReason.Gather:
                    output = "Select a land in which to gather pieces...";
                    break;
                case SelectLocationReason.PushOrGather:
                    output = "Select a land within which to push or gather...";
                    break;
                case SelectLocationReason.AddingTown:
                    output = "Select a land within which to add a town...";
                    break;
                case SelectLocationReason.BuildingInLand:
                    output = "Select land to build in...";
                    break;
                case SelectLocationReason.AddingExplorer:
                    output = "Select land in which to add an explorer...";
                    break;
                case SelectLocationReason.RemoveBlight:
                    output = "Select land to remove blight from...";
                    break;
                case SelectLocationReason.RavageLand:
                    output = "Select land to ravage in...";
                    break;
                case SelectLocationReason.GatherAndDamage:
                    output = "Select which land to gather pieces and deal damage...";
                    break;
                case SelectLocationReason.DestroyPresenceAndPush:
                    output = "Select which land to destroy presence and push pieces...";
                    break;
                case SelectLocationReason.MovePresence:
                    output = "Select which land to move presence into...";
                    break;
                case SelectLocationReason.InnerLand:
                    output = "Select a land to become an Inner land...";
                    break;
                case SelectLocationReason.ReplacingInvaders:
                    output = "Select invaders to replace...";
                    break;
                case SelectLocationReason.MovePieceToLegalPosition:
                    output = "Select a legal position to move piece into...";
                    break;
                default:
                    return string.Format("WARNING: Incoming {0} has unhandled {1}: {2}",
                        nameof(SelectLocationActivation),
                        nameof(SelectLocationReason),
                        SelectLocationReason);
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
        public int? GetAssociatedAmount(LocationController location)
        {
            if(AssociatedAmount != null)
            {
                return AssociatedAmount(location);
            }

            return null;
        }

        public override void ConfigureWithUseActivationJournalEntry(UseActivationJournalEntry entry)
        {
            // Base configuration runs first, then the selection is restored.
            base.ConfigureWithUseActivationJournalEntry(entry);

            // A stored location wins over a selection index. It is looked up with
            // FindLocationController and marked as selected directly, while an index goes through
            // the base GiveInfo. An entry with neither gets only the base configuration.
            if (entry.Location != null)
            {
                Selected = FindLocationController(entry.Location);
                HasSelectionBeenMade = true;
            }
            else if (entry.SelectionIndex.HasValue)
            {
                GiveInfo(entry.SelectionIndex.Value);
            }
        }
    }
}
