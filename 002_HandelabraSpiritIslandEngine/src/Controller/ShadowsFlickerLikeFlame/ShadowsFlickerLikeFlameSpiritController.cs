/*
 * Places presence during setup and adds extra targets to this spirit's powers. Setup puts two
 * presence in the highest-numbered jungle on the starting board and one in land 5. When one of its
 * powers is activated, lands with dahan that the power could not already target are added as extra
 * targets. A trigger then records the spirit as a modifier of any power use that lands on such an
 * added target.
 */
using System;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.ShadowsFlickerLikeFlame
{
    public class ShadowsFlickerLikeFlameSpiritController : SpiritController
    {
        public ShadowsFlickerLikeFlameSpiritController(GameController gameController, Spirit spirit) : base(gameController, spirit)
        {

            //ask if would modify power activations
            if (GameController != null) GameController.AddToAskList(AskType.ModifiesPowerActivations, this);

        }

        public override IEnumerator Setup()
        {
            //put 2 presence in a jungle
            //put 1 presence in space 5
            var jungle = FindHighestNumberedLandOnBoard(LandType.Jungle, StartingIslandBoardController);

            // Take(2) moves the first two out-of-game presence together into the jungle.
            var movePresenceAction = GameController.MovePresence(this, OutOfGame.AllPresenceControllers.Take(2), jungle);
            var movePresenceCoroutine = GameController.DoAction(movePresenceAction);
            GameController.ExhaustCoroutine(movePresenceCoroutine);
            yield return GameController.StartCoroutine(movePresenceCoroutine);

            // Land 5 is looked up by number on the starting board.
            var landFive = FindLandControllers(l => l.OwnerBoard == StartingIslandBoardController && l.LandNumber == 5).First();
            movePresenceAction = GameController.MovePresence(this, OutOfGame.AllPresenceControllers.Take(1), landFive);
            movePresenceCoroutine = GameController.DoAction(movePresenceAction);
            GameController.ExhaustCoroutine(movePresenceCoroutine);
            yield return GameController.StartCoroutine(movePresenceCoroutine);
        }

        public override void AddTriggers()
        {
            base.AddTriggers();


            //if power reaches an extra target added by this spirit, record this spirit as a modifier of the power
            AddTrigger<UsePowerAction>(p => p.UsePowerActivation != null && p.UsePowerActivation.ExtraPowerTargets.Any(t => t.Item1 == p.PowerTarget && t.Item2.HasValue && t.Item3 == this), RecordPowerUseResponse, TriggerTiming.After, TriggerPriority.Standard);
        }

        public override void AskIfModifiesUsePowerActivation(UsePowerActivation activation)
        {
            // Only activations of this spirit's own powers gain extra targets.
            var myPowerActivation = activation.SpiritUsingPower == this;

            if (myPowerActivation && FindLandControllers(l => l.HasDahan && !activation.PowerToUse.GetPowerTargetChoices().Contains(l)).Any())
            {
                // The added targets get a count of 1, but null is passed instead when the power's
                // spirit rule list contains this spirit.
                var targetNumber = (int?)1;
                if (activation.PowerToUse.Power.SpiritRuleList.Contains(Spirit))
                    targetNumber = null;

                // Runs the same dahan-land query as the check above, so only lands outside the
                // power's normal choices are added.
                activation.AddPowerTargets(this, FindLandControllers(l => l.HasDahan && !activation.PowerToUse.GetPowerTargetChoices().Contains(l)), targetNumber);
            }
        }

        IEnumerator RecordPowerUseResponse(UsePowerAction p)
        {
            // Marks the power that was used as modified by this spirit.
            var newPowerActivation = GameController.ModifyPowers(this, p.PowerToUse.ToEnumerable(), false, null, this);
            var newCoroutine = GameController.DoAction(newPowerActivation);
            GameController.ExhaustCoroutine(newCoroutine);
            yield return GameController.StartCoroutine(newCoroutine);
        }
    }
}
