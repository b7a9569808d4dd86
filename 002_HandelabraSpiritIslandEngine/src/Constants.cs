/*
 * Holds, for each kind of game content, a list of identifiers as string arrays, plus the element
 * types in a fixed order and the fear deck's identifier and display title. All members are static,
 * so one copy is shared by every user, set up when the class is first used. Nothing here loads or
 * checks content; the arrays only name what exists, and the order of each is the order written.
 * Most lists are sorted alphabetically.
 */
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine
{
    /// <summary>
    /// Identifiers of everything the engine can load, and other fixed values shared by the engine and the view.
    /// The identifiers must match the controller class names and the definition data files.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Eight spirits, sorted alphabetically. The field is neither readonly nor a copy, so any
        /// code holding the array sees later changes to it.
        /// </summary>
        public static string[] AvailableSpiritIdentifiers = new string[]
        {
            "ASpreadOfRampantGreen",
            "BringerOfDreamsAndNightmares",
            "LightningsSwiftStrike",
            "OceansHungryGrasp",
            "RiverSurgesInSunlight",
            "ShadowsFlickerLikeFlame",
            "Thunderspeaker",
            "VitalStrengthOfTheEarth"
        };

        /// <summary>
        /// Three adversaries, in alphabetical order.
        /// </summary>
        public static string[] AvailableAdversaryIdentifiers = new string[]
        {
            "TheKingdomOfBrandenburgPrussia",
            "TheKingdomOfEngland",
            "TheKingdomOfSweden"
        };

        /// <summary>
        /// Four scenarios, in alphabetical order.
        /// </summary>
        public static string[] AvailableScenarioIdentifiers = new string[]
        {
            "Blitz",
            "DahanInsurrection",
            "GuardTheIslesHeart",
            "RitualsOfTerror"
        };

        /// <summary>
        /// Thirty-six minor power cards, sorted alphabetically. This list is separate from the
        /// major list, so a card belongs in only one of the two.
        /// </summary>
        public static string[] AvailableMinorPowerCardIdentifiers = new string[]
        {
            "CallOfTheDahanWays",
            "CallToBloodshed",
            "CallToIsolation",
            "CallToMigrate",
            "CallToTend",
            "DarkAndTangledWoods",
            "DelusionsOfDanger",
            "DevouringAnts",
            "DriftDownIntoSlumber",
            "Drought",
            "ElementalBoon",
            "EncompassingWard",
            "EnticingSplendor",
            "EntrancingApparitions",
            "GiftOfConstancy",
            "GiftOfLivingEnergy",
            "GiftOfPower",
            "GnawingRootbiters",
            "LandOfHauntsAndEmbers",
            "LureOfTheUnknown",
            "NaturesResilience",
            "PullBeneathTheHungryEarth",
            "PurifyingFlame",
            "QuickenTheEarthsStruggles",
            "RainOfBlood",
            "ReachingGrasp",
            "RouseTheTreesAndStones",
            "SapTheStrengthOfMultitudes",
            "SavageMawbeasts",
            "ShadowsOfTheBurningForest",
            "SongOfSanctity",
            "SteamVents",
            "UncannyMelting",
            "VeilTheNightsHunt",
            "VisionsOfFieryDoom",
            "VoraciousGrowth"
        };

        /// <summary>
        /// Twenty-two major power cards, sorted alphabetically.
        /// </summary>
        public static string[] AvailableMajorPowerCardIdentifiers = new string[]
        {
            "AcceleratedRot",
            "BlazingRenewal",
            "CleansingFloods",
            "DissolveTheBondsOfKinship",
            "EntwinedPower",
            "IndomitableClaim",
            "InfiniteVitality",
            "MistsOfOblivion",
            "ParalyzingFright",
            "PillarOfLivingFlame",
            "PoisonedLand",
            "Powerstorm",
            "TalonsOfLightning",
            "TerrifyingNightmares",
            "TheJungleHungers",
            "TheLandThrashesInFuriousPain",
            "TheTreesAndStonesSpeakOfWar",
            "Tsunami",
            "VengeanceOfTheDead",
            "VigorOfTheBreakingDawn",
            "WindsOfRustAndAtrophy",
            "WrapInWingsOfSunlight"
        };

        /// <summary>
        /// Fifteen fear cards, sorted alphabetically; these are separate from the blight and terror
        /// level cards listed below.
        /// </summary>
        public static string[] AvailableFearCardIdentifiers = new string[]
        {
            "AvoidTheDahan",
            "BeliefTakesRoot",
            "DahanEnheartened",
            "DahanOnTheirGuard",
            "DahanRaid",
            "EmigrationAccelerates",
            "FearOfTheUnseen",
            "Isolation",
            "OverseasTradeSeemsSafer",
            "Retreat",
            "Scapegoats",
            "SeekSafety",
            "TallTalesOfSavagery",
            "TradeSuffers",
            "WaryOfTheInterior"
        };

        /// <summary>
        /// Two blight cards.
        /// </summary>
        public static string[] AvailableBlightCardIdentifiers = new string[]
        {
            "DownwardSpiral",
            "MemoryFadesToDust"
        };

        /// <summary>
        /// Four entries: the three terror levels in ascending order, then the victory card.
        /// </summary>
        public static string[] AvailableTerrorLevelCardIdentifiers = new string[]
        {
            "TerrorLevelI",
            "TerrorLevelII",
            "TerrorLevelIII",
            "TerrorVictory"
        };

        /// <summary>
        /// Invader card identifiers end in their stage number.
        /// </summary>
        public static string[] AvailableInvaderCardIdentifiers = new string[]
        {
            "Jungle1",
            "Mountain1",
            "Sands1",
            "Wetland1",
            "Jungle2",
            "Mountain2",
            "Sands2",
            "Wetland2",
            "Coastal2",
            "JungleMountain3",
            "JungleSands3",
            "JungleWetland3",
            "MountainSands3",
            "MountainWetland3",
            "SandsWetland3"
        };

        /// <summary>
        /// The eight elements in a fixed order, for iterating or for laying them out. The field's
        /// type is IEnumerable, so through it callers can enumerate but have no indexer or Length.
        /// </summary>
        public static IEnumerable<ElementType> AllElementTypes = new ElementType[]
        {
            ElementType.Sun,
            ElementType.Moon,
            ElementType.Fire,
            ElementType.Air,
            ElementType.Water,
            ElementType.Earth,
            ElementType.Plant,
            ElementType.Animal
        };

        /// <summary>
        /// A const value is copied into every assembly that uses it, so changing it needs those
        /// assemblies rebuilt.
        /// </summary>
        public const string FearDeckIdentifier = "FearDeck";

        /// <summary>
        /// The fear deck's display title, used alongside the identifier above.
        /// </summary>
        public const string FearDeckTitle = "Fear Deck";
    }
}
