/*
 * Lets one spirit's powers be used in the other speed phase; ModifiedSpeed true means fast, false
 * means slow. AskForPowerSpeed answers speed queries while uses remain. PerformOnCreation
 * activates eligible powers if the effect starts during the target phase. A Before trigger on
 * UsePowerAction modifies the power and counts down limited uses, expiring the effect at zero.
 * PerformOnExpiry deactivates the spirit's activated powers whose speed no longer matches the
 * current phase.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
	public class ModifyPowerSpeedStatusEffectController : StatusEffectController
	{
		//---------------------------------------------------------------------------------------------
        //
        // PROPERTIES
        //
		//---------------------------------------------------------------------------------------------
		public ModifyPowerSpeedStatusEffect ModifyPowerSpeedStatusEffect => StatusEffect as ModifyPowerSpeedStatusEffect;
		public Spirit SpiritWithPowersToModify => ModifyPowerSpeedStatusEffect.SpiritWithPowersToModify;
		public bool ModifiedSpeed => ModifyPowerSpeedStatusEffect.ModifiedSpeed;

		public override IEnumerable<LandController> Lands => null;

        public override IEnumerable<SpiritController> Spirits
        {
            get
            {
                // Scoped to exactly the one spirit whose powers change speed.
                return new[] { FindSpiritController(SpiritWithPowersToModify) };
            }
        }


		//---------------------------------------------------------------------------------------------
		//
		// CONSTRUCTORS
		//
		//---------------------------------------------------------------------------------------------
		public ModifyPowerSpeedStatusEffectController(GameController gameController, StatusEffect statusEffect) : base(gameController, statusEffect) {
            if (GameController != null)
            {
                // Registration for the PowerSpeed ask is skipped when no game controller is
                // present.
                GameController.AddToAskList(AskType.PowerSpeed, this);
            }
		}
		
		public ModifyPowerSpeedStatusEffectController(GameController gameController, BaseController sourceController, SpiritController spiritWithPowersToModify, bool newSpeed, int? numberOfUses = default) : base(gameController, sourceController)
		{
            // A null numberOfUses stores an unlimited effect, which the countdown in
            // ModifiedPowerResponse leaves untouched.
            StatusEffect = new ModifyPowerSpeedStatusEffect(sourceController.BaseModel, spiritWithPowersToModify.Spirit, newSpeed, numberOfUses);
            if (GameController != null)
            {
                GameController.AddToAskList(AskType.PowerSpeed, this);
            }
		}

		//---------------------------------------------------------------------------------------------
		//
		// PUBLIC METHODS
		//
		//---------------------------------------------------------------------------------------------
        public override void AddTriggers()
		{
            base.AddTriggers();

            // Counts only when a use limit exists. The power must belong to the target spirit and
            // be used in the phase opposite its printed speed: a fast power during the slow phase
            // when ModifiedSpeed is false, or a slow power during the fast phase when it is true.
            AddTriggerToStatusEffect<UsePowerAction>(SourceController,
                (UsePowerAction p) => NumberOfUses.HasValue && p.PowerToUse.OwnerSpiritController.Spirit == SpiritWithPowersToModify && (!ModifiedSpeed && p.PowerToUse.IsFastPower && GameController.StateController.IsStateType(StateType.SlowPower) || ModifiedSpeed && p.PowerToUse.IsSlowPower && GameController.StateController.IsStateType(StateType.FastPower)),
                (UsePowerAction p) => ModifiedPowerResponse(p),
                TriggerTiming.Before);
        }

        public override IEnumerator PerformOnCreation()
        {
	        bool stateIsFast = GameController.StateController.IsStateType(StateType.FastPower);

	        // Activation happens only when the current phase already equals the target speed: the
	        // fast phase with ModifiedSpeed true, or the slow phase with it false.
	        if (GameController.StateController.StateType == StateType.FastPower && ModifiedSpeed || GameController.StateController.StateType == StateType.SlowPower && !ModifiedSpeed)
	        {
		        // Powers that already have an activated use are excluded, so they are not offered
		        // a second activation.
		        IEnumerable<Power> powersWithActivations = GameController.FindActivations<UsePowerActivation>(a => a.IsActivated).Select(a => a.PowerToUse.Power);
		        SpiritController spiritController = FindSpiritController(SpiritWithPowersToModify);

			    // Innate powers qualify only if the spirit has the elements for them and their
			    // controller's Speed equals the current phase.
			    IEnumerable<Power> powersMatchingInnates = SpiritWithPowersToModify.InnatePowers.Where(p => !powersWithActivations.Contains(p) && spiritController.DoesHaveEnoughElementsToUsePower(GameController.FindPowerController(p)) && GameController.FindPowerController(p).Speed == stateIsFast);
		        IEnumerable<Power> powersMatchingPlayArea = FindCardControllers(SpiritWithPowersToModify.PlayArea.Cards).Where(c => c is PowerCardController && !powersWithActivations.Any(p => p == (c as PowerCardController).PowerController.Power) && (c as PowerCardController).PowerController.Speed == stateIsFast).Select(c => (c as PowerCardController).PowerController.Power);
		        // Union merges innate and play-area powers without duplicates before activations
		        // are created for them.
		        IEnumerable<PowerController> powers = FindPowerControllers(powersMatchingInnates.Union(powersMatchingPlayArea));

		        IEnumerable<UsePowerActivation> powerActivations = GameController.CreateUsePowerActivations(this, powers);
		        GameController.Activate(this, powerActivations);
	        }

	        yield return null;
        }

        public override IEnumerator PerformOnExpiry()
        {
	        bool stateIsFast = GameController.StateController.IsStateType(StateType.FastPower);
	        // Selects the target spirit's activated powers whose speed differs from the current
	        // phase; these lose their activation when the effect ends.
	        IEnumerable<UsePowerActivation> powerActivations = GameController.FindActivations<UsePowerActivation>(a => a.PowerToUse.OwnerSpiritController != null && a.PowerToUse.OwnerSpiritController.Spirit == SpiritWithPowersToModify && a.IsActivated && !(a.PowerToUse.Speed == stateIsFast));

	        if (powerActivations.Any())
	        {
		        GameController.Deactivate(this, powerActivations);
	        }

            yield return null;
        }

        public override string ToString()
        {
	        return $"[{GetType().Name}: StatusEffect={StatusEffect}, NumberOfUses={NumberOfUses}, SpiritWithPowersToModify={SpiritWithPowersToModify}, ModifiedSpeed={ModifiedSpeed}";
        }

        private IEnumerator ModifiedPowerResponse(UsePowerAction up)
        {
            // Sets the triggering power's speed to ModifiedSpeed before it is used.
            ModifyPowersAction modifyPower = GameController.ModifyPowers(this, up.PowerToUse.ToEnumerable(), false, ModifiedSpeed);
            var coroutine = GameController.DoAction(modifyPower);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // A null count is unlimited and never expires here. With 2 uses, the first use leaves
            // 1 and the second leaves 0, which triggers expiry.
            if (NumberOfUses != null)
            {
	            StatusEffect.NumberOfUses = StatusEffect.NumberOfUses - 1;
		        if (StatusEffect.NumberOfUses < 1)
                {
                    ExpireStatusEffectAction expireStatusEffect = GameController.ExpireStatusEffect(this, this);
                    coroutine = GameController.DoAction(expireStatusEffect);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }

            yield return null;
        }

        public override bool? AskForPowerSpeed(BaseController source, PowerController power)
        {
            bool stateIsFast = GameController.StateController.IsStateType(StateType.FastPower);
            // Speed is overridden only while uses remain, only during the phase equal to
            // ModifiedSpeed, and only for powers whose printed speed differs. A null count
            // means there is no use limit.
            if (((!StatusEffect.NumberOfUses.HasValue || StatusEffect.NumberOfUses > 0) && power.OwnerSpiritController != null && power.OwnerSpiritController.Spirit == SpiritWithPowersToModify && ModifiedSpeed == stateIsFast) && power.Power.Speed != ModifiedSpeed)
            {
                // Inside this branch stateIsFast equals ModifiedSpeed. For example, a slow-printed
                // power asked about during the fast phase under a fast effect gets true.
                return stateIsFast;
            }

            return base.AskForPowerSpeed(source, power);
        }
    }
}
