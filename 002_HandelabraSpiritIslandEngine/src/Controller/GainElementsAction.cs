using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra;
namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Adds one of each listed element to a spirit and may activate innate powers that the new
    /// elements unlock.
    /// </summary>
    public class GainElementsAction : GameAction
    {
        public SpiritController SpiritGainingElements;

        public IEnumerable<ElementType> ElementsToGain;

        public override bool ShouldUseCoroutines { get { return false; } }

        public override bool ShouldCallAfterAction { get { return true; } }

        public GainElementsAction(GameController gameController, BaseController source, SpiritController spirit, IEnumerable<ElementType> elementsToGain) : base(gameController, source)
        {
            SpiritGainingElements = spirit;
            ElementsToGain = elementsToGain;
        }

        public override void DoAction()
        {
            // A duplicate element in the list is added once for each time it appears.
            foreach(ElementType elementType in ElementsToGain)
            {
                SpiritGainingElements.Spirit.AdjustElement(elementType, 1);
            }

            // The element list is copied here; a lazy sequence is enumerated again at this point.
            Journal.RecordGainElementsJournalEntry(SourceModel, SpiritGainingElements.Spirit, ElementsToGain.ToList());
        }

        public override IEnumerator AfterAction()
        {
            //if we're currently in the fast or slow innate powers stage of the state machine, and there's an innate power relying on the elements we just gained
            if (GameController != null && GameController.StateController != null)
            {
                // Innate powers are only offered during the fast or slow power phases; at other
                // times gaining elements has no follow-up.
                if (GameController.StateController.IsStateType(StateType.FastPower) || GameController.StateController.IsStateType(StateType.SlowPower))
                {
                    // Only innates whose speed flag matches the current phase are considered.
                    bool stateIsFast = GameController.StateController.IsStateType(StateType.FastPower);
                    //innate powers of the stage's speed, belonging to the owner of the stage, which require elements they have, which have not been resolved this turn
                    IEnumerable<PowerController> allPowers = GameController.FindPowerControllers(
                        p => p.PowerType == PowerType.Innate &&
                        p.Speed == stateIsFast &&
                        p.DoesSpiritHavePowerElements() &&
                        !p.IsResolving &&
                        (!GameController.HasPowerBeenUsedThisTurn(p, SpiritGainingElements) || p.CanBeRepeatedThisTurn));

                    //if innate activations for these powers already exist, we're just not going to do anything
                    IEnumerable<UsePowerActivation> innateActivations = FindActivations<UsePowerActivation>(a => a.PowerToUse.PowerType == PowerType.Innate);
                    // Powers that already have an innate activation are skipped so the same power
                    // is not offered twice.
                    IEnumerable<PowerController> powersWithoutActivations = allPowers.Where(p => !innateActivations.Any(a => a.PowerToUse == p));

                    //if there are such powers
                    if (powersWithoutActivations.Any())
                    {
                        //create activations for these powers, and activate them
                        IEnumerable<UsePowerActivation> newUse = GameController.CreateUsePowerActivations(GameController.StateController, powersWithoutActivations);
                        // Activated by this action so the new options are tied to the element
                        // gain.
                        GameController.Activate(this, newUse);
                    }
                }
            }
            
                yield return null;
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            string tense = pastTense ? "gained" : "gains";
            return $"{SpiritGainingElements.Title} {tense} elements: {ElementsToGain.ToCommaList()}.";
        }
    }
}
