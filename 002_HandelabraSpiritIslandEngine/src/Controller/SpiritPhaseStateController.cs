/*
 * Runs the spirit phase as one combined state. On entry, every spirit's phase status is set to
 * Grow. Each run pass sends every spirit to the grow, gain-energy or play-and-pay state controller
 * that matches its current status. On leaving, every status is cleared to null. The phase may move
 * on to the fast power state only once every spirit has reached PlayPayPower or Complete.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class SpiritPhaseStateController : StateController
    {
        public override bool ShouldCallEnterState { get { return true; } }
        public override bool ShouldCallLeaveState { get { return true; } }

        public SpiritPhaseStateController(GameController gameController, State state) : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            return FindStateController(StateType.FastPower);
        }

        public override IEnumerator EnterState()
        {
            foreach (SpiritController sc in SpiritControllers)
            {
                var coroutine = GameController.DoAction(GameController.ChangeSpiritPhaseStatus(this, sc, SpiritPhaseStatus.Grow));
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Each spirit's status is read when the loop reaches it, so within one call each spirit
        /// gets only the branch for the status it had at that point. Complete spirits are skipped,
        /// and fromSavedGame is not used.
        /// </summary>
        public override IEnumerator RunState(bool fromSavedGame)
        {
            foreach (SpiritController sc in SpiritControllers)
            {
                if (sc.SpiritPhaseStatus == SpiritPhaseStatus.Grow)
                {
                    IEnumerator coroutine = (GameController.FindStateController(StateType.Grow) as GrowStateController).GrowForSpirit(sc);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
                else if (sc.SpiritPhaseStatus == SpiritPhaseStatus.GainEnergy)
                {
                    IEnumerator coroutine = (GameController.FindStateController(StateType.GainEnergy) as GainEnergyStateController).RunStateForSpirit(sc);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
                else if (sc.SpiritPhaseStatus == SpiritPhaseStatus.PlayPayPower)
                {
                    // The extra argument is true only when all spirits are at PlayPayPower or
                    // Complete, checked at the moment this spirit is handled. This is the same
                    // test that IsAllowedToEnterNextState uses.
                    IEnumerator coroutine = (GameController.FindStateController(StateType.PlayPayPower) as PlayPayPowerStateController).RunStateForSpirit(sc, SpiritControllers.All(s => s.SpiritPhaseStatus == SpiritPhaseStatus.PlayPayPower || s.SpiritPhaseStatus == SpiritPhaseStatus.Complete));
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }
        }

        public override IEnumerator LeaveState()
        {
            foreach (SpiritController sc in SpiritControllers)
            {
                // Null clears the status that EnterState set.
                var coroutine = GameController.DoAction(GameController.ChangeSpiritPhaseStatus(this, sc, null));
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            yield return null;
        }

        public override string ToFriendlyString()
        {
            return "Each spirit grows, gains energy, and plays power cards, in that order.";
        }


        /// <summary>
        /// Any spirit still at Grow or GainEnergy, or with a null status, blocks the move. With no
        /// spirits at all, All returns true.
        /// </summary>
        public override bool IsAllowedToEnterNextState()
        {
            return SpiritControllers.All(s => s.SpiritPhaseStatus == SpiritPhaseStatus.PlayPayPower || s.SpiritPhaseStatus == SpiritPhaseStatus.Complete);
        }
    }
}
