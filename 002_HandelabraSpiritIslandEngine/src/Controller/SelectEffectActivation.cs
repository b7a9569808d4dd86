/*
 * Offers one decision among a set of Effect objects. Each Effect is shown only while its Criteria
 * delegate allows it. The base SelectionActivation runs the selection itself. Afterwards
 * DoActivation runs the chosen effect's Method as a coroutine, and nothing runs when no effect was
 * chosen.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class SelectEffectActivation : SelectionActivation<Effect>
    {
        public Effect SelectedEffect
        {
            get
            {
                return Selected;
            }
        }
        public IEnumerable<Effect> EffectChoices
        {
            get
            {
                // An effect with a null Criteria is always eligible, and any other is eligible
                // only when Criteria() returns true. The query is deferred, so Criteria is called
                // again on each enumeration and the result can change as game state changes.
                return Choices.Where(e => e.Criteria == null || e.Criteria());
            }
        }
        public override string ActivationString
        {
            get
            {
                // Built from the raw Choices, not EffectChoices, so effects whose Criteria
                // currently fails still appear. A null DecisionMakers yields an empty segment.
                return $"SelectEffect-{DecisionMakers?.Select(d => d.Identifier).ToCommaList()}-{Choices.Select(c => c.Description).ToCommaList()}";
            }
        }
        public override bool ShouldConfigureWithUseActivationJournalEntry
        {
            get
            {
                return true;
            }
        }
        public SelectEffectActivation(GameController gameController, BaseController source, IEnumerable<SpiritController> decisionMakers, IEnumerable<Effect> effects, bool isOptional = false)
            : base(gameController, source, decisionMakers, effects, false, isOptional, 1, null, 1, false, false)
        {

        }


        public override IEnumerator DoActivation()
        {
            // The base selection is driven to completion before SelectedEffect is read.
            IEnumerator selectionRoutine = base.DoActivation();
            GameController.ExhaustCoroutine(selectionRoutine);
            yield return GameController.StartCoroutine(selectionRoutine);

            // Runs only after the base selection routine has finished. If nothing was selected,
            // SelectedEffect is null and no effect is run.
            if (SelectedEffect == null)
            {
                yield break;
            }
            // Method returns an IEnumerator, which goes through the same exhaust-then-start
            // pattern as the selection.
            IEnumerator effectRoutine = SelectedEffect.Method();
            GameController.ExhaustCoroutine(effectRoutine);
            yield return GameController.StartCoroutine(effectRoutine);
        }

        public override string ToFriendlyString()
        {
            string selectionString = Selected != null ?
                $" [Selected: {Selected.Description}]" :
                "";


            // Lists only the currently eligible effects, unlike ActivationString.
            string output = EffectChoices.Select(e => e.Description).ToCommaList(false, true) + selectionString;
            return output;
        }

        /// <summary>
        /// Returns the Criteria-filtered set rather than the raw Choices.
        /// </summary>
        public override IEnumerable<Effect> GetChoices()
        {
            return EffectChoices;
        }
    }
}
