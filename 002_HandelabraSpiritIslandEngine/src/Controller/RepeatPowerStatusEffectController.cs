using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Lets a spirit use its powers again this turn. The effect puts itself on the repeat list of
    /// every power it allows (one specific power, or the spirit's powers, limited to power cards
    /// and to a maximum cost when asked), which makes those powers usable again. A use of a power
    /// repeated through this effect uses up one use of a limited effect, which expires once none
    /// are left; expiry takes it off the repeat lists again.
    /// </summary>
    public class RepeatPowerStatusEffectController : StatusEffectController
    {
        public RepeatPowerStatusEffect RepeatPowerStatusEffect => StatusEffect as RepeatPowerStatusEffect;
        public SpiritController SpiritToRepeatPower => FindSpiritController(RepeatPowerStatusEffect.SpiritToRepeatPower);
        public bool PayCostToRepeat => RepeatPowerStatusEffect.PayCostToRepeat;
        public int? MaxPowerCost => RepeatPowerStatusEffect.MaxPowerCost;
        public Power SpecificPower => RepeatPowerStatusEffect.SpecificPower;
        public bool PowerCardOnly => RepeatPowerStatusEffect.PowerCardOnly;
        public bool OnlyAllowRepeats => RepeatPowerStatusEffect.OnlyAllowRepeats;

        /// <summary>
        /// When not empty, a repeated power may only target these.
        /// </summary>
        public IEnumerable<PowerTargetController> AllowedTargets => GameController.FindPowerTargetControllers(RepeatPowerStatusEffect.AllowedTargets);

        public override IEnumerable<LandController> Lands
        {
            get
            {
                IEnumerable<LandController> lands = AllowedTargets.OfType<LandController>();
                return lands.Any() ? lands : null;
            }
        }

        public override IEnumerable<SpiritController> Spirits => new[] { SpiritToRepeatPower };

        public RepeatPowerStatusEffectController(GameController gameController, StatusEffect statusEffect) : base(gameController, statusEffect)
        {
            GameController.AddToAskList(AskType.ModifiesPowerActivations, this);
        }

        public RepeatPowerStatusEffectController(GameController gameController, BaseController sourceController, SpiritController spiritToRepeatPower, int? numberOfUses = null, bool payCostToRepeat = false, int? maxPowerCost = null, Power specificPower = null, bool powerCardOnly = false, IEnumerable<PowerTargetController> allowedTargets = null, bool onlyAllowRepeats = false) : base(gameController, sourceController)
        {
            StatusEffect = new RepeatPowerStatusEffect(sourceController.BaseModel, spiritToRepeatPower.Spirit, numberOfUses, payCostToRepeat, maxPowerCost, specificPower, powerCardOnly, allowedTargets?.Select(t => t.PowerTarget), onlyAllowRepeats);
            GameController.AddToAskList(AskType.ModifiesPowerActivations, this);
        }

        public override void AddTriggers()
        {
            base.AddTriggers();

            // Counted once the repeated use has finished, so the power still sees this effect on
            // its repeat list while it resolves.
            AddTriggerToStatusEffect<UsePowerAction>(SourceController, (UsePowerAction up) => up.RepeatSource != null && up.RepeatSource == StatusEffect, (UsePowerAction up) => RepeatUsedResponse(up), TriggerTiming.After);
        }

        /// <summary>
        /// The powers this effect lets the spirit repeat. A maximum cost limits it to power cards
        /// of at most that cost.
        /// </summary>
        private IEnumerable<PowerController> FindRepeatablePowers()
        {
            if (SpecificPower != null)
            {
                PowerController specificPowerController = GameController.FindPowerController(SpecificPower);
                return specificPowerController != null ? new[] { specificPowerController } : new PowerController[0];
            }

            SpiritController spirit = SpiritToRepeatPower;
            return GameController.PowerControllers.Where(p => p.OwnerSpiritController == spirit
                && (p.OwnerPowerCardController != null || (!PowerCardOnly && !MaxPowerCost.HasValue))
                && (!MaxPowerCost.HasValue || p.OwnerPowerCardController.EnergyCost <= MaxPowerCost.Value)).ToList();
        }

        /// <summary>
        /// Puts the effect on the repeat lists; powers already used in the current power phase
        /// that have no activation get one, so they can be used again now.
        /// </summary>
        public override IEnumerator PerformOnCreation()
        {
            IEnumerable<PowerController> repeatablePowers = FindRepeatablePowers();
            foreach (PowerController power in repeatablePowers)
            {
                power.Power.AddToRepeatList(StatusEffect);
            }

            if (GameController.StateController != null && GameController.StateController.IsPowerState)
            {
                bool stateIsFast = GameController.StateController.IsStateType(StateType.FastPower);
                IEnumerable<Power> powersWithActivations = GameController.FindActivations<UsePowerActivation>(a => a.IsActivated).Select(a => a.PowerToUse.Power).ToList();
                IEnumerable<PowerController> powersToActivate = repeatablePowers.Where(p => !powersWithActivations.Contains(p.Power) && p.Speed == stateIsFast && GameController.HasPowerBeenUsedThisTurn(p, p.OwnerSpiritController)).ToList();
                if (powersToActivate.Any())
                {
                    IEnumerable<UsePowerActivation> powerActivations = GameController.CreateUsePowerActivations(this, powersToActivate);
                    GameController.Activate(this, powerActivations);
                }
            }

            yield return null;
        }

        public override IEnumerator PerformOnExpiry()
        {
            foreach (UsePowerActivation activation in GameController.FindActivations<UsePowerActivation>(a => a.PowerToUse.Power.RepeatList.Contains(StatusEffect)).ToList())
            {
                if (AllowedTargets.Any())
                {
                    activation.RemovePowerTargets(this, true);
                }
                activation.RemoveRepeatSource(StatusEffect);
            }

            foreach (PowerController power in GameController.PowerControllers)
            {
                power.Power.RemoveFromRepeatList(StatusEffect);
            }

            yield return null;
        }

        /// <summary>
        /// Once a power on this effect has been used this turn, its next use may only target the
        /// allowed targets.
        /// </summary>
        public override void AskIfModifiesUsePowerActivation(UsePowerActivation activation)
        {
            if (AllowedTargets.Any()
                && activation.PowerToUse.Power.RepeatList.Contains(StatusEffect)
                && GameController.HasPowerBeenUsedThisTurn(activation.PowerToUse, activation.SpiritUsingPower))
            {
                activation.AddPowerTargets(this, AllowedTargets, null, true);
            }

            base.AskIfModifiesUsePowerActivation(activation);
        }

        private IEnumerator RepeatUsedResponse(UsePowerAction usePowerAction)
        {
            RepeatPowerStatusEffect.AddPowerToRepeatedList(usePowerAction.PowerToUse.Power);

            if (NumberOfUses.HasValue)
            {
                StatusEffect.NumberOfUses = StatusEffect.NumberOfUses - 1;
                if (StatusEffect.NumberOfUses < 1)
                {
                    ExpireStatusEffectAction expireStatusEffect = GameController.ExpireStatusEffect(this, this);
                    IEnumerator coroutine = GameController.DoAction(expireStatusEffect);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: StatusEffect={StatusEffect}, NumberOfUses={NumberOfUses}, SpiritToRepeatPower={RepeatPowerStatusEffect?.SpiritToRepeatPower?.Identifier}, SpecificPower={SpecificPower?.Identifier}]";
        }
    }
}
