/*
 * Removes an invader card slot at once, first from the game model through the slot's location and
 * then from the game controller's list of slot controllers, so the two stay in step.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class RemoveInvaderCardSlotAction : GameAction
    {
        public LocationController InvaderSlotBeingRemoved { get; private set; }

        public override bool ShouldUseCoroutines
        {
            get
            {
                return false;
            }
        }

        public RemoveInvaderCardSlotAction(GameController gameController, BaseController source, LocationController invaderSlotBeingRemoved)
            : base(gameController, source)
        {
            InvaderSlotBeingRemoved = invaderSlotBeingRemoved;
        }

        public override void DoAction()
        {
            Game.RemoveInvaderCardSlot(InvaderSlotBeingRemoved.Location);
            GameController.InvaderCardSlots.Remove(InvaderSlotBeingRemoved);
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            // Past tense reads "was removed" and present tense reads "is being removed".
            string verb = pastTense ? "was" : "is being";
            return $"{InvaderSlotBeingRemoved.Title} {verb} removed.";
        }
    }
}
