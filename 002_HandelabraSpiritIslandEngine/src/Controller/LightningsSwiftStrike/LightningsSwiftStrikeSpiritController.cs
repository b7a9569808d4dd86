/*
 * Lets this spirit use its slow powers during the fast power phase, one for each Air element it
 * has. It registers to answer power speed questions, and a before-trigger on using a slow power
 * marks that power as modified and counts the use. When the count reaches the Air total, an
 * after-trigger disables this spirit's activated slow powers that no longer count as fast. Gaining
 * Air, or a speed status effect naming this spirit, re-enables them, and entering the time passes
 * state resets the count to zero.
 */
using System;

using System.Collections.Generic;

using System.Linq;


using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.LightningsSwiftStrike

{

    public class LightningsSwiftStrikeSpiritController : SpiritController

    {

         public override bool DisabledActivationsShouldBlockContinue 
		 {
			get
			{
				// This prevents the player from having to press "Continue" every time the are locked out of playing a power.
				return false;
			}
		 }
		 
		 /// <summary>
		 /// Number of slow powers made fast so far. It is kept as a controller property under a
		 /// fixed key, and reads give 0 when nothing has been set.
		 /// </summary>
		 public int SwiftnessCounter
		 {
			 get
			 {
				return GetPropertyInt("SwiftnessOfLightningKey", 0).Value;
			 }
			 set
			 {
				SetPropertyInt("SwiftnessOfLightningKey", value);
			 }
		 }
		 
        public LightningsSwiftStrikeSpiritController(GameController gameController, Spirit spirit) : base(gameController, spirit)

        {

            // Registration is what lets AskForPowerSpeed below answer speed questions for this
            // spirit's powers.
            if (GameController != null) {
                GameController.AddToAskList(AskType.PowerSpeed, this);
            }

        }



        public override System.Collections.IEnumerator Setup()

        {

            // Setup places two out-of-game presence on the highest-numbered Sands land of the
            // starting board.
            LandController initialLand = FindHighestNumberedLandOnBoard(LandType.Sands, StartingIslandBoardController);

            MovePresenceAction movePresenceAction = GameController.MovePresence(this, OutOfGame.AllPresenceControllers.Take(2), initialLand, false);

            System.Collections.IEnumerator coroutine = GameController.DoAction(movePresenceAction);

            GameController.ExhaustCoroutine(coroutine);

            yield return GameController.StartCoroutine(coroutine);

        }

        

        #region TRIGGERS

        

        public override void AddTriggers()
		{
			base.AddTriggers();
			
			// This trigger implements the 'Swiftness' part of Lightning's ability.
			// It accomplishes their ability by temporarily making slow powers fast during the fast powers phase.
			AddTrigger<UsePowerAction>
			(
				p => (
							p.PowerToUse.IsSlowPower && 
							p.PowerToUse.OwnerSpiritController == this &&
							GameController.StateController.StateType == StateType.FastPower && 
							SwiftnessCounter < GetNumberOfElements(ElementType.Air)
					),
				p => HandleSwiftnessUseResponse(p.PowerToUse),
				TriggerTiming.Before,
				TriggerPriority.Standard
			);
				
			// This fires only on the use that brought the counter up to the Air total. With 2 Air,
			// the second swift use makes the counter 2, so 2 >= 2 and the remaining slow powers
			// get disabled.
			AddTrigger<UsePowerAction>
			(
				p => (SwiftnessCounter >= GetNumberOfElements(ElementType.Air)&& GameController.WasPowerModifiedBySource(this, p.PowerToUse)),
				p => PostSwiftnessUseResponse(),
				TriggerTiming.After,
				TriggerPriority.Standard
			);
			
			// Gaining Air can raise the allowance above the counter, so disabled slow powers may
			// become usable again.
			AddTrigger<GainElementsAction>(a => a.SpiritGainingElements == this && a.ElementsToGain.Contains(ElementType.Air), CheckForSlowPowerReactivationResponse, TriggerTiming.After, TriggerPriority.Standard);
			
			// A speed-changing status effect on this spirit can make slow powers fast on its own,
			// so this also rechecks what to enable.
			AddTrigger<AddStatusEffectAction>(a => a.StatusEffectController is ModifyPowerSpeedStatusEffectController && (a.StatusEffectController as ModifyPowerSpeedStatusEffectController).Spirits != null && (a.StatusEffectController as ModifyPowerSpeedStatusEffectController).Spirits.Contains(this), CheckForSlowPowerReactivationResponse, TriggerTiming.After, TriggerPriority.Standard);
			
			// This is how the "Swiftness" part of Lightning's power is reset after the invaders turn.
			AddTrigger<ChangeStateAction>(cs => cs.ToStateController.IsStateType(StateType.TimePasses), ResetTrackingResponse, TriggerTiming.After, TriggerPriority.Standard );
		}

		public override bool? AskForPowerSpeed(BaseController source, PowerController power)
		{
			// Questions raised by this controller itself fall through to the base answer. With 3
			// Air and a counter of 1, a slow power of this spirit reads as fast only in the fast
			// power phase, and as not fast in any other phase.
			if (
				source != this && 
				power.IsSlowPower && 
				power.OwnerSpiritController == this && 
				SwiftnessCounter < GetNumberOfElements(ElementType.Air) &&
				GameController.StateController != null)
			{
				return GameController.StateController.IsStateType(StateType.FastPower);
			}
			return base.AskForPowerSpeed(source, power);
		}
		
		public System.Collections.IEnumerator HandleSwiftnessUseResponse(PowerController power)
        {
			// Mark the power as being modified.
			ModifyPowersAction modifyAction = GameController.ModifyPowers(this, power.ToEnumerable(), false, true, null);
			System.Collections.IEnumerator coroutine = GameController.DoAction(modifyAction);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);
			
            // The increment comes after the modify action, so the before-trigger's check for the
            // next slow power sees the updated count.
            SwiftnessCounter = SwiftnessCounter + 1;
			
			yield return null;
        }

		private System.Collections.IEnumerator PostSwiftnessUseResponse()
		{
			// Disable slow powers that are no longer made fast.
			IEnumerable<UsePowerActivation> modifiedPowersToDisable = 
				GameController.FindActivations<UsePowerActivation>(a => a.PowerToUse.OwnerSpiritController == this && a.IsActivated && !a.PowerToUse.Speed)
				.Where(a => !GameController.GetPowerSpeed(this, a.PowerToUse));
			
			if (modifiedPowersToDisable.Any())
				GameController.DisableActivations(this, modifiedPowersToDisable);

			yield return null;
		}

		private System.Collections.IEnumerator ResetTrackingResponse(ChangeStateAction cs)
		{
			SwiftnessCounter = 0;
			yield return null;
		}

		private System.Collections.IEnumerator CheckForSlowPowerReactivationResponse(GameAction action)
		{
			// While some Air allowance remains, everything this controller disabled is enabled
			// again.
			if (GetNumberOfElements(ElementType.Air) - SwiftnessCounter > 0)
			{
				GameController.EnableActivations(this, (Activation a) => a.IsDisabledBy(this));
			}
			else
			{
				// When no allowance is left, only slow powers that something else now makes fast
				// are re-enabled.
				IEnumerable<UsePowerActivation> slowPowersToEnable = GameController.FindActivations<UsePowerActivation>(a => a.PowerToUse.OwnerSpiritController == this && !a.PowerToUse.Power.Speed)
					.Where(a => GameController.GetPowerSpeed(this, a.PowerToUse));
				if (slowPowersToEnable.Any())
					GameController.EnableActivations(this, (Activation a) => a.IsDisabledBy(this) && ((IEnumerable<Activation>)slowPowersToEnable).Contains(a));
			}
			yield return null;
		}
        #endregion

    }

}
