using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Model
{
    /// <summary>
    /// Cancels actions of the given kind, narrowed by piece types, target types, a land and Dahan
    /// conditions. Uses are unlimited, because base is called without a use count.
    /// </summary>
    [System.Serializable]
    public class CancelActionStatusEffect : StatusEffect
    {
        private List<IslandPieceType> _islandPieceTypes;
        public IEnumerable<IslandPieceType> IslandPieceTypes { get { return _islandPieceTypes; } }
        private List<TargetType> _targetTypes;
        public IEnumerable<TargetType> TargetTypes { get { return _targetTypes; } }
        public CancelActionType CancelActionType { get; private set; }
        public bool DahanOutnumberTownsAndCities { get; private set; }
        public int? MinimumNumberOfDahan { get; private set; }
        public Land TargetLand { get; private set; }
        public bool DamageFromRavage { get; private set; }

        /// <summary>
        /// Source must not be null here or in ToString, unlike the classes that use Source?.Title.
        /// </summary>
        public override string Title { get { return $"Cancel Actions: Source-{Source.Title} Uses-{NumberOfUses}"; } }

        /// <summary>
        /// The piece and target lists are copied, so later changes to the caller's sequences have
        /// no effect here.
        /// </summary>
        public CancelActionStatusEffect(BaseModel source, CancelActionType cancelActionType, IEnumerable<IslandPieceType> islandPieceTypes, IEnumerable<TargetType> targetTypes, bool dahanOutnumberTownsAndCities, int? minimumNumberOfDahan = null, Land targetLand = null, bool damageFromRavage = false)
            : base(source)
        {
            CancelActionType = cancelActionType;
            StatusEffectType = StatusEffectType.CancelAction;
            // A null list stays null rather than becoming empty, so callers must check for null
            // before enumerating.
            _islandPieceTypes = islandPieceTypes != null ? islandPieceTypes.ToList() : null;
            _targetTypes = targetTypes != null ? targetTypes.ToList() : null;
            DahanOutnumberTownsAndCities = dahanOutnumberTownsAndCities;
            MinimumNumberOfDahan = minimumNumberOfDahan;
            TargetLand = targetLand;
            DamageFromRavage = damageFromRavage;
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: Source={Source.Title}, NumberOfUses={NumberOfUses}]";
        }
    }

    /// <summary>
    /// Status effect used to change the speed of a spirit's powers
    /// </summary>
    [System.Serializable]
    public class ModifyPowerSpeedStatusEffect : StatusEffect
    {
        /// <summary>
        /// The spirit on whose powers we wish to change the speed.
        /// </summary>
        public Spirit SpiritWithPowersToModify { get; private set; }
        /// <summary>
        /// The new speed to assign to the given spirit's powers.
        /// </summary>
        public bool ModifiedSpeed { get; private set; }

        /// <summary>
        /// SpiritWithPowersToModify is dereferenced without a null check, so a null spirit makes
        /// Title throw.
        /// </summary>
        public override string Title { get { return string.Format("Modify Power Speed: Source-{0} Uses-{1} Spirit-{2} Speed-{3}", Source?.Title, NumberOfUses, SpiritWithPowersToModify.Title, ModifiedSpeed); } }

        /// <summary>
        /// Constructor - initializes new status effects.
        /// </summary>
        public ModifyPowerSpeedStatusEffect(BaseModel source, Spirit spiritWithPowersToModify, bool newSpeed, int? numberOfUses = null)
            : base(source, numberOfUses)
        {
            StatusEffectType = StatusEffectType.ModifyPowerSpeed;
            SpiritWithPowersToModify = spiritWithPowersToModify;
            ModifiedSpeed = newSpeed;
        }

        public override string ToString()
        {
            return string.Format("[ModifyPowerSpeedStatusEffect: Source={0}, NumberOfUses={1}, SpiritWithPowersToModify={2}, ModifiedSpeed={3}]", Source?.Title, NumberOfUses, SpiritWithPowersToModify, ModifiedSpeed);
        }
    }

    /// <summary>
    /// Status effect used to change the times Dahan deal their damage during invader Ravage phases
    /// </summary>
    [System.Serializable]
    public class DahanSimultaneousDamageStatusEffect : StatusEffect
    {
        /// <summary>
        /// Optional parameter to specify if this status effect should only apply to a specific land, rather than all Dahan everywhere.
        /// </summary>
        public Land SpecificLand { get; private set; }

        /// <summary>
        /// Source is dereferenced directly, so a null source makes Title throw.
        /// </summary>
        public override string Title { get { return "Dahan deal damage simultaneously during Ravage: Source-" + Source.Title; } }

        /// <summary>
        /// Constructor - initializes new status effects.
        /// </summary>
        public DahanSimultaneousDamageStatusEffect(BaseModel source, Land specificLand = null) 
            : base(source)
        {
            StatusEffectType = StatusEffectType.DahanSimultaneousDamage;
            SpecificLand = specificLand;
        }

        public override string ToString()
        {
            // SpecificLand may be null, and the null-conditional then leaves the land part empty.
            return "[DahanSimultaneousDamageStatusEffect: Source=" + Source.Title + ", SpecificLand=" + SpecificLand?.Title + "]";
        }
    }

    /// <summary>
    /// Status effect used to skip particular Invader Actions
    /// </summary>
    [System.Serializable]
    public class SkipInvaderActionsStatusEffect : StatusEffect
    {
        private List<StateType> _statesToSkip;
        /// <summary>
        /// The list of Invader (State Card) effects to be skipped
        /// </summary>
        public IEnumerable<StateType> StatesToSkip { get { return _statesToSkip; } }
        /// <summary>
        /// The land to skip
        /// </summary>
        public Land LandToSkip { get; private set; }

        /// <summary>
        /// LandToSkip is dereferenced without a null check, even though the constructor accepts
        /// null.
        /// </summary>
        public override string Title { get { return string.Format("Skip Invader Actions: Source-{0} Uses-{1} States-To-Skip-{2} LandToSkip-{3}", Source, NumberOfUses, StatesToSkip.ToCommaList(), LandToSkip.Title); } }

        /// <summary>
        /// The skipped states are copied into a new list, so passing null gives an empty list
        /// rather than a null one.
        /// </summary>
        public SkipInvaderActionsStatusEffect(BaseModel source, Land landToSkip, int? numberOfUses = null, IEnumerable<StateType> statesToSkip = null)
            : base(source, numberOfUses)
        {
            StatusEffectType = StatusEffectType.SkipInvaderActions;
            _statesToSkip = new List<StateType>();
            if (statesToSkip != null)
            {
                _statesToSkip.AddRange(statesToSkip);
            }
            LandToSkip = landToSkip;
        }

        public override string ToString()
        {
            return $"[SkipInvaderActionsStatusEffect: Source={Source.Title}, NumberOfUses={NumberOfUses}, StatesToSkip={StatesToSkip.ToCommaList()}, LandToSkip={LandToSkip.Identifier}]";
        }
    }

    /// <summary>
    /// Status effect used to repeat powers
    /// </summary>
    [System.Serializable]
    public class RepeatPowerStatusEffect : StatusEffect
    {
        /// <summary>
        /// The spirit who will repeat the power
        /// </summary>
        public Spirit SpiritToRepeatPower { get; private set; }
        /// <summary>
        /// The powers that this spirit will repeat
        /// </summary>
        private List<Power> _repeatedPowers;
        /// <summary>
        /// Toggle for whether the power will incur more of its cost when repeated
        /// </summary>
        public bool PayCostToRepeat { get; private set; }
        /// <summary>
        /// The maximum sun cost of power that is allowed to be repeated
        /// </summary>
        public int? MaxPowerCost { get; private set; }
        /// <summary>
        /// The specific power this spirit must use when repeating
        /// </summary>
        public Power SpecificPower { get; private set; }
        /// <summary>
        /// Toggle for whether the this power repeat applies only to power cards once or all innate powers once
        /// </summary>
        public bool PowerCardOnly { get; private set; }
        /// <summary>
        /// The targets that are allowed for use with this repeat effect
        /// </summary>
        private List<PowerTarget> _allowedTargets;
        public IEnumerable<PowerTarget> AllowedTargets { get { return _allowedTargets; } }
        /// <summary>
        /// Toggle for whether the status effect will only allow repeats to occur
        /// </summary>
        public bool OnlyAllowRepeats { get; private set; }
        public IEnumerable<Power> RepeatedPowers { get { return _repeatedPowers; } }

        /// <summary>
        /// AllowedTargets is never null, because the constructor always creates the list. The
        /// null-conditionals here only guard the projection.
        /// </summary>
        public override string Title { get { return string.Format("Repeat Power: Source-{0} Uses-{1} Pay-Cost-{2} Max-Cost-{3} Specific-Power-{4} Power-Card-Only-{5} AllowedTargets-{6}", Source?.Title, NumberOfUses, PayCostToRepeat, MaxPowerCost, SpecificPower?.Title, PowerCardOnly, AllowedTargets?.Select(t => { return t.Title; })?.ToCommaList()); } }

        /// <summary>
        /// Constructor - initializes new status effect
        /// </summary>
        public RepeatPowerStatusEffect(BaseModel source, Spirit spiritToRepeatPower, int? numberOfUses = null, bool payCostToRepeat = false, int? maxPowerCost = null, Power specificPower = null, bool powerCardOnly = false, IEnumerable<PowerTarget> allowedTargets = null, bool onlyAllowRepeats = false)
            : base(source, numberOfUses)
        {
            StatusEffectType = StatusEffectType.RepeatPower;
            SpiritToRepeatPower = spiritToRepeatPower;
            PayCostToRepeat = payCostToRepeat;
            MaxPowerCost = maxPowerCost;
            SpecificPower = specificPower;
            PowerCardOnly = powerCardOnly;
            OnlyAllowRepeats = onlyAllowRepeats;
            // Passing null for allowedTargets gives an empty list. Callers must decide what an
            // empty list means for targeting.
            _allowedTargets = new List<PowerTarget>();
            if (allowedTargets != null)
            {
                _allowedTargets.AddRange(allowedTargets);
            }
            // RepeatedPowers starts empty and only grows through AddPowerToRepeatedList. Nothing
            // shown removes entries.
            _repeatedPowers = new List<Power>();
        }

        public override string ToString()
        {
            return string.Format("[RepeatPowerStatusEffect: Source={0}, NumberOfUses={1}, PayCostToRepeat={2}, MaxPowerCost={3}, SpecificPower={4}, PowerCardOnly={5}, AllowedTargets={6}]", Source?.Title, NumberOfUses, PayCostToRepeat, MaxPowerCost, SpecificPower?.Title, PowerCardOnly, AllowedTargets?.Select(pt => { return pt.Title; })?.ToCommaList());
        }

        /// <summary>
        /// Duplicates are not rejected, so the same power can be recorded more than once.
        /// </summary>
        public void AddPowerToRepeatedList(Power power)
        {
            _repeatedPowers.Add(power);
        }
    }

    /// <summary>
    /// Status effects represent an ongoing effect that has an expiration and continues until that expiration or until some other effect removes it
    /// </summary>
    [System.Serializable]
    public class StatusEffect : BaseModel
    {
        /// <summary>
        /// A reference to the model that created this status effect
        /// </summary>
        public BaseModel Source { get; private set; }
        /// <summary>
        /// The number of times this status effect can be used before being expired
        /// </summary>
        public int? NumberOfUses
        {
            get;
            set;
        }
        /// <summary>
        /// The type of status effect used here
        /// </summary>
        public StatusEffectType StatusEffectType {
            get;
            protected set;
        }

        public override string Title { get { return string.Format("Status Effect: Source-{0} Uses-{1}", Source, NumberOfUses); } }

        /// <summary>
        /// Constructor - initializes new status effects
        /// </summary>
        /// <param name="source"></param>
        /// <param name="numberOfUses"></param>
        public StatusEffect(BaseModel source, int? numberOfUses = null)
        {
            Source = source;
            NumberOfUses = numberOfUses;
            // The identifier combines the runtime type, the source identifier and the starting use
            // count, so it does not change when NumberOfUses changes later. Two effects of the
            // same type from the same source with the same count get equal identifiers.
            Identifier = $"{GetType()}-{this.Source?.Identifier}-{NumberOfUses}";
        }

        public override string ToString()
        {
            return string.Format("[StatusEffect: Source={0}, NumberOfUses={1}]", Source.Title, NumberOfUses);
        }
    }
}
