/*
 * Pairs a Power model with the controller that owns it: a spirit for innate powers, otherwise a
 * power card whose location owner is the spirit. Most properties read straight through to the
 * Power, but Speed and range are asked of the GameController. GetPowerTargetChoices turns
 * TargetType and range into a list of reachable lands or spirits, or filters a caller's
 * candidates. UsePower is the entry point that each concrete power subclass must override, because
 * the base version throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class PowerController : BaseController, DamageSource  
    {
        #region Propert Overrides

        public override BaseModel BaseModel
        {
            get
            {
                return Power;
            }
        }

        #endregion Propert Overrides

        #region Properties

        public Power Power { get; private set; }
        public BaseController OwnerController { get; private set; }

        public IEnumerable<string> Body { get { return Power.Body; } }
        public IEnumerable<PowerElementOption> PowerElementOptions { get { return Power.PowerElementOptions; } }
        public PowerType PowerType { get { return Power.PowerType; } }
        public int? RangeDistance { get { return Power.RangeDistance; } }
        public IEnumerable<LandType> RangeLandTypes { get { return Power.RangeLandTypes; } }
        public bool RangeSacredSite { get { return Power.RangeSacredSite; } }
        /// <summary>
        /// When a GameController is present its GetPowerSpeed answer (called with a null first
        /// argument) wins over the model value; only without one is Power.Speed returned.
        /// </summary>
        public bool Speed
        {
            get
            {
                if (GameController != null)
                {
                    return GameController.GetPowerSpeed(null, this);
                }
                return Power.Speed;
            }
        }
        public TargetType TargetType { get { return Power.TargetType; } }
        public override string Title { get { return Power.Title; } }

        /// <summary>
        /// For non-innate powers the owner must be a PowerCardController; the null-conditional
        /// yields null when that card has no owner location.
        /// </summary>
        public virtual SpiritController OwnerSpiritController
        {
            get
            {
                if (PowerType == PowerType.Innate)
                {
                    return OwnerController as SpiritController;
                }
                else
                {
                    return (OwnerController as PowerCardController).OwnerLocationController?.Owner as SpiritController;
                }
            }
        }
        public PowerCardController OwnerPowerCardController { get { return OwnerController as PowerCardController; } }

        /// <summary>
        /// Any target type other than the two spirit types counts as a land target.
        /// </summary>
        public bool DoesTargetLand { get { return !DoesTargetSpirit; } }
        public bool DoesTargetSpirit { get { return (TargetType == TargetType.AnySpirit || TargetType == TargetType.AnotherSpirit); } }

        /// <summary>
        /// Unlike Speed, these two read Power.Speed directly and do not go through
        /// GameController.GetPowerSpeed.
        /// </summary>
        public bool IsFastPower { get { return Power.Speed; } }
        public bool IsSlowPower { get { return !Power.Speed; } }

        public bool CanBeRepeatedThisTurn { get { return Power.CanBeRepeatedThisTurn; } }
        #endregion Properties

        #region DamageSource

        /// <summary>
        /// Powers supply no fixed damage amount as a DamageSource.
        /// </summary>
        public int? DamageToDeal { get { return null; } }

        #endregion DamageSource

        #region PieceController

        public bool IsSpirit { get { return false; } }
        public bool IsIslandPiece { get { return false; } }
        public bool IsPower { get { return true; } }
        public bool IsScenario { get { return false; } }

        #endregion PieceController

        #region PowerType

        public bool IsInnate { get { return PowerType == PowerType.Innate; } }
        public bool IsUnique { get { return PowerType == PowerType.Unique; } }
        public bool IsMajor { get { return PowerType == PowerType.Major;    } }
        public bool IsMinor { get { return PowerType == PowerType.Minor;    } }

        #endregion PowerType

        #region Flags

        public bool IsResolving { get; private set; }
        /// <summary>
        /// Kept in the controller's property store under SkipToAddBlightKey and reads as false
        /// until it is set.
        /// </summary>
        public bool SkipToAddBlight
        {
            get { return GetPropertyBool(SkipToAddBlightKey, false); }
            set { SetPropertyBool(SkipToAddBlightKey, value); }
        }

        #endregion Flags

        #region KeyValueStore keys

        private string SkipToAddBlightKey = "SkipToAddBlightKey";

        #endregion KeyValueStore keys

        #region Constructors

        /// <summary>
        /// The owner decides how OwnerSpiritController is resolved, so it must match PowerType: a
        /// SpiritController for innate powers, a PowerCardController for all others.
        /// </summary>
        public PowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController)
        {
            this.OwnerController = powerOwner;
            this.Power = power;
        }

        #endregion Constructors

        #region Public Methods

        public void SetIsResolving(bool isResolving)
        {
            IsResolving = isResolving;
        }

        #endregion Public Methods

        #region Actions

        /// <summary>
        /// Each concrete power overrides this; the message names the Identifier so the missing
        /// subclass, Identifier plus "PowerController", can be found.
        /// </summary>
        public virtual IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            throw new NotImplementedException("Power not defined: " + Identifier + ". You probably need to create a " + Identifier + "PowerController class.");
        }

        #endregion Actions

        #region RuleChecking

        /// <summary>
        /// Get a list of all valid targets for this power.
        /// </summary>
        /// <param name="specificTargets"> Use these targets instead of generating all choices. </param>
        public IEnumerable<PowerTargetController> GetPowerTargetChoices(IEnumerable<PowerTargetController> specificTargets = null, int? overrideRange = null)
        {
            // The switch sets exactly one of the two criteria: spirit criteria for spirit target
            // types, land criteria for every other type.
            Func<SpiritController, bool> targetSpiritCriteria = null;
            Func<LandController, bool> targetLandCriteria = null;
            IEnumerable<LandController> specificLandTargets = null;
            // Non-land entries in specificTargets are dropped, so only lands can be validated
            // here.
            if (specificTargets != null)
            {
                specificLandTargets = specificTargets.Where(pt => pt is LandController).Cast<LandController>();
            }
            switch (TargetType)
            {
                case TargetType.AnySpirit:
                    targetSpiritCriteria = s => true;
                    break;
                case TargetType.AnotherSpirit:
                    // In solo mode the owning spirit may target itself even with AnotherSpirit.
                    targetSpiritCriteria = s => GameController.IsSoloMode || s != OwnerSpiritController;
                    break;
                default:
                    targetLandCriteria = l => l.DoesMatchTargetType(this, TargetType);
                    break;
            }
            // Range comes from the GameController rather than RangeDistance, and a non-null
            // overrideRange replaces it.
            int? range = GameController.GetPowerRange(this, null);
            // Override the range, if set
            if (overrideRange != null)
            {
                range = overrideRange;
            }
            // check the range of the power. if there is a range, ignore what the target type says
            if (range != null)
            {
                // A spirit-targeting power reaches this branch with no land criteria; after the
                // warning it accepts every land in range.
                if (targetLandCriteria == null)
                {
                    Log.Warning(GetType().Name + ".GetPowerTargetChoices should have targetLandCriteria set, but it was null.");
                    targetLandCriteria = l => true;
                }

                Func<LandController, bool> sacredSiteCriteria = l => true;
                Func<LandController, bool> landTypeCriteria = l => true;
                if (RangeSacredSite)
                {
                    sacredSiteCriteria = l => GameController.DoesLandContainSacredSiteOfSpirit(l, OwnerSpiritController, true);
                }
                if (RangeLandTypes != null && RangeLandTypes.Any())
                {
                    landTypeCriteria = l => RangeLandTypes.Contains(GameController.GetLandType(l));
                }
                // Origin lands: the owner must have presence there, plus a sacred site when
                // RangeSacredSite is set and a matching land type when RangeLandTypes is
                // non-empty. For example, a range 1 power that needs a sacred site reaches the
                // lands within 1 of each land holding that spirit's sacred site.
                Func<LandController, bool> spiritPresenceCriteria = l => l.PresenceOfSpirit(OwnerSpiritController, true, true) > 0 && sacredSiteCriteria(l) && landTypeCriteria(l);
                // if a specific target was provided, then we're validating a valid target
                if (specificLandTargets == null)
                {
                    // not came up with an initial list yet, so we'd like to get all targets in range

                    // All of the Lands have spirit presence
                    IEnumerable<LandController> landsWithSpiritsPresencesThatMatch = FindLandControllers(spiritPresenceCriteria);
                    // Then we're disregarding the lands that don't match the criteria and then calc range
                    return GameController.GetLandsWithinRange(this, landsWithSpiritsPresencesThatMatch, range.Value, targetLandCriteria);
                }
                else
                {
                    // Supplied targets are only filtered by the target-type criteria here; the
                    // range walk is not run on them.
                    return specificLandTargets.Where(targetLandCriteria);
                }
            }
            else
            {
                // Without a range, every spirit or land on the board that matches the criteria is
                // a choice.
                if (targetSpiritCriteria != null)
                {
                    return FindSpiritControllers(targetSpiritCriteria);
                }
                else if (targetLandCriteria != null)
                {
                    return FindLandControllers(targetLandCriteria);
                }
                else
                {
                    Log.Warning(GetType().Name + ".GetPowerTargetChoices should have either targetLandCriteria or spiritCriteria set, but they were both null.");
                    return null;
                }
            }
        }
        #endregion RuleChecking

        #region Methods

        /// <summary>
        /// Returns true as soon as one standalone option (RequiresAnotherElementOption false) has
        /// every cost element covered by the owner's Elements. For example, an option costing 2
        /// Fire and 1 Air fails for a spirit with 3 Fire and 0 Air, and the next option is tried.
        /// No options gives false, and an option with no cost elements gives true.
        /// </summary>
        public bool DoesSpiritHavePowerElements()
        {
            // Check for the first property element option that is used.
            foreach (PowerElementOption o in PowerElementOptions.Where(p => p.RequiresAnotherElementOption == false))
            {
                if (o != null) // In case we don't find one.
                {
                    bool isAvailable = true;
                    foreach (ElementType type in o.CostElements.Keys)
                    {
                        int cost = o.CostElements[type];
                        if (OwnerSpiritController.Elements[type] < cost)
                        {
                            isAvailable = false;
                            break;
                        }
                    }
                    if (isAvailable)
                    {
                        return true;
                    }
                }
                
            }
            return false;
        }

        /// <summary>
        /// By default the power never qualifies for a reflection response; subclasses override to
        /// opt in.
        /// </summary>
        public virtual bool CheckReflectionCriteria(BaseController source, ReflectionStatusEffectController sourceEffect, GameAction action, PowerTargetController originalTarget, bool useElements)
        {
            return false;
        }

        /// <summary>
        /// Default reflection response does nothing; it only runs in subclasses that override
        /// CheckReflectionCriteria.
        /// </summary>
        public virtual IEnumerator PerformReflectionResponse(BaseController source, ReflectionStatusEffectController sourceEffect, GameAction action, PowerTargetController originalTarget, bool useElements)
        {
            yield return null;
        }

        /// <summary>
        /// Base powers have no element threshold, so any target and element set passes.
        /// </summary>
        public virtual bool DoesPowerHaveRequiredElements(PowerTargetController target, Dictionary<ElementType, int> elementsInUse = null)
        {
            return true;
        }
        #endregion Methods
    }
}
