/*
 * Models a spirit in play. The constructor wraps a SpiritDefinition and builds runtime objects
 * from it: growth options, both presence tracks, innate powers and special rules. It then creates
 * the spirit's seven card locations and its thirteen presence pieces, which start out of game.
 * SetDefinition can run again on an existing spirit, as Deserialize does after looking the
 * definition up by Identifier, so it updates existing objects by position and creates only the
 * missing ones. Energy, remaining card plays and the eight element counts change only through
 * their Adjust methods. GrowthOption and SpecialRule read their text from their definitions, and
 * GainEnergyJournalEntry records one energy gain.
 */
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class Spirit:
        BaseModel,
        DamageSource,
        PowerTarget
    {
        /// <summary>
        /// The outer list has one group per entry of GrowthOptionDefinitions, and each inner list
        /// holds that group's options. Both are kept in definition order so SetDefinition can match
        /// them by index.
        /// </summary>
        private List<List<GrowthOption>> _spiritGrowthOptions;

        /// <summary>
        /// Holds the nodes reachable from "Energy1" in the depth-first order MakePresenceTrackNodes
        /// visits them. Intersection nodes here are the same instances as on the card-play track.
        /// </summary>
        private List<PresenceTrackNode> _presenceTrackEnergy;

        /// <summary>
        /// Holds the nodes reachable from "CardPlays1"; any intersection node is reused from the
        /// energy track rather than created again.
        /// </summary>
        private List<PresenceTrackNode> _presenceTrackCardPlays;

        private List<Power> _innatePowers;

        private List<SpecialRule> _specialRules;

        /// <summary>
        /// Thirteen pieces, created once in CreatePresence and placed in OutOfGame.
        /// </summary>
        private List<Presence> _presence;

        public int Energy { get; private set; }


        public int RemainingCardPlays { get; private set; }


        /// <summary>
        /// Stays null while no definition has supplied an always-available growth option.
        /// </summary>
        public GrowthOption AlwaysSpiritGrowthOption { get; private set; }

        public IEnumerable<IEnumerable<GrowthOption>> GrowthOptions
        {
            get
            {
                return _spiritGrowthOptions;
            }
        }

        public IEnumerable<PresenceTrackNode> PresenceTrackEnergy
        {
            get
            {
                return _presenceTrackEnergy;
            }
        }

        public IEnumerable<PresenceTrackNode> PresenceTrackCardPlays
        {
            get
            {
                return _presenceTrackCardPlays;
            }
        }

        public IEnumerable<Power> InnatePowers
        {
            get
            {
                return _innatePowers;
            }
        }

        public IEnumerable<SpecialRule> SpecialRules
        {
            get
            {
                return _specialRules;
            }
        }

        public Location PlayArea { get; private set; }

        public Location Deck { get; private set; }

        public Location Discard { get; private set; }

        public Location Hand { get; private set; }

        public Location PowerProgressionDeck { get; private set; }

        public Location OutOfGame { get; private set; }

        public Location RevealLocation { get; private set; }

        public int ElementsSun { get; private set; }

        public int ElementsMoon { get; private set; }

        public int ElementsFire { get; private set; }

        public int ElementsAir { get; private set; }

        public int ElementsWater { get; private set; }

        public int ElementsEarth { get; private set; }

        public int ElementsPlant { get; private set; }

        public int ElementsAnimal { get; private set; }

        public IslandBoard StartingIslandBoard { get; private set; }

        public IEnumerable<Presence> Presence
        {
            get
            {
                return _presence;
            }
        }

        public SpiritPhaseStatus? SpiritPhaseStatus { get; private set; }

        public bool SpiritUsesPowerProgression { get; private set; }

        public SpiritDefinition SpiritDefinition
        {
            get
            {
                // Null if the stored definition is not a SpiritDefinition; the delegating
                // properties below then throw NullReferenceException.
                return BaseDefinition as SpiritDefinition;
            }
        }

        public override string Title
        {
            get
            {
                return SpiritDefinition.Title;
            }
        }

        public string ShortTitle
        {
            get
            {
                return SpiritDefinition.ShortTitle;
            }
        }

        public IEnumerable<string> Backstory
        {
            get
            {
                return SpiritDefinition.Backstory;
            }
        }

        public string Setup
        {
            get
            {
                return SpiritDefinition.Setup;
            }
        }

        public IEnumerable<string> PlayStyle
        {
            get
            {
                return SpiritDefinition.PlayStyle;
            }
        }

        public Complexity Complexity
        {
            get
            {
                return SpiritDefinition.Complexity;
            }
        }

        public int ComplexityValue
        {
            get
            {
                return SpiritDefinition.ComplexityValue;
            }
        }

        public IEnumerable<PresenceTrackNode> PresenceTrackNodes
        {
            get
            {
                // Union already drops intersection nodes that both tracks hold, so every node of
                // either track appears once.
                return _presenceTrackEnergy.Union(_presenceTrackCardPlays).Distinct();
            }
        }

        public bool IsCurrentlyUsingPowerProgression
        {
            get
            {
                // True when the spirit was created for power progression or when its progression
                // deck still holds any card.
                return (SpiritUsesPowerProgression || PowerProgressionDeck.Cards.Any());
            }
        }

        public IEnumerable<string> UniquePowerCardIdentifiers
        {
            get
            {
                return SpiritDefinition.UniquePowerCardIdentifiers;
            }
        }

        public IEnumerable<string> PowerProgressionIdentifiers
        {
            get
            {
                return SpiritDefinition.PowerProgressionIdentifiers;
            }
        }

        /// <summary>
        /// Always null: a spirit as a damage source carries no fixed amount.
        /// </summary>
        public int? DamageToDeal
        {
            get
            {
                return null;
            }
        }

        public string SpiritUniqueActionDescription
        {
            get
            {
                return SpiritDefinition.SpiritUniqueActionDescription;
            }
        }

        public Dictionary<ElementType, int> Elements
        {
            get
            {
                // Built from the eight element counts each time the property is read.
                return new Dictionary<ElementType, int>
                {
                    { ElementType.Sun, ElementsSun },
                    { ElementType.Moon, ElementsMoon },
                    { ElementType.Fire, ElementsFire },
                    { ElementType.Air, ElementsAir },
                    { ElementType.Water, ElementsWater },
                    { ElementType.Earth, ElementsEarth },
                    { ElementType.Plant, ElementsPlant },
                    { ElementType.Animal, ElementsAnimal },
                };
            }
        }

        /// <summary>
        /// Fixed answers that mark this PowerTarget as a spirit rather than an island piece, a
        /// power or a scenario.
        /// </summary>
        public bool IsSpirit
        {
            get
            {
                return true;
            }
        }

        public bool IsIslandPiece
        {
            get
            {
                return false;
            }
        }

        public bool IsPower
        {
            get
            {
                return false;
            }
        }

        public bool IsScenario { get { return false; } }

        public int NumberOfGrowthGroupsToUse
        {
            get
            {
                return SpiritDefinition.NumberOfGrowthGroupsToUse;
            }
        }

        public int Offense
        {
            get
            {
                return SpiritDefinition.Offense;
            }
        }

        public int Control
        {
            get
            {
                return SpiritDefinition.Control;
            }
        }

        public int Fear
        {
            get
            {
                return SpiritDefinition.Fear;
            }
        }

        public int Defense
        {
            get
            {
                return SpiritDefinition.Defense;
            }
        }

        public int Utility
        {
            get
            {
                return SpiritDefinition.Utility;
            }
        }

        public string ArtistName
        {
            get
            {
                return SpiritDefinition.ArtistName;
            }
        }

        /// <summary>
        /// The lists must exist before SetDefinition fills them. SetDefinition runs before
        /// CreateLocations because location names use the definition's Identifier and Title.
        /// CreatePresence runs last because it puts the pieces into OutOfGame.
        /// </summary>
        public Spirit(SpiritDefinition definition, bool usePowerProgression = false)
        {
            _innatePowers = new List<Power>();
            _spiritGrowthOptions = new List<List<GrowthOption>>();
            _presenceTrackEnergy = new List<PresenceTrackNode>();
            _presenceTrackCardPlays = new List<PresenceTrackNode>();
            _specialRules = new List<SpecialRule>();

            SpiritUsesPowerProgression = usePowerProgression;

            SetDefinition(definition);

            CreateLocations();

            CreatePresence();
        }

        protected override void Deserialize()
        {
            // Resolves the definition from the cache by Identifier. SetDefinition then refreshes
            // the existing growth options, track nodes, powers and rules in place instead of
            // rebuilding them.
            SetDefinition(DefinitionCache.FindDefinitionByIdentifier<SpiritDefinition>(Identifier));
        }

        private void CreateLocations()
        {
            // Each location identifier is the spirit identifier plus a suffix, so identifier X
            // gives XPlayArea, XDeck, XDiscard and so on. Display names use the title instead.
            PlayArea = new Location(this, LocationType.PlayArea, SpiritDefinition.Identifier + "PlayArea", SpiritDefinition.Title + "'s Play Area");

            Deck = new Location(this, LocationType.Deck, SpiritDefinition.Identifier + "Deck", SpiritDefinition.Title + "'s Deck");

            Discard = new Location(this, LocationType.Discard, SpiritDefinition.Identifier + "Discard", SpiritDefinition.Title + "'s Discard");

            Hand = new Location(this, LocationType.Hand, SpiritDefinition.Identifier + "Hand", SpiritDefinition.Title + "'s Hand");

            PowerProgressionDeck = new Location(this, LocationType.ProgressionDeck, SpiritDefinition.Identifier + "ProgressionDeck", SpiritDefinition.Title + "'s Progression Deck");

            OutOfGame = new Location(this, LocationType.OutOfGame, SpiritDefinition.Identifier + "OutOfGame", SpiritDefinition.Title + "'s Out of Game");

            RevealLocation = new Location(this, LocationType.Reveal, SpiritDefinition.Identifier + "Reveal", SpiritDefinition.Title + "'s Reveal Location");
        }

        public override void SetDefinition(BaseDefinition definition)
        {
            base.SetDefinition(definition);

            // An existing always option is re-pointed at the new definition. If the new definition
            // has none, any existing option is left as it was.
            if (SpiritDefinition.AlwaysGrowthOptionDefinition != null)
            {
                if (AlwaysSpiritGrowthOption == null)
                    AlwaysSpiritGrowthOption = new GrowthOption(SpiritDefinition.AlwaysGrowthOptionDefinition);
                else
                    AlwaysSpiritGrowthOption.SetDefinition(SpiritDefinition.AlwaysGrowthOptionDefinition);
            }

            // Groups and options are matched by index: an existing object at [i][j] takes the new
            // definition and a missing one is created. Existing objects beyond the definition's
            // counts are kept.
            for (int i = 0; i < SpiritDefinition.GrowthOptionDefinitions.Count(); i++)
            {
                if (_spiritGrowthOptions.Count() <= i)
                    _spiritGrowthOptions.Add(new List<GrowthOption>());

                var options = SpiritDefinition.GrowthOptionDefinitions.ElementAt(i);
                for (int j = 0; j < options.Count(); j++)
                {
                    var option = options.ElementAt(j);

                    if (_spiritGrowthOptions[i].Count() > j)
                        _spiritGrowthOptions[i][j].SetDefinition(option);
                    else
                        _spiritGrowthOptions[i].Add(new GrowthOption(option));
                }
            }

            // An empty track is built by walking from its start node, while a populated one only
            // gets definitions for nodes that lack them. The energy track is built first, so
            // intersection nodes are created there and reused by the card-play walk.
            if (!_presenceTrackEnergy.Any())
                MakePresenceTrackNodes("Energy1", _presenceTrackEnergy, s => s.StartsWith("Energy") || s.StartsWith("Intersection"), true);
            else
                SetPresenceTrackNodeDefinitions(_presenceTrackEnergy);

            if (!_presenceTrackCardPlays.Any())
                MakePresenceTrackNodes("CardPlays1", _presenceTrackCardPlays, s => s.StartsWith("CardPlays") || s.StartsWith("Intersection"), true);
            else
                SetPresenceTrackNodeDefinitions(_presenceTrackCardPlays);

            // Uses the same index matching as growth options: existing powers receive the new
            // definition, and missing ones are created with this spirit passed in.
            for (int i = 0; i < SpiritDefinition.InnatePowerDefinitions.Count(); i++)
            {
                PowerDefinition powerDefinition = SpiritDefinition.InnatePowerDefinitions.ElementAt(i);

                if (InnatePowers.Count() > i)
                    _innatePowers[i].SetDefinition(powerDefinition);
                else
                    _innatePowers.Add(new Power(powerDefinition, this));
            }

            // Special rules are matched by index in the same way, updating existing rules and
            // appending new ones.
            for (int i = 0; i < SpiritDefinition.SpecialRuleDefinitions.Count(); i++)
            {
                SpecialRuleDefinition specialRuleDefinition = SpiritDefinition.SpecialRuleDefinitions.ElementAt(i);

                if (SpecialRules.Count() > i)
                    _specialRules[i].SetDefinition(specialRuleDefinition);
                else
                    _specialRules.Add(new SpecialRule(specialRuleDefinition));
            }
        }

        /// <summary>
        /// Walks depth-first from nodeIdentifier. It adds the node to storedResults, reusing an
        /// instance already on either track so that intersections are shared. It then recurses into
        /// each next identifier the criteria accept, and only after that links a newly created node
        /// to its successors, which are in storedResults by then. Only the first call marks its
        /// node as a starting node.
        /// </summary>
        private void MakePresenceTrackNodes(string nodeIdentifier, List<PresenceTrackNode> storedResults, Func<string, bool> nextNodeCriteria, bool isStartingNode)
        {
            PresenceTrackNodeDefinition nodeDefinition = SpiritDefinition.PresenceTrackNodeDefinitions.Where(n => n.Identifier == nodeIdentifier).FirstOrDefault();

            if (nodeDefinition != null)
            {
                PresenceTrackNode node = null;

                PresenceTrackNode presenceTrackNode = _presenceTrackEnergy.Union(_presenceTrackCardPlays).Where(n => n.Identifier == nodeDefinition.Identifier).FirstOrDefault();
                if (presenceTrackNode != null)
                {
                    storedResults.Add(presenceTrackNode);
                }
                else
                {
                    node = new PresenceTrackNode(this, nodeDefinition, isStartingNode);
                    storedResults.Add(node);
                }

                // Next identifiers the criteria reject are skipped, so the energy walk never
                // enters CardPlays nodes and the card-play walk never enters Energy nodes.
                if (nodeDefinition.NextNodeIdentifiers != null)
                {
                    foreach (var nextDefinition in nodeDefinition.NextNodeIdentifiers.Where(nextNodeCriteria))
                    {
                        MakePresenceTrackNodes(nextDefinition, storedResults, nextNodeCriteria, false);
                    }
                }

                // Only a node created in this call is linked here; a reused node keeps the links
                // it was given when it was created.
                if (node != null)
                    node.PointToNextNodes(storedResults);

                return;
            }

            // An unknown identifier adds nothing to storedResults, so the walk along that branch
            // ends here.
            Log.Error("MakePresenceTrackNodes could not find PresenceTrackNodeDefinition with identifier $" + nodeIdentifier + ".");
        }

        /// <summary>
        /// Fills in only nodes whose definition is null, matching them by identifier. A node with
        /// no matching definition stays without one.
        /// </summary>
        private void SetPresenceTrackNodeDefinitions(IEnumerable<PresenceTrackNode> nodes)
        {
            foreach (PresenceTrackNode node in nodes)
            {
                if (node.PresenceTrackNodeDefinition == null)
                {
                    PresenceTrackNodeDefinition nodeDefinition = SpiritDefinition.PresenceTrackNodeDefinitions.Where(n => n.Identifier == node.Identifier).FirstOrDefault();

                    if (nodeDefinition != null)
                    {
                        node.SetDefinition(nodeDefinition);
                    }
                }
            }
        }

        /// <summary>
        /// Adds adjustment to one element and clamps the count at zero: Fire 2 with adjustment -5
        /// gives -3, which becomes 0. An element type outside the switch changes no count and logs
        /// a warning.
        /// </summary>
        public void AdjustElement(ElementType element, int adjustment)
        {
            int result = 0;
            switch (element)
            {
                case ElementType.Sun:
                    ElementsSun += adjustment;
                    ElementsSun = Math.Max(0, ElementsSun);
                    result = ElementsSun;
                    break;
                case ElementType.Moon:
                    ElementsMoon += adjustment;
                    ElementsMoon = Math.Max(0, ElementsMoon);
                    result = ElementsMoon;
                    break;
                case ElementType.Fire:
                    ElementsFire += adjustment;
                    ElementsFire = Math.Max(0, ElementsFire);
                    result = ElementsFire;
                    break;
                case ElementType.Air:
                    ElementsAir += adjustment;
                    ElementsAir = Math.Max(0, ElementsAir);
                    result = ElementsAir;
                    break;
                case ElementType.Water:
                    ElementsWater += adjustment;
                    ElementsWater = Math.Max(0, ElementsWater);
                    result = ElementsWater;
                    break;
                case ElementType.Earth:
                    ElementsEarth += adjustment;
                    ElementsEarth = Math.Max(0, ElementsEarth);
                    result = ElementsEarth;
                    break;
                case ElementType.Plant:
                    ElementsPlant += adjustment;
                    ElementsPlant = Math.Max(0, ElementsPlant);
                    result = ElementsPlant;
                    break;
                case ElementType.Animal:
                    ElementsAnimal += adjustment;
                    ElementsAnimal = Math.Max(0, ElementsAnimal);
                    result = ElementsAnimal;
                    break;
                default:
                    Log.Warning("Attempted to get an Element value that doesn't exist");
                    break;
            }
            Elements[element] = result;
        }

        private void CreatePresence()
        {
            // All thirteen presence pieces are created up front and kept in OutOfGame.
            _presence = PieceFactory.CreatePresenceForSpirit(this, 13).ToList();
            OutOfGame.AddPieces(_presence);
        }

        public void SetStartingIslandBoard(IslandBoard islandBoard)
        {
            StartingIslandBoard = islandBoard;
        }

        /// <summary>
        /// A negative adjustment is capped at the current energy, so energy cannot fall below zero
        /// here: Energy 3 with -5 becomes 0, and with -2 becomes 1. Positive adjustments are added
        /// in full.
        /// </summary>
        public void AdjustEnergy(int adjustment)
        {
            if (adjustment < 0)
                adjustment = Math.Max(adjustment, -Energy);
            Energy += adjustment;
        }

        public void AdjustRemainingCardPlays(int adjustment)
        {
            // No clamp is applied here, unlike energy.
            RemainingCardPlays += adjustment;
        }

        /// <summary>
        /// Accepts null, which leaves the spirit with no phase status.
        /// </summary>
        public void SetSpiritPhaseStatus(SpiritPhaseStatus? status)
        {
            SpiritPhaseStatus = status;
        }
    }

    [Serializable]
    public class GrowthOption:
        BaseModel
    {
        /// <summary>
        /// Null if the definition is not a GrowthOptionDefinition; GrowthType and Number both read
        /// through it.
        /// </summary>
        GrowthOptionDefinition SpiritGrowthOptionDefinition
        {
            get
            {
                return BaseDefinition as GrowthOptionDefinition;
            }
        }

        /// <summary>
        /// Maps the growth type to display text, and any type not listed leaves the title null.
        /// </summary>
        public override string Title
        {
            get
            {
                string title = null;
                switch (GrowthType)
                {
                    case GrowthType.AddPresence:
                        title = "Add a Presence";
                        break;

                    case GrowthType.AddPresenceCoastal:
                        title = "Add a Presence to Coastal Land";
                        break;

                    case GrowthType.AddPresenceDahan:
                        title = "Add a Presence to Land with Dahan";
                        break;

                    case GrowthType.AddPresenceDahanInvaders:
                        title = "Add a Presence to Land with Dahan or Invaders";
                        break;

                    case GrowthType.AddPresenceJungleWetland:
                        title = "Add a Presence to Jungle or Wetland";
                        break;

                    case GrowthType.AddPresenceOcean:
                        title = "Add a Presence in any Ocean";
                        break;

                    case GrowthType.CardPlayThisTurn:
                        // Number 1 gives "+1 Card Play This Turn", and a null Number formats as
                        // empty, giving "+ Card Play This Turn".
                        title = string.Format("+{0} Card Play This Turn", Number);
                        break;

                    case GrowthType.GainEnergy:
                        title = "Gain Energy";
                        break;

                    case GrowthType.GainPowerCard:
                        title = "Gain Power Card";
                        break;

                    case GrowthType.ReclaimCards:
                        // Any value of Number, not just 1, selects the single-card wording; no
                        // value selects the plural wording.
                        if (Number.HasValue)
                            title = "Reclaim One";
                        else
                            title = "Reclaim Cards";
                        break;

                    case GrowthType.GatherPresenceEachOcean:
                        title = "Gather 1 Presence into EACH Ocean";
                        break;

                    case GrowthType.PushPresenceEachOcean:
                        title = "Push 1 Presence from EACH Ocean";
                        break;
                }
                return title;
            }
        }

        public GrowthType GrowthType
        {
            get
            {
                return SpiritGrowthOptionDefinition.GrowthType;
            }
        }

        public int? Number
        {
            get
            {
                return SpiritGrowthOptionDefinition.Number;
            }
        }

        /// <summary>
        /// Set only through SetUsedThisTurn; it is null until set and can be set back to null.
        /// </summary>
        public bool? UsedThisTurn { get; private set; }

        public GrowthOption(GrowthOptionDefinition definition)
        {
            SetDefinition(definition);
        }

        public void SetUsedThisTurn(bool? setUsed)
        {
            UsedThisTurn = setUsed;
        }
    }

    [Serializable]
    public class SpecialRule:
        BaseModel
    {
        SpecialRuleDefinition SpiritSpecialRuleDefinition
        {
            get
            {
                return BaseDefinition as SpecialRuleDefinition;
            }
        }

        public override string Title
        {
            get
            {
                // The null-conditional makes Title and Body null rather than throwing when the
                // definition is missing or of another type.
                return SpiritSpecialRuleDefinition?.Title;
            }
        }

        public IEnumerable<string> Body
        {
            get
            {
                return SpiritSpecialRuleDefinition?.Body;
            }
        }

        public SpecialRule(SpecialRuleDefinition definition)
        {
            SetDefinition(definition);
        }
    }

    /// <summary>
    /// Records an energy gain: the spirit, the amount and the model that caused it, tied to the
    /// given game through the base entry.
    /// </summary>
    [Serializable]
    public class GainEnergyJournalEntry : JournalEntry
    {
        public BaseModel Source { get; private set; }

        public int Amount { get; private set; }

        public Spirit Spirit { get; private set; }

        public GainEnergyJournalEntry(Game game, BaseModel source, Spirit spirit, int amount)
            : base(game)
        {
            Source = source;
            Spirit = spirit;
            Amount = amount;
        }
    }
}
