/*
 * Runs the play-and-pay step, then moves to the fast power state. For each spirit it offers one
 * activation per card in hand to play it, one per card in the play area to unplay it, and possibly
 * a continue activation. RunStateForSpirit is public and takes a flag that controls whether the
 * continue may be added, so other code can call it for a single spirit.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class PlayPayPowerStateController : StateController
    {
        public PlayPayPowerStateController(GameController gameController, Model.State state)
            : base(gameController, state)
        {
        }

        public override StateController GetNextStateController()
        {
            return FindStateController(StateType.FastPower);
        }

        public override IEnumerator RunState(bool fromSavedGame)
        {
            IEnumerator spiritRoutine = null;

            // Have each spirit select which power to play and pay for it
            foreach (SpiritController spirit in SpiritControllers)
            {
                // activateContinue is always true here, so each spirit's pass may contribute the
                // FinishedPlayingPowerCards continue.
                spiritRoutine = RunStateForSpirit(spirit, true);
                GameController.ExhaustCoroutine(spiritRoutine);
                yield return GameController.StartCoroutine(spiritRoutine);
            }
        }

        public IEnumerator RunStateForSpirit(SpiritController spirit, bool activateContinue)
        {
            List<Activation> powerActivations = new List<Activation>();

            foreach (PowerCardController card in spirit.Hand.PowerCardControllers)
            {
                powerActivations.Add(GameController.CreatePlayPowerCardActivation(this, spirit, card));
            }

            foreach (PowerCardController powerCardController in spirit.PlayArea.PowerCardControllers)
            {
                powerActivations.Add(GameController.CreateUnplayPowerCardActivation(this, spirit, powerCardController));
            }

            if (activateContinue)
            {
                // don't create new continues each time
                if (!FindActivations((ContinueActivation a) => a.ContinueReason == ContinueReason.FinishedPlayingPowerCards).Any())
                {
                    // A continue is added only when some play or unplay activation is pending or
                    // this spirit has choices; otherwise there is nothing to finish.
                    if (FindActivations((PlayPowerCardActivation a) => true).Cast<Activation>().Union(FindActivations((UnplayPowerCardActivation a) => true)).Union(powerActivations)
                        .Any()) // Play and Unplay activations are grouped together
                    {
                        // A spirit with an empty hand and play area still gets the continue when
                        // play or unplay activations are already pending, because the check unions
                        // those with this spirit's own list.
                        ContinueActivation unnecessaryCardsForThisSpiritActivation = GameController.CreateContinueActivation(this, ContinueReason.FinishedPlayingPowerCards);
                        powerActivations.Add(unnecessaryCardsForThisSpiritActivation);
                    }
                }
            }

            // Activate is skipped when the spirit has no cards to play or unplay and no continue
            // was added.
            if (powerActivations.Count() > 0)
            {
                GameController.Activate(this, powerActivations);
            }

            // Yielding null keeps the method a coroutine even though it starts no nested routine.
            yield return null;
        }

        public override string ToFriendlyString()
        {
            return "Spirits select Power Cards to Play, according to their card play limit, paying the necessary energy.";
        }
    }
}
