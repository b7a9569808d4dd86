/*
 * Controller that wraps a Land model so the land can be a damage target and a power target. Most
 * properties forward straight to the Land. Land-type checks other than Ocean, the defence value
 * and adjacency are asked of GameController and its IslandController instead of read from the
 * model. DamageTargets caches the island pieces in play followed by the land itself, and
 * DoesMatchTargetType maps each power-targeting rule onto these checks. Damage is read-only here.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class LandController : LocationController, DamageTargetController, PowerTargetController
    {
        /// <summary>
        /// Cache behind DamageTargets. It is null until first read, and its last entry is always
        /// this land.
        /// </summary>
        private List<DamageTargetController> _damageTargets;

        public override BaseModel BaseModel { get { return Land; } }

        public Land Land
        {
            get
            {
                return Location as Land;
            }
        }

        public DamageTarget DamageTargetModel
        {
            get
            {
                return Land;
            }
        }

        public PowerTarget PowerTarget
        {
            get
            {
                return Land;
            }
        }

        public IslandBoardController OwnerBoard
        {
            get
            {
                return FindIslandBoardController(Land.OwnerBoard);
            }
        }

        public int MaxHealth
        {
            get
            {
                return Land.MaxHealth;
            }
        }

        public int DamageTaken
        {
            get
            {
                return Land.DamageTaken;
            }
        }

        /// <summary>
        /// Same as DamageTaken, because this controller keeps no separate pretend value. The same
        /// holds for CurrentPretendHealth and GetCurrentHealth.
        /// </summary>
        public int PretendDamageTaken
        {
            get
            {
                return DamageTaken;
            }
        }

        public int CurrentHealth
        {
            get
            {
                return Land.CurrentHealth;
            }
        }

        public int CurrentPretendHealth
        {
            get
            {
                return CurrentHealth;
            }
        }

        public LandType LandType
        {
            get
            {
                return Land.LandType;
            }
        }

        public int LandNumber
        {
            get
            {
                return Land.LandNumber;
            }
        }

        public IEnumerable<int> AdjacentLandNumbers
        {
            get
            {
                return Land.AdjacentLandNumbers;
            }
        }

        public IEnumerable<string> CornerLandForBoards
        {
            get
            {
                return Land.CornerLandForBoards;
            }
        }

        public int InitialDahan
        {
            get
            {
                return Land.InitialDahan;
            }
        }

        public int InitialExplorers
        {
            get
            {
                return Land.InitialExplorers;
            }
        }

        public int InitialTowns
        {
            get
            {
                return Land.InitialTowns;
            }
        }

        public int InitialCities
        {
            get
            {
                return Land.InitialCities;
            }
        }

        public int InitialBlight
        {
            get
            {
                return Land.InitialBlight;
            }
        }

        /// <summary>
        /// Reads the model's LandType directly, whereas the type checks below ask
        /// GameController.GetLandType for this land.
        /// </summary>
        public bool IsOcean
        {
            get
            {
                return LandType == LandType.Ocean;
            }
        }


        public bool IsJungle
        {
            get
            {
                return GameController.GetLandType(this) == LandType.Jungle;
            }
        }

        public bool IsMountain
        {
            get
            {
                return GameController.GetLandType(this) == LandType.Mountain;
            }
        }

        public bool IsSands
        {
            get
            {
                return GameController.GetLandType(this) == LandType.Sands;
            }
        }

        public bool IsWetland
        {
            get
            {
                return GameController.GetLandType(this) == LandType.Wetland;
            }
        }

        public int DefenseValue
        {
            get
            {
                // Computed by GameController for this land on every read, not stored on the model.
                return GameController.GetLandDefenseValue(this);
            }
        }

        public bool IsIslandPiece
        {
            get
            {
                return Land.IsIslandPiece;
            }
        }

        public LandController(GameController gameController, Land land) : base(gameController, land)
        {
        }

        /// <summary>
        /// Each null flag is passed unchanged to HasInvaders on every adjacent land, and adjacency
        /// is looked up with a null source.
        /// </summary>
        public bool HasInvadersOnAdjacentLands(bool? explorers = null, bool? towns = null, bool? cities = null)
        {
            return GetAdjacentLands(null).Where(l => l.HasInvaders(explorers, towns, cities)).Any();
        }


        /// <summary>
        /// Built on first access and then cached. Island pieces in play at that moment come first
        /// and the land itself is last. The list is rebuilt whenever the island pieces in play
        /// change.
        /// </summary>
        public IEnumerable<DamageTargetController> DamageTargets
        {
            get
            {
                // Rebuild when there is no cache yet, or when the entries before the trailing land
                // no longer equal the pieces in play, in order. For example, if the cache is [A,
                // B, land] and only A is now in play, [A, B] is compared against [A] and the list
                // is rebuilt as [A, land]. The null check comes first so Count is never read on a
                // null list.
                if (_damageTargets == null || !_damageTargets.Take(_damageTargets.Count - 1).SequenceEqual(IslandPieceControllersInPlay))
                {
                    _damageTargets = new List<DamageTargetController>();

                    _damageTargets.AddRange(IslandPieceControllersInPlay);
                    _damageTargets.Add(this);
                }

                return _damageTargets;
            }
        }

        public void SetDamageTaken(int damage)
        {
            // Only logs a warning. Damage is not changed, so callers must change it on the Land
            // model.
            Log.Warning(GetType().Name + ".SetDamageTaken was called directly, but this change can only be done in the model.");
        }

        public bool DoesMatchTargetType(BaseController source, TargetType type)
        {
            // Coastal and Inland take the source because they check what is in play and adjacent
            // for it. Any type not listed falls through to false.
            switch (type)
            {
                case TargetType.AnyLand:            return true;
                case TargetType.Coastal:            return IsCoastal(source);
                case TargetType.Inland:             return IsInland(source);
                case TargetType.Jungle:             return IsJungle;
                case TargetType.JungleWetland:      return IsJungle || IsWetland;
                case TargetType.MountainJungle:     return IsJungle || IsMountain;
                case TargetType.MountainWetland:    return IsMountain || IsWetland;
                case TargetType.LandWithBlight:     return HasBlight;
                case TargetType.LandWithDahan:      return HasDahan;
                case TargetType.LandWithInvaders:   return HasInvaders();
                case TargetType.LandWithNoBlight:   return !HasBlight;
                case TargetType.LandWithNoInvaders: return !HasInvaders();
                case TargetType.Mountain:           return IsMountain;
                case TargetType.Ocean:              return IsOcean;
                case TargetType.Sands:              return IsSands;
                case TargetType.Wetland:            return IsWetland;
                case TargetType.LandWithCity:       return HasCities;
            }
            return false;
        }

        public override string ToString()
        {
            return Title;
        }

        public bool IsCoastal(BaseController source)
        {
            // Where is deferred, so the ocean lands of the owner board's island are enumerated
            // only if the check on the next line fails.
            IEnumerable<LandController> ocean = OwnerBoard.OwnerIsland.LandControllers.Where(l => l.LandType == LandType.Ocean);
            // An ocean land counts as coastal itself when it is in play for the source. Otherwise
            // a land is coastal only if some ocean lists it among its adjacent lands.
            if (IsOcean && GameController.IsLandInPlay(source, this)) return true;
            return ocean.Any(o => o.GetAdjacentLands(source).Contains(this));
        }
        public bool IsInland(BaseController source)
        {
            // Plain negation, so any land that fails the coastal check is inland, including an
            // ocean that is not in play and not next to another ocean.
            return !IsCoastal(source);            
        }

        public IEnumerable<LandController> GetAdjacentLands(BaseController source)
        {
            return GameController.IslandController.GetAdjacentLands(source, this);
        }

        /// <summary>
        /// The flag is ignored, and the real current health is always returned.
        /// </summary>
        public int GetCurrentHealth(bool usePretendHealth)
        {
            return CurrentHealth;
        }
    }
}
