using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Base for one-item choices; subclasses run the effect after this DoActivation records the
    /// choice and counts down uses.
    /// </summary>
    public abstract class SelectionActivation<T> : Activation, ISelectionActivation where T : BaseController
    {
        /// <summary>
        /// The entities the player can select from.
        /// </summary>
        protected IEnumerable<T> Choices { get; private set; }

        /// <summary>
        /// The selection made by the player from her choices.
        /// </summary>
        protected T Selected { get; set; }

        /// <summary>
        /// The index of the currently selected element.
        /// </summary>
        private int? SelectedIndex
        {
            get
            {
                // Null when nothing was chosen or the chosen item is no longer among Choices, so
                // the journal records no index.
                if (Selected != null && Choices.Contains(Selected))
                {
                    return Choices.IndexOf(Selected);
                }
                return null;
            }
        }

        /// <summary>
        /// Cards which are not currently selected by this SelectionActivation
        /// </summary>
        protected IEnumerable<T> Unselected
        {
            get
            {
                // Compares by reference; with nothing selected every choice is returned.
                return Choices.Where((T c) => c != Selected);
            }
        }

        public bool HasSelectionBeenMade { get; protected set; }

        /// <summary>
        /// The amount of the (thing) chosen for use in this activation.
        /// Example: How much to heal or much damage to deal.
        /// </summary>
        public int? Amount { get; private set; }

        /// <summary>
        /// Piece controllers witch may or may not be associated with this SelectionActivation.
        /// </summary>
        public IEnumerable<PieceController> AssociatedPieces { get; private set; }

        public int NumberOfChoices => GetChoices().Count();

        public override bool HasViewGivenInfo => HasSelectionBeenMade;

        public override bool DoesRequireViewToCallGiveInfo
        {
            get
            {
                // With no choices there is nothing to ask the player, so the view is not asked for
                // information.
                return !ShouldAutoResolve() && NumberOfChoices != 0;
            }
        }

        /// <summary>
        /// The number of times this activation has been used to DoActivation.
        /// </summary>
        public int NumberOfUses { get; private set; }

        public override bool CanAutoResolve => true;

        public SelectionActivation(GameController gameController, BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<T> choices, bool isExclusive, bool isOptional, int? amount, IEnumerable<PieceController> associatedPieces = null, int numberOfUses = 1, bool skipToAutoResolve = false, bool isGrowthIcon = false) : base(gameController, source, decisionMakers, false, isExclusive, isOptional, isGrowthIcon, skipToAutoResolve)
        {
            Choices = choices;
            Amount = amount;
            AssociatedPieces = associatedPieces;
            NumberOfUses = numberOfUses;
        }

        public void GiveInfo(T selected)
        {
            // Set the selected card if it was a valid choice
            if (Equals(GetChoices().Contains(selected), true))
            {
                Selected = selected;
                HasSelectionBeenMade = true;
            }
            // Or we somehow ended up with a valid null selection
            else if (IsOptional && selected == null)
            {
                HasSelectionBeenMade = true;
            }
            // Else, the selection that was made was invalid
            else
            {
                HasSelectionBeenMade = false;
                Selected = null;
                string selectedString = selected == null ? "NULL" : selected.Identifier;
                Log.Warning($"View called {GetType().Name}'s GiveInfo() with an invalid choice. It selected \"{selectedString}\" out of the choices of [{Choices.Select((T c) => c.Identifier).ToCommaList()}].");
            }
        }

        public void GiveInfo(int selectByIndex)
        {
            // Sometimes our Activation can have a dynamic set of choices, so don't
            // cache Choices like we do with Activation.NonPassActions
            List<T> choicesList = GetChoices().ToList();
            // Negative indexes below -1 pass this check and fail inside ElementAt.
            if (selectByIndex <= choicesList.Count() - 1)
            {
                // -1 means no choice; on a mandatory activation it reaches ElementAt and throws.
                if (IsOptional && selectByIndex == -1)
                {
                    // If this activation was optional, and it's forcing an auto resolve to -1
                    // due to not having any choices to choose from, split off the ActivationSkip entirely.
                    // Can't rely on DoActivationSkip to handle this, since that will never be entered
                    // into due to the SkipToAutoResolve flag.
                    if (SkipToAutoResolve)
                    {
                        AutoResolve();
                    }
                    else
                    {
                        Selected = null;
                    }
                }
                else
                {
                    Selected = choicesList.ElementAt(selectByIndex);
                }
                HasSelectionBeenMade = true;
            }
            else
            {
                HasViewGivenInfo = false;
                Log.Warning($"View called GiveInfo(int index) with index {selectByIndex} but the index was out of range of choices ({choicesList.Count() - 1}).");
            }
        }

        protected override string GetWarningOutput()
        {
            if (!HasSelectionBeenMade)
            {
                return $"{GetType().Name} has not yet been given a valid selected item";
            }
            return null;
        }

        public override IEnumerator DoActivation()
        {
            Model.Location selectedLocation = null;

            // If this is a SelectLocationActivation, get the Model.Location
            if (this is SelectLocationActivation)
            {
                selectedLocation = (this as SelectLocationActivation).SelectedLocation?.Location;
            }
            // The full choice list is stored so a replay can tell whether the same choices are
            // offered.
            RecordUseActivationJournalEntry(selectionIndex: SelectedIndex, location: selectedLocation, selectionChoices: Choices.Cast<BaseController>().ToList());

            if (!HasSelectionBeenMade)
            {
                Log.Warning("View has not yet called GiveInfo() with a valid selection from the choices.");
            }
            else if (--NumberOfUses <= 0)
            {
                DeactivateSelf();
            }
            // Intentional "do nothing" yield here; subclasses of the SelectionActivation will implement the action to take
            yield return null;
        }

        public virtual IEnumerable<T> GetChoices()
        {
            return Choices;
        }

        public T GetSelected()
        {
            return Selected;
        }

        /// <summary>
        /// Increases the number of uses by a specified amount.
        /// </summary>
        /// <param name="increase"></param>
        public void IncreaseNumberOfUses(int increase = 1)
        {
            NumberOfUses += increase;
        }

        /// <summary>
        /// If there's a mandatory choice to make between one possibility, just auto resolve.
        /// </summary>
        public override bool ShouldAutoResolve()
        {
            return NumberOfChoices == 1 && !IsOptional;
        }

        /// <summary>
        /// Selects the first option in the choice list
        /// </summary>
        public override void AutoResolve()
        {
            // Relies on ShouldAutoResolve holding, where the single choice sits at index 0.
            GiveInfo(0);
        }

        public override string ToString()
        {
            string exampleSelected = Selected == null ? "" : $"Selected={Selected.Title}, ";
            return $"[{GetType().Name}: {exampleSelected}InstanceNumber: {InstanceNumber} InstanceIdentifier: {ActivationString} Source: {SourceString} IsOptional: {IsOptional} Choices: {Choices?.Select((T c) => c?.Identifier).ToCommaList()}]";
        }

        public override void ConfigureWithUseActivationJournalEntry(UseActivationJournalEntry entry)
        {
            base.ConfigureWithUseActivationJournalEntry(entry);
            if (entry.SelectionIndex.HasValue)
            {
                // Replays restore the choice by index, so the choices must match in order; see
                // ShouldSkipIfUseActivationJournalEntryExists.
                GiveInfo(entry.SelectionIndex.Value);
            }
        }

        /// <summary>
        /// Given the entry, if the list of choices doesn't exactly match what's currently available,
        /// skip over this activation.
        /// </summary>
        public override bool ShouldSkipIfUseActivationJournalEntryExists(UseActivationJournalEntry entry)
        {
            var correctChoices = Choices.Select(bc => bc.Identifier).ToList();
            // A different choice list means the recorded index would point at the wrong item, so
            // the entry is not used.
            if (!entry.ChoiceIdentifiers.AreSame(correctChoices))
            {
                return true;
            }

            return base.ShouldSkipIfUseActivationJournalEntryExists(entry);
        }
    }
}
