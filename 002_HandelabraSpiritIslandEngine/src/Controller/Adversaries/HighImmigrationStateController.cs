/*
 * Adds an extra Build step, driven by the card in the HighImmigrationSlot location, ahead of
 * Ravage when the adversary is level 3 or higher. The constructor joins the ask list, so
 * AskForNextStateController can put this controller in front of any move into Ravage, and
 * GetNextStateController then carries on to Ravage. At exactly level 3, a trigger on invader card
 * advancement discards the slot's card, removes the slot and unregisters this controller. RunState
 * builds once, or twice at level 6 when no fear cards were resolved this turn.
 */
using System.Collections;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.Adversaries
{
    /// <summary>
    /// When drawing from this slot, Build in its Land.
    /// </summary>
    public class HighImmigrationStateController : StateController
    {
        public LocationController HighImmigrationSlot
        {
            get
            {
                // The slot is looked up by identifier on every access, so after RemoveSlotResponse
                // removes the slot this lookup no longer finds it.
                return FindLocationController(l => l.Identifier == "HighImmigrationSlot");
            }
        }

        public HighImmigrationStateController(GameController gameController, State state)
            : base(gameController, state)
        {
            // Below level 3 nothing is registered, so this controller never puts itself in front
            // of Ravage.
            if (GameController.AdversaryController.Level >= 3)
            {
                //no action, just ask
                GameController.AddToAskList(AskType.NextStateController, this);

                // The removal trigger exists only at exactly level 3, so levels 4 and up keep the
                // slot for the whole game.
                if (GameController.AdversaryController.Level == 3)
                {
                    AddTrigger<AdvanceInvaderCardsAction>(
                        a => a.CardMovements.Where(i => i.Item3 == HighImmigrationSlot && i.Item1.ToInvaderCard().Stage == 2).Any(), //run if a stage 2 card on this slot goes somewhere
                        RemoveSlotResponse,  //remove the slot
                        TriggerTiming.Before,
                        TriggerPriority.Standard);
                }
            }
        }

        private IEnumerator RemoveSlotResponse(AdvanceInvaderCardsAction action)
        {
            //handle the card
            var card = action.CardMovements.Where(i => i.Item3 == HighImmigrationSlot).First().Item1.ToInvaderCard();
            // Takes the first movement whose Item3 is the slot, whatever its stage, and sends that
            // card to the discard slot before the slot is removed.
            action.SetInvaderCardDestination(card, GameController.DiscardSlot);

            //remove the slot
            RemoveInvaderCardSlotAction r = GameController.RemoveInvaderCardSlot(this, HighImmigrationSlot);
            IEnumerator coroutine = GameController.DoAction(r);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            //remove the state controller
            GameController.Game.RemoveState(State);
            GameController.RemoveStateController(this);
            GameController.RemoveFromAskList(AskType.NextStateController, this);
        }

        public override StateController GetNextStateController()
        {
            return FindStateController(StateType.Ravage);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            var buildCard = HighImmigrationSlot.TopCard as InvaderCardController;
            // If the slot has no top card, or that card is not an invader card, no Build happens
            // and control still moves on to Ravage.
            if (buildCard != null)
            {
                IEnumerator buildCoroutine = GameController.BuildInLands(this, buildCard);
                GameController.ExhaustCoroutine(buildCoroutine);
                yield return GameController.StartCoroutine(buildCoroutine);

                //at a6, build twice if no fear cards were resolved this turn
                if (GameController.AdversaryController.Level == 6 && !GameController.DidResolveFearCardsThisTurn())
                {
                    MessageAction message = GameController.SendMessage(this, "<b>Independent Resolve:</b> The Invaders grow bolder! No Fear Cards were resolved this turn, so England performs another Build from High Immigration.", MessagePriority.Standard);
                    buildCoroutine = GameController.DoAction(message);
                    GameController.ExhaustCoroutine(buildCoroutine);
                    yield return GameController.StartCoroutine(buildCoroutine);

                    // The second Build reuses the same card, so it builds in the same lands again.
                    buildCoroutine = GameController.BuildInLands(this, buildCard);
                    GameController.ExhaustCoroutine(buildCoroutine);
                    yield return GameController.StartCoroutine(buildCoroutine);

                }
            }
            //not much to do, don't bother with forcing the nextstatecontroller
        }

        public override string ToFriendlyString()
        {
            return "High Immigration causes the invaders to build before ravaging.";
        }

        public override StateController AskForNextStateController(StateController fromStateController, StateController toStateController)
        {
            // Skipping transitions that start here stops a loop: from another state into Ravage
            // this returns itself, but from itself into Ravage it returns null and Ravage
            // proceeds.
            if (fromStateController != this && toStateController.StateType == StateType.Ravage)
            {
                return this;
            }
            return null;
        }
    }
}
