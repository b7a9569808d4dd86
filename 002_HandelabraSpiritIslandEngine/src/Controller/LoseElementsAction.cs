using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Removes one of each listed element from a spirit and withdraws innate activations whose
    /// element requirements are no longer met.
    /// </summary>
    public class LoseElementsAction : GameAction
    {
        public SpiritController SpiritLosingElements;

        public IEnumerable<ElementType> ElementsToLose;

        public override bool ShouldUseCoroutines { get { return false; } }

        public override bool ShouldCallAfterAction { get { return true; } }

        public LoseElementsAction(GameController gameController, BaseController source, SpiritController spirit, IEnumerable<ElementType> elementsToLose) : base(gameController, source)
        {
            SpiritLosingElements = spirit;
            ElementsToLose = elementsToLose;
        }

        public override void DoAction()
        {
            foreach(ElementType elementType in ElementsToLose)
            {
                // No journal entry is recorded for losing elements.
                SpiritLosingElements.Spirit.AdjustElement(elementType, -1);
            }
        }

        public override IEnumerator AfterAction()
        {
            //for all innate power activations not able to be eligible to resolve, deactivate them

            //if we're currently in the fast or slow innate powers stage of the state machine
            if (GameController != null && GameController.StateController != null)
            {
                // Only during the fast or slow power phases can innate activations be waiting and
                // need withdrawing.
                if (GameController.StateController.IsStateType(StateType.FastPower) || GameController.StateController.IsStateType(StateType.SlowPower))
                {
                    //innate activations which no longer have powers eligible to resolve (because we have lost the requisite elements)
                    IEnumerable<UsePowerActivation> activations = FindActivations<UsePowerActivation>(a => a.PowerToUse.PowerType == PowerType.Innate).Where(a => !a.PowerToUse.DoesSpiritHavePowerElements());
                    if (activations != null && activations.Any())
                    {
                        //deactivate them
                        GameController.Deactivate(this, activations);
                    }
                }
            }

            yield return null;
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            string tense = pastTense ? "lost" : "loses";
            return $"{SpiritLosingElements.Title} {tense} elements: {ElementsToLose.ToCommaList()}.";
        }
    }
}
