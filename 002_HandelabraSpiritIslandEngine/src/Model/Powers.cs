/*
 * Models a power during play on top of its static PowerDefinition, along with the
 * element-threshold options it carries. Power reads its title, body, type, range, target and
 * default speed through the definition. It adds mutable play state: a speed that can be overridden
 * and reset, a duplicate-free set of sources allowing a repeat, and a duplicate-free set of
 * spirits tied to it through rules. SetDefinition builds or refreshes one PowerElementOption per
 * option definition. Each option exposes eight element costs, which fall back to zero when it has
 * no option definition.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

#endregion

namespace Handelabra.SpiritIsland.Engine.Model
{
    /// <summary>
    /// A Power is owned either by a spirit, for innate powers, or by the power card that carries
    /// it. OwnerSpirit resolves both cases to the spirit.
    /// </summary>
    [Serializable]
    public class Power : BaseModel
    {
        /// <summary>
        /// The `as` cast yields null if the base definition is not a PowerDefinition.
        /// </summary>
        public new PowerDefinition PowerDefinition
        {
            get
            {
                return BaseDefinition as PowerDefinition;
            }
        }
        private List<PowerElementOption> _powerElementOptions;

        /**
         * PropertiesFromDefinition
         */
        public override string Title
        {
            get
            {
                return PowerDefinition.Title;
            }
        }
        public IEnumerable<string> Body
        {
            get
            {
                return PowerDefinition.Body;
            }
        }
        public PowerType PowerType
        {
            get
            {
                return PowerDefinition.PowerType;
            }
        }

        /// <summary>
        /// This and the range and target members around it hide base members with `new`. Code
        /// holding a Power reference gets the definition's value, while code holding a BaseModel
        /// reference still gets the base member.
        /// </summary>
        public new bool RangeSacredSite
        {
            get
            {
                return PowerDefinition.RangeSacredSite;
            }
        }

        public new IEnumerable<LandType> RangeLandTypes
        {
            get
            {
                return PowerDefinition.RangeLandTypes;
            }
        }

        public new int? RangeDistance
        {
            get
            {
                return PowerDefinition.RangeDistance;
            }
        }

        public new TargetType TargetType
        {
            get
            {
                return PowerDefinition.TargetType;
            }
        }
        public virtual Spirit OwnerSpirit
        {
            get
            {
                // An innate power's owner is the spirit itself. Any other power is owned by a
                // card, and its spirit is the owner of the location holding that card.
                if (PowerType == PowerType.Innate)
                {
                    return (Owner as Spirit);
                }
                else
                {
                    // The null-conditional chain yields null if the owner is not a card, the card
                    // has no location, or the location's owner is not a spirit.
                    return (Owner as PowerCard)?.OwnerLocation?.Owner as Spirit;
                }
            }
        }
        public BaseModel Owner { get; private set; }
        public IEnumerable<PowerElementOption> PowerElementOptions { get { return _powerElementOptions; } }
        public IEnumerable<BaseModel> RepeatList { get { return _repeatList; } }
        /// <summary>
        /// Starts at the definition's speed and changes only through SetPowerSpeed and
        /// ResetPowerSpeed.
        /// </summary>
        public bool Speed { get; private set; }
        /// <summary>
        /// True while at least one source has granted a repeat. ClearRepeatList sets it back to
        /// false.
        /// </summary>
        public bool CanBeRepeatedThisTurn { get { return _repeatList.Any(); } }

        private List<BaseModel> _repeatList;
        /// <summary>
        /// Creates the list when the field is null, so this getter never returns null. The methods
        /// below go through it before touching the field.
        /// </summary>
        public IEnumerable<Spirit> SpiritRuleList { get { if (_spiritRuleList == null) { _spiritRuleList = new List<Spirit>(); } return _spiritRuleList; }  }
        private List<Spirit> _spiritRuleList; 

        public Power(PowerDefinition definition, BaseModel owner)
        {
            Owner = owner;

            _repeatList = new List<BaseModel>();
            _spiritRuleList = new List<Spirit>();
            
            // Owner and both lists are set before SetDefinition. ResetPowerSpeed runs after it
            // because it reads PowerDefinition.
            SetDefinition(definition);
            ResetPowerSpeed();
        }
        /// <summary>
        /// Reuses existing option objects by position and appends new ones past the end. Example:
        /// with two options already built and a definition listing three, options 0 and 1 receive
        /// the new definitions and a third option is added.
        /// </summary>
        public override void SetDefinition(BaseDefinition definition)
        {
            base.SetDefinition(definition);
            if (_powerElementOptions == null)
            {
                _powerElementOptions = new List<PowerElementOption>();
            }

            // A definition with no option definitions leaves the list unchanged, which is empty
            // for a new power.
            if (PowerDefinition.PowerElementOptionDefinitions != null)
            {
                for (int i = 0; i < PowerDefinition.PowerElementOptionDefinitions.Count(); i++)
                {
                    var powerelementOptionDefinition = PowerDefinition.PowerElementOptionDefinitions.ElementAt(i);
                    if (_powerElementOptions.Count() > i)
                    {
                        _powerElementOptions[i].SetDefinition(powerelementOptionDefinition);
                    }
                    else
                    {
                        _powerElementOptions.Add(new PowerElementOption(powerelementOptionDefinition));
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the list free of duplicates, so adding the same source twice has no effect.
        /// Removing a source that is absent also does nothing.
        /// </summary>
        public void AddToRepeatList(BaseModel source)
        {
            if (!_repeatList.Contains(source))
            {
                _repeatList.Add(source);
            }
        }

        public void RemoveFromRepeatList(BaseModel source)
        {
            if (_repeatList.Contains(source))
            {
                _repeatList.Remove(source);
            }
        }

        public void ClearRepeatList()
        {
            _repeatList.Clear();
        }

        public void SetPowerSpeed (bool newSpeed)
        {
            Speed = newSpeed;
        }

        /// <summary>
        /// Undoes any SetPowerSpeed override by reading the speed from the definition again.
        /// </summary>
        public void ResetPowerSpeed ()
        {
            Speed = PowerDefinition.Speed;
        }

        public void AddToSpiritRuleList(Spirit source)
        {
            // Reading SpiritRuleList first makes sure the field exists before Add. Spirits already
            // in the list are ignored.
            if (!SpiritRuleList.Contains(source))
            {
                _spiritRuleList.Add(source);
            }
        }
        public void RemoveFromSpiritRuleList(Spirit source)
        {
            if (SpiritRuleList.Contains(source))
            {
                _spiritRuleList.Remove(source);
            }
        }
        public void ClearSpiritRuleList()
        {
            // The getter never returns null, so this check always passes. Reading it also creates
            // the field if needed before Clear.
            if (SpiritRuleList != null)
            {
                _spiritRuleList.Clear();
            }
        }
    }

    /// <summary>
    /// One element-threshold option of a power, with its costs and body text taken from its
    /// definition.
    /// </summary>
    [Serializable]
    public class PowerElementOption : BaseModel
    {
        /**
         * PropertiesFromDefinition
         */
        public override string Title
        {
            get
            {
                // The body is appended after the element costs in brackets. When there is no
                // definition, Body is null, and concatenating null adds nothing.
                return "[" + ElementsToString() + "]: "  + Body;
            }
        }
        /// <summary>
        /// Not serialized, so a deserialized option has no cache, and CostElements rebuilds it on
        /// first access.
        /// </summary>
        [NonSerialized]
        private Dictionary<ElementType, int> _costElements;
        private PowerElementOptionDefinition PowerElementOptionDefinition
        {
            get
            {
                return BaseDefinition as PowerElementOptionDefinition;
            }
        }
        /// <summary>
        /// This and the other Cost properties return 0 when BaseDefinition is missing or is not an
        /// option definition, so callers can compare costs without null checks.
        /// </summary>
        public int CostSun
        {
            get
            {
                if (PowerElementOptionDefinition == null)
                {
                    return 0;
                }
                return PowerElementOptionDefinition.CostSun;
            }
        }
        public int CostMoon
        {
            get
            {
                if (PowerElementOptionDefinition == null)
                {
                    return 0;
                }
                return PowerElementOptionDefinition.CostMoon;
            }
        }

        public int CostFire
        {
            get
            {
                if (PowerElementOptionDefinition == null)
                {
                    return 0;
                }
                return PowerElementOptionDefinition.CostFire;
            }
        }
        public int CostAir
        {
            get
            {
                if (PowerElementOptionDefinition == null)
                {
                    return 0;
                }
                return PowerElementOptionDefinition.CostAir;
            }
        }
        public int CostWater
        {
            get
            {
                if (PowerElementOptionDefinition == null)
                {
                    return 0;
                }
                return PowerElementOptionDefinition.CostWater;
            }
        }
        public int CostEarth
        {
            get
            {
                if (PowerElementOptionDefinition == null)
                {
                    return 0;
                }
                return PowerElementOptionDefinition.CostEarth;
            }
        }
        public int CostPlant
        {
            get
            {
                if (PowerElementOptionDefinition == null)
                {
                    return 0;
                }
                return PowerElementOptionDefinition.CostPlant;
            }
        }
        public int CostAnimal
        {
            get
            {
                if (PowerElementOptionDefinition == null)
                {
                    return 0;
                }
                return PowerElementOptionDefinition.CostAnimal;
            }
        }
        public string Body
        {
            get
            {
                if (PowerElementOptionDefinition == null)
                {
                    return null;
                }
                return PowerElementOptionDefinition.Body;
            }
        }
        /// <summary>
        /// Built once from the eight Cost properties on first access, then the same dictionary is
        /// returned on every later read. Every element has a key, including those that cost 0.
        /// </summary>
        public Dictionary<ElementType, int> CostElements {
            get
            {
                if (_costElements == null)
                {
                    _costElements = new Dictionary<ElementType, int>();
                    _costElements.Add(ElementType.Sun, CostSun);
                    _costElements.Add(ElementType.Moon, CostMoon);
                    _costElements.Add(ElementType.Fire, CostFire);
                    _costElements.Add(ElementType.Air, CostAir);
                    _costElements.Add(ElementType.Water, CostWater);
                    _costElements.Add(ElementType.Earth, CostEarth);
                    _costElements.Add(ElementType.Plant, CostPlant);
                    _costElements.Add(ElementType.Animal, CostAnimal);
                }

                return _costElements;
            }
        }

        public bool RequiresAnotherElementOption
        {
            get {
                return PowerElementOptionDefinition.RequiresAnotherElementOption;
            }
        }

        public PowerElementOption(PowerElementOptionDefinition definition)
        {
            SetDefinition(definition);
        }

        /// <summary>
        /// Gives the same values as CostElements without building the dictionary. Any element type
        /// outside the eight listed costs 0.
        /// </summary>
        public int GetCost(ElementType elementType)
        {
            switch (elementType)
            {
                case ElementType.Sun:
                    return CostSun;
                case ElementType.Moon:
                    return CostMoon;
                case ElementType.Fire:
                    return CostFire;
                case ElementType.Air:
                    return CostAir;
                case ElementType.Water:
                    return CostWater;
                case ElementType.Earth:
                    return CostEarth;
                case ElementType.Plant:
                    return CostPlant;
                case ElementType.Animal:
                    return CostAnimal;
                default:
                    return 0;
            }
        }

        public string ElementsToString()
        {
            List<string> elementCosts = new List<string>();
            foreach (var elementType in CostElements.Keys)
            {
                int elementCost = CostElements[elementType];
                // Zero costs are skipped, so only required elements appear. Example: Sun 2 and
                // Water 1 produce "Sun x 2" and "Water x 1", which ToCommaList then joins into one
                // string.
                if (elementCost > 0)
                {
                    elementCosts.Add(String.Format("{0} x {1}", elementType, elementCost));
                }
            }

            return elementCosts.ToCommaList(); 
        }
    }
}
