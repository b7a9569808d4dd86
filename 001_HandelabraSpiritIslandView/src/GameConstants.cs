/*
 * Holds the static tables, tuning values and preference keys that the view layer reads to set up
 * games, color lands, time animations and play sounds. Most members are fixed data. The logic sits
 * in the duration helpers. GetAnimationDuration divides a canonical time by AnimationSpeedFactor,
 * which maps the stored animation-speed preference through a curve built on first use.
 * GetFullCardDuration scales card-display times by the squared full-card preference, or returns
 * ForeverDuration. The duration properties re-read the preferences on every access, while
 * durations declared as plain static fields are computed once when the class is first initialized.
 * SetPlayerExperienceLevel and GetPlayerExperienceLevel store the experience level through
 * PlayerPrefsX, and the setter also resets the per-spirit power-progression flags.
 */
using UnityEngine;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine;

namespace Handelabra.SpiritIsland.View
{
    /**
 * This class provides constant values, methods and other convenient things
 * for arranging and moving visual game elements.
 */
    public static class GameConstants
    {
        //
        // Board Setup
        //

        public static string[] AvailableSpirits = new string[]
        {
            // Core
            "BringerOfDreamsAndNightmares",
            "LightningsSwiftStrike",
            "OceansHungryGrasp",
            "RiverSurgesInSunlight",
            "ShadowsFlickerLikeFlame",
            "ASpreadOfRampantGreen",
            "Thunderspeaker",
            "VitalStrengthOfTheEarth"
        };

        /// <summary>
        /// Four of the eight identifiers in AvailableSpirits. SetPlayerExperienceLevel walks this
        /// array and writes one power-progression flag per entry, so adding a spirit here adds a
        /// stored flag for it.
        /// </summary>
        public static string[] AvailableProgressionSpirits = new string[]
        {
            "LightningsSwiftStrike",
            "RiverSurgesInSunlight",
            "ShadowsFlickerLikeFlame",
            "VitalStrengthOfTheEarth",
        };

        /// <summary>
        /// Four board letters for the balanced layout. AvailableThematicBoards holds four names for
        /// the thematic layout.
        /// </summary>
        public static string[] AvailableBalancedBoards = new string[]
        {
            "A",
            "B",
            "C",
            "D",
        };

        public static string[] AvailableThematicBoards = new string[]
        {
            "NorthEast",
            "East",
            "West",
            "NorthWest"
        };

        /// <summary>
        /// The same three strings, in the same order, appear in CoreGameAdversaryIdentifiers. The
        /// two are separate array instances, so editing one leaves the other unchanged.
        /// </summary>
        public static string[] AvailableAdversaries = new string[]
        {
            "TheKingdomOfBrandenburgPrussia",
            "TheKingdomOfEngland",
            "TheKingdomOfSweden",
        };

        /// <summary>
        /// Matches CoreGameScenarioIdentifiers entry for entry, but it is a separate array, so the
        /// two must be edited together to stay equal.
        /// </summary>
        public static string[] AvailableScenarios = new string[]
        {
            "Blitz",
            "DahanInsurrection",
            "GuardTheIslesHeart",
            "RitualsOfTerror",
        };

        /// <summary>
        /// readonly stops the field from being reassigned, but the 36 elements can still be
        /// overwritten in place. The names are in ordinal alphabetical order.
        /// </summary>
        public static readonly string[] AvailableMinorPowerCards = new string[]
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
        /// Twenty-two major power card names, sorted like the minor list and read-only in the same
        /// limited sense.
        /// </summary>
        public static readonly string[] AvailableMajorPowerCards = new string[]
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
        /// Four lines with no keys, so callers choose the index. Any index outside 0 to 3 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string[] FearStateText = new string[]
        {
            "Panic ensues as the Invaders are filled with abject terror...",
            "A growing sense of unease spreads through the Invaders...",
            "The level of fear within the ranks of the Invaders is palpable...",
            "The Invaders struggle to deal with their growing terror..."
        };

        /// <summary>
        /// Keyed by blight card identifier, and only the two listed identifiers have text. Reading
        /// another key through the indexer throws KeyNotFoundException, while TryGetValue returns
        /// false.
        /// </summary>
        public static Dictionary<string, string> BlightStateText = new Dictionary<string, string>()
        {
            { "DownwardSpiral", "The blighted island causes the presence of the spirits to diminish..." },
            { "MemoryFadesToDust", "The blighted island fades the memories of the spirits..." },
        };

        /// <summary>
        /// Covers six LandType values, including Coastal. The highlight color tables further down
        /// have no Coastal entry.
        /// </summary>
        public static Dictionary<LandType, string> LandText = new Dictionary<LandType, string>()
        {
            { LandType.Coastal, "Coastal Lands" },
            { LandType.Jungle, "Jungle" },
            { LandType.Mountain, "Mountains" },
            { LandType.Ocean, "Ocean" },
            { LandType.Sands, "Sands" },
            { LandType.Wetland, "Wetlands" }
        };

        /// <summary>
        /// Sixteen StateType values in a fixed sequence, from PlayerSetup to TimePasses. A state's
        /// place in that sequence is its index here (for example via Array.IndexOf), which is
        /// independent of the enum's underlying numbers.
        /// </summary>
        public static StateType[] StateOrdering = new StateType[]
        {
            StateType.PlayerSetup,
            StateType.InvadersStartingAction,
            StateType.SpiritPhase,
            StateType.Grow,
            StateType.GainEnergy,
            StateType.PlayPayPower,
            StateType.FastPower,
            StateType.BlightedIsland,
            StateType.Fear,
            StateType.HighImmigration,
            StateType.Ravage,
            StateType.Build,
            StateType.Explore,
            StateType.AdvanceInvaderCards,
            StateType.SlowPower,
            StateType.TimePasses
        };

        /// <summary>
        /// Four invader card names for the pregame part of the tutorial. Their order differs from
        /// the start of TutorialInvaderDeckOrder.
        /// </summary>
        public static readonly string[] TutorialPregameInvaderDeckOrder = new string[]
        {
            "Mountain1",
            "Jungle1",
            "Wetland1",
            "Sands2",
        };

        /// <summary>
        /// Six tutorial invader card names in a fixed order. The trailing digit is part of each
        /// name string.
        /// </summary>
        public static readonly string[] TutorialInvaderDeckOrder = new string[]
        {
            "Jungle1",
            "Mountain1",
            "Wetland1",
            "Mountain2",
            "Sands2",
            "Coastal2"
        };

        /// <summary>
        /// Two fear card names for the tutorial, in this order.
        /// </summary>
        public static readonly string[] TutorialFearDeckOrder = new string[]
        {
            "WaryOfTheInterior",
            "Isolation",
        };

        public const int MinAdversaryLevel = 1;
        public const int MaxAdversaryLevel = 6;

        //
        // Game Colors
        //

        public static Color FastColor = HexColor.HexToRGB("EB3234");
        /// <summary>
        /// FastColor and SlowColor are converted from hex strings by HexColor.HexToRGB once, while
        /// the class is statically initialized.
        /// </summary>
        public static Color SlowColor = HexColor.HexToRGB("3A4C9C");

        /// <summary>
        /// Uses the same hex value as SlowColor, but the fields are independent, so changing one
        /// leaves the other as it is.
        /// </summary>
        public static Color GameOverWinColor = HexColor.HexToRGB("3A4C9C");
        public static Color GameOverThematicWinColor = HexColor.HexToRGB("BBD1BD");
        /// <summary>
        /// Color.white is a Unity constant, not a HexColor conversion like its neighbours.
        /// </summary>
        public static Color GameOverLoseColor = Color.white;

        /// <summary>
        /// Four names, while TerrorLevelFearColors and TerrorLevelSmokeColors hold three colors
        /// each. Index 3 (Victory) therefore has a name but no color in either array.
        /// </summary>
        public static string[] TerrorLevelNames = new string[] { "I", "II", "III", "Victory" };
        /// <summary>
        /// Entry i here and in TerrorLevelSmokeColors pairs with TerrorLevelNames[i] for I, II and
        /// III.
        /// </summary>
        public static Color[] TerrorLevelFearColors = new Color[] { HexColor.HexToRGB("efc018"), HexColor.HexToRGB("cd3702"), HexColor.HexToRGB("820203") };
        public static Color[] TerrorLevelSmokeColors = new Color[] { HexColor.HexToRGB("f3ef5b"), HexColor.HexToRGB("faaa4a"), HexColor.HexToRGB("ec4647") };

        //
        // Land Highlights
        //
        public const float Land3DHighlightLoopDuration = 1;
        /// <summary>
        /// These timing constants are plain seconds. Unlike the durations further down, they do not
        /// pass through GetAnimationDuration, so the animation-speed preference does not change
        /// them.
        /// </summary>
        public const float Land3DHighlightResetDuration = 0.3f;

        /// <summary>
        /// Base color for the non-thematic 3D lands. The thematic set has its own default,
        /// Land3DThematicDefaultColor.
        /// </summary>
        public static Color Land3DDefaultColor = HexColor.HexToRGB("b2b2b2");

        /// <summary>
        /// One multiplier for each board look, 1.2 textured and 0.5 classic. The thematic set uses
        /// its own pair, 1.7 and 1.6.
        /// </summary>
        public const float Land3DHighlightTexturedMultiplier = 1.2f;
        public const float Land3DHighlightClassicMultiplier = 0.5f;

        /// <summary>
        /// Six colors per land type, with keys only for Jungle, Mountain, Ocean, Sands and Wetland.
        /// Looking up LandType.Coastal with the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<LandType, Color[]> Land3DHighlightColors = new Dictionary<LandType, Color[]>()
        {
            {
                LandType.Jungle,
                new Color[]
                {
                        HexColor.HexToRGB("aad2bc"),
                        HexColor.HexToRGB("347757"),
                        HexColor.HexToRGB("ddffa2"),
                        HexColor.HexToRGB("46cb46"),
                        HexColor.HexToRGB("006900"),
                        HexColor.HexToRGB("bbe3cd"),
                }
            },
            {
                LandType.Mountain,
                new Color[]
                {
                        HexColor.HexToRGB("edd7f9"),
                        HexColor.HexToRGB("56495e"),
                        HexColor.HexToRGB("f6e6ff"),
                        HexColor.HexToRGB("e3b3ff"),
                        HexColor.HexToRGB("50395d"),
                        HexColor.HexToRGB("fee8fa"),
                }
            },
            {
                LandType.Ocean,
                new Color[]
                {
                        HexColor.HexToRGB("ceedff"),
                        HexColor.HexToRGB("4077a6"),
                        HexColor.HexToRGB("58c2ff"),
                        HexColor.HexToRGB("5fc5ff"),
                        HexColor.HexToRGB("22506b"),
                        HexColor.HexToRGB("dffeff"),
                }
            },
            {
                LandType.Sands,
                new Color[]
                {
                        HexColor.HexToRGB("dbbc8e"),
                        HexColor.HexToRGB("99671b"),
                        HexColor.HexToRGB("ffd799"),
                        HexColor.HexToRGB("e6a43e"),
                        HexColor.HexToRGB("935900"),
                        HexColor.HexToRGB("eccd9f"),
                }
            },
            {
                LandType.Wetland,
                new Color[]
                {
                        HexColor.HexToRGB("aad2cf"),
                        HexColor.HexToRGB("2fa99f"),
                        HexColor.HexToRGB("9ab8b6"),
                        HexColor.HexToRGB("3caaa1"),
                        HexColor.HexToRGB("2d7d76"),
                        HexColor.HexToRGB("bbe3df"),
                }
            },
        };

        /// <summary>
        /// Same five keys and six colors per key as Land3DHighlightColors, with its own color
        /// values.
        /// </summary>
        public static Dictionary<LandType, Color[]> Land2DHighlightColors = new Dictionary<LandType, Color[]>()
        {
            {
                LandType.Jungle,
                new Color[]
                {
                        HexColor.HexToRGB("80ff6b"),
                        HexColor.HexToRGB("133d29"),
                        HexColor.HexToRGB("80ff6b"),
                        HexColor.HexToRGB("42ff42"),
                        HexColor.HexToRGB("006900"),
                        HexColor.HexToRGB("9aff7c"),
                }
            },
            {
                LandType.Mountain,
                new Color[]
                {
                        HexColor.HexToRGB("f6e6ff"),
                        HexColor.HexToRGB("362e3b"),
                        HexColor.HexToRGB("f6e6ff"),
                        HexColor.HexToRGB("e3b3ff"),
                        HexColor.HexToRGB("50395d"),
                        HexColor.HexToRGB("f7f7ff"),
                }
            },
            {
                LandType.Ocean,
                new Color[]
                {
                        HexColor.HexToRGB("98d9ff"),
                        HexColor.HexToRGB("3d5e7a"),
                        HexColor.HexToRGB("58c2ff"),
                        HexColor.HexToRGB("5fc5ff"),
                        HexColor.HexToRGB("22506b"),
                        HexColor.HexToRGB("a9eaff"),
                }
            },
            {
                LandType.Sands,
                new Color[]
                {
                        HexColor.HexToRGB("ffce83"),
                        HexColor.HexToRGB("6d4913"),
                        HexColor.HexToRGB("ffd799"),
                        HexColor.HexToRGB("ffb94d"),
                        HexColor.HexToRGB("935900"),
                        HexColor.HexToRGB("ffdf94"),
                }
            },
            {
                LandType.Wetland,
                new Color[]
                {
                        HexColor.HexToRGB("86fff5"),
                        HexColor.HexToRGB("237c75"),
                        HexColor.HexToRGB("86fff5"),
                        HexColor.HexToRGB("99fff7"),
                        HexColor.HexToRGB("3caaa1"),
                        HexColor.HexToRGB("97fff6"),
                }
            },
        };

        //
        // Thematic Land Highlights
        //
        public static Color Land3DThematicDefaultColor = HexColor.HexToRGB("ffffff");

        /// <summary>
        /// Both are higher than the non-thematic pair (1.2 and 0.5), and classic rises the most,
        /// from 0.5 to 1.6.
        /// </summary>
        public const float Land3DThematicHighlightTexturedMultiplier = 1.7f;
        public const float Land3DThematicHighlightClassicMultiplier = 1.6f;

        /// <summary>
        /// Thematic counterpart of Land3DHighlightColors, with the same five land types and six
        /// colors each. Coastal again has no entry.
        /// </summary>
        public static Dictionary<LandType, Color[]> Land3DThematicHighlightColors = new Dictionary<LandType, Color[]>()
        {
            {
                LandType.Jungle,
                new Color[]
                {
                        HexColor.HexToRGB("a2cfa4"),
                        HexColor.HexToRGB("2a3a25"),
                        HexColor.HexToRGB("f0ffd6"),
                        HexColor.HexToRGB("c3f8cb"),
                        HexColor.HexToRGB("006900"),
                        HexColor.HexToRGB("bbe3cd"),
                }
            },
            {
                LandType.Mountain,
                new Color[]
                {
                        HexColor.HexToRGB("edd7f9"),
                        HexColor.HexToRGB("362e3b"),
                        HexColor.HexToRGB("f6e6ff"),
                        HexColor.HexToRGB("e3b3ff"),
                        HexColor.HexToRGB("50395d"),
                        HexColor.HexToRGB("fee8fa"),
                }
            },
            {
                LandType.Ocean,
                new Color[]
                {
                        HexColor.HexToRGB("ceffe6"),
                        HexColor.HexToRGB("a4b8ab"),
                        HexColor.HexToRGB("9fe2bb"),
                        HexColor.HexToRGB("a3dbbd"),
                        HexColor.HexToRGB("4f6c5d"),
                        HexColor.HexToRGB("dffeff"),
                }
            },
            {
                LandType.Sands,
                new Color[]
                {
                        HexColor.HexToRGB("dbbc8e"),
                        HexColor.HexToRGB("624519"),
                        HexColor.HexToRGB("fff0d8"),
                        HexColor.HexToRGB("ffddab"),
                        HexColor.HexToRGB("935900"),
                        HexColor.HexToRGB("eccd9f"),
                }
            },
            {
                LandType.Wetland,
                new Color[]
                {
                        HexColor.HexToRGB("aad2cf"),
                        HexColor.HexToRGB("2e5243"),
                        HexColor.HexToRGB("e9fffe"),
                        HexColor.HexToRGB("3caaa1"),
                        HexColor.HexToRGB("2d7d76"),
                        HexColor.HexToRGB("bbe3df"),
                }
            },
        };

        /// <summary>
        /// Thematic counterpart of Land2DHighlightColors, with the same keys and array length.
        /// </summary>
        public static Dictionary<LandType, Color[]> Land2DThematicHighlightColors = new Dictionary<LandType, Color[]>()
        {
            {
                LandType.Jungle,
                new Color[]
                {
                        HexColor.HexToRGB("80b555"),
                        HexColor.HexToRGB("131a12"),
                        HexColor.HexToRGB("a5d49d"),
                        HexColor.HexToRGB("91d460"),
                        HexColor.HexToRGB("006900"),
                        HexColor.HexToRGB("9aff7c"),
                }
            },
            {
                LandType.Mountain,
                new Color[]
                {
                        HexColor.HexToRGB("d0c8d5"),
                        HexColor.HexToRGB("1e1a20"),
                        HexColor.HexToRGB("bcb5c0"),
                        HexColor.HexToRGB("b698c7"),
                        HexColor.HexToRGB("5a4f60"),
                        HexColor.HexToRGB("f7f7ff"),
                }
            },
            {
                LandType.Ocean,
                new Color[]
                {
                        HexColor.HexToRGB("c2ffdc"),
                        HexColor.HexToRGB("3d7a71"),
                        HexColor.HexToRGB("6adab4"),
                        HexColor.HexToRGB("b2e6c8"),
                        HexColor.HexToRGB("226b57"),
                        HexColor.HexToRGB("a9eaff"),
                }
            },
            {
                LandType.Sands,
                new Color[]
                {
                        HexColor.HexToRGB("e7d48a"),
                        HexColor.HexToRGB("39310d"),
                        HexColor.HexToRGB("e5d490"),
                        HexColor.HexToRGB("e0c66a"),
                        HexColor.HexToRGB("937600"),
                        HexColor.HexToRGB("ffdf94"),
                }
            },
            {
                LandType.Wetland,
                new Color[]
                {
                        HexColor.HexToRGB("87d7bc"),
                        HexColor.HexToRGB("1a2e29"),
                        HexColor.HexToRGB("7cd1b8"),
                        HexColor.HexToRGB("90e1c9"),
                        HexColor.HexToRGB("3caa8c"),
                        HexColor.HexToRGB("97fff6"),
                }
            },
        };

        //
        // Durations
        //

        public static float PauseDuration { get { return GetAnimationDuration(0.3f); } }
        /// <summary>
        /// Each duration property calls GetAnimationDuration on every read, so a change to the
        /// speed preference applies the next time the value is read. At the default setting of 0.5
        /// the factor is 1, so 0.3 stays 0.3 seconds. At a setting of 0 the factor is 0.5, so 0.3
        /// becomes 0.6 seconds.
        /// </summary>
        public static float FadeDuration { get { return GetAnimationDuration(0.3f); } }

        /// <summary>
        /// A canonical 0.25 seconds becomes 0.0625 seconds at the fastest setting (factor 4) and
        /// 0.5 seconds at the slowest (factor 0.5).
        /// </summary>
        public static float CardMoveDuration { get { return GetAnimationDuration(0.25f); } }
        public static float PanelMoveDuration { get { return GetAnimationDuration(1.0f); } }
        public static float SpiritFocusDuration { get { return GetAnimationDuration(0.4f); } }

        public static float PieceEmergeDuration { get { return GetAnimationDuration(0.5f); } }
        /// <summary>
        /// Several durations share the canonical value 1.0 but are separate properties, so each can
        /// be retuned alone.
        /// </summary>
        public static float PieceMoveDuration { get { return GetAnimationDuration(1.0f); } }
        public static float DamageMoveDuration { get { return GetAnimationDuration(0.3f); } }

        /// <summary>
        /// This is a plain static field, not a property. GetAnimationDuration runs once while the
        /// class initializes, so the value keeps the speed preference in force at that moment.
        /// ZoomToLandDuration, ZoomToLandDelay and ZoomResetDuration below are built the same way.
        /// </summary>
        public static float DestroyFullCardPauseDuration = GetAnimationDuration(1.0f);
        /// <summary>
        /// A property again, unlike the zoom-to-land fields around it, so it follows the current
        /// speed preference.
        /// </summary>
        public static float CardZoomDuration { get { return GetAnimationDuration(0.3f); } }
        public static float ZoomToLandDuration = GetAnimationDuration(1.5f);
        public static float ZoomToLandDelay = GetAnimationDuration(0.1f);
        public static float ZoomResetDuration = GetAnimationDuration(1.0f);
        public static float CardFlipDuration { get { return GetAnimationDuration(0.6f); } }
        /// <summary>
        /// A very short canonical step. At factor 4 it becomes 0.0175 seconds, and at factor 0.5 it
        /// becomes 0.14 seconds.
        /// </summary>
        public static float ShuffleAnimationDuration { get { return GetAnimationDuration(0.07f); } }

        public static float ControlBounceDuration { get { return GetAnimationDuration(0.3f); } }

        /// <summary>
        /// Destruction, removal and replacement all start from 1.0 canonical seconds and scale
        /// together with the speed preference.
        /// </summary>
        public static float PieceDestructionDuration { get { return GetAnimationDuration(1.0f); } }
        public static float PieceRemovalDuration { get { return GetAnimationDuration(1.0f); } }
        public static float PieceReplacementDuration { get { return GetAnimationDuration(1.0f); } }

        public static float DiscardCardDuration { get { return GetAnimationDuration(0.5f); } }
        public static float ShowFullCardDuration { get { return GetAnimationDuration(1.0f); } }

        public static float DamageRotationDuration { get { return GetAnimationDuration(0.6f); } }
        public static float GenerateFearDuration { get { return GetAnimationDuration(1.0f); } }
        /// <summary>
        /// Half of GenerateFearDuration at any speed setting, since both divide by the same factor.
        /// </summary>
        public static float GenerateFearDelay { get { return GetAnimationDuration(0.5f); } }

        public static float StateChangePanelMoveDuration { get { return GetAnimationDuration(0.3f); } }
        /// <summary>
        /// Unlike the animation durations around it, this goes through GetFullCardDuration, so the
        /// full-card preference sets it, not animation speed. It is 4 seconds at the default and
        /// ForeverDuration at the top setting.
        /// </summary>
        public static float StateChangePanelPauseDuration { get { return GetFullCardDuration(4f); } }

        /// <summary>
        /// A scale factor, where 1.2 means 20 percent larger.
        /// </summary>
        public const float EffectSourceBounceScale = 1.2f;
        /// <summary>
        /// Input delays in seconds. These are constants and ignore the animation-speed preference.
        /// </summary>
        public const float MobileDoubleTapDelay = 0.35f;
        public const float MobileLongPressDelay = 1f;
        public const int TooltipDepth = 100;
        public const int FullCardAnimationDepth = 200;
        /// <summary>
        /// Sorting layers are looked up by name in Unity, so these strings must match layers
        /// defined in the project.
        /// </summary>
        public const string SortingLayerFront = "Front";
        public const string SortingLayerBack = "Back";
        /// <summary>
        /// Constant seconds, not scaled through GetAnimationDuration.
        /// </summary>
        public const float NewGameBoardChangeAnimationDuration = 0.5f;

        /// <summary>
        /// Final multiplier on AnimationSpeedFactor. At 1.0 it changes nothing, and a value below 1
        /// would lengthen every scaled duration.
        /// </summary>
        private const float SuperSlowMotionFactor = 1.0f;

        /// <summary>
        /// Name parts for stored files. SaveGameSuffix supplies the ".dat" extension, and callers
        /// decide how the parts are joined.
        /// </summary>
        public const string SaveGameFilenamePrefix = "save-";
        public const string EndGameFilenamePrefix = "EndGame-";
        public const string LogFilename = "log.txt";
        public const string LogCopyFilename = "log-copy.txt";
        public const string SaveGameSuffix = ".dat";
        public const string ContinueFilename = "ContinueGame";
        public const string FeedbackFilenamePrefix = "Feedback";
        public const string UndoFilenamePrefix = "Undo";

        /// <summary>
        /// Seconds before a tooltip appears and before it hides. Neither is scaled by animation
        /// speed.
        /// </summary>
        public const float TooltipShowDelay = 0.5f;
        public const float TooltipHideDelay = 2f;

        /// <summary>
        /// Preference keys for a stored screen size, one per dimension.
        /// </summary>
        public const string ScreenResolutionWidthKey = "ScreenResolutionWidth";
        public const string ScreenResolutionHeightKey = "ScreenResolutionHeight";

        /// <summary>
        /// Converts a time tuned for normal speed into the time for the player's chosen speed. For
        /// example, canonical 1.0 with the setting at 1 gives factor 4, so 0.25 seconds. With the
        /// setting at 0 the factor is 0.5, so 2 seconds.
        /// </summary>
        public static float GetAnimationDuration(float canonicalDuration)
        {
            var duration = canonicalDuration / AnimationSpeedFactor;
            return duration;
        }

        /// <summary>
        /// Stays null until AnimationSpeedFactor is first read. After that it is built once and
        /// reused.
        /// </summary>
        private static AnimationCurve AnimationSpeedCurve;

        /// <summary>
        /// End values of the curve. The slowest setting halves speed, so durations double, and the
        /// fastest quadruples it, so durations become a quarter.
        /// </summary>
        private const float MinimumAnimationSpeedFactor = 0.5f;
        private const float MaximumAnimationSpeedFactor = 4f;

        public static float AnimationSpeedFactor
        {
            get
            {
                // The curve is created only while the field is null, so its keys are added once
                // rather than on every read.
                if(AnimationSpeedCurve == null)
                {
                    AnimationSpeedCurve = new AnimationCurve();
                    // The keys map setting 0 to factor 0.5, setting 0.5 to factor 1 and setting 1
                    // to factor 4. The default setting therefore leaves canonical durations
                    // unchanged.
                    AnimationSpeedCurve.AddKey(0f, MinimumAnimationSpeedFactor);
                    AnimationSpeedCurve.AddKey(0.5f, 1f);
                    AnimationSpeedCurve.AddKey(1f, MaximumAnimationSpeedFactor);
                    // Smooths the tangents of key index 1, the middle key at 0.5, with weight 1,
                    // so the curve passes through it without a sharp corner.
                    AnimationSpeedCurve.SmoothTangents(1, 1);
                }

                // The preference is read on every access, so moving the setting changes later
                // results without rebuilding the curve. When nothing is stored,
                // AnimationSpeedDefaultValue (0.5) is used.
                var userSetting = PlayerPrefsX.GetFloat(AnimationSpeedKey, AnimationSpeedDefaultValue);
                var value = AnimationSpeedCurve.Evaluate(userSetting);
                return value * SuperSlowMotionFactor;
            }
        }

        public static bool UseInstantAnimations
        {
            get
            {
                var userSetting = PlayerPrefsX.GetFloat(AnimationSpeedKey, AnimationSpeedDefaultValue);
                // True only when the stored setting is 1 or more, the top key where the factor is
                // 4. At the default of 0.5 it is false.
                return userSetting >= 1f;
            }
        }

        /// <summary>
        /// All five card display times use GetFullCardDuration with 4 canonical seconds, so one
        /// preference governs them together.
        /// </summary>
        public static float MessageDuration { get { return GetFullCardDuration(4f); } }
        public static float FearCardDisplayDuration { get { return GetFullCardDuration(4f); } }
        public static float BlightCardDisplayDuration { get { return GetFullCardDuration(4f); } }
        public static float ProgressionPowerCardDisplayDuration { get { return GetFullCardDuration(4f); } }
        public static float TerrorLevelCardDisplayDuration { get { return GetFullCardDuration(4f); } }

        /// <summary>
        /// GetFullCardDuration adds 0.5 to the stored value, so this default of 0.5 gives a
        /// multiplier of exactly 1.
        /// </summary>
        public const string FullCardDurationKey = "FullCardDuration";
        public const float FullCardDurationDefaultValue = 0.5f;
        /// <summary>
        /// Returned in place of a computed time when the full-card preference is at its top. As an
        /// int it converts to float without loss.
        /// </summary>
        public const int ForeverDuration = 9999999;
        /// <summary>
        /// Maps the full-card preference to a duration. It adds 0.5, returns ForeverDuration once
        /// that sum reaches 1.5 (a stored value of 1 or more), and otherwise squares the sum and
        /// multiplies. The default 0.5 gives 1 squared, so 4 stays 4. A stored 0 gives 0.25, so 4
        /// becomes 1, and a stored 0.9 gives 1.96, so about 7.84.
        /// </summary>
        private static float GetFullCardDuration(float canonicalDuration)
        {
            var fullCardDelayMultiplier = PlayerPrefsX.GetFloat(FullCardDurationKey, FullCardDurationDefaultValue) + 0.5f;

            // The check comes before squaring. Without it, 1.5 squared is 2.25, and the top
            // setting would give 9 seconds for a 4-second card instead of ForeverDuration.
            if (fullCardDelayMultiplier >= 1.5f)
                return ForeverDuration;

            // Squaring makes the scale nonlinear. Low settings shrink times quickly (0.5 becomes
            // 0.25), while 1.4 grows to 1.96.
            fullCardDelayMultiplier = fullCardDelayMultiplier * fullCardDelayMultiplier;
            
            return canonicalDuration * fullCardDelayMultiplier;
        }

        //
        // Complexity and Gameplay
        //

        public static string[] CoreGameSpiritIdentifiers =
            new string[]
            {
                "BringerOfDreamsAndNightmares",
                "LightningsSwiftStrike",
                "OceansHungryGrasp",
                "RiverSurgesInSunlight",
                "ShadowsFlickerLikeFlame",
                "ASpreadOfRampantGreen",
                "Thunderspeaker",
                "VitalStrengthOfTheEarth"
            };

        /// <summary>
        /// Same three adversary strings as AvailableAdversaries, held in a separate array instance.
        /// </summary>
        public static string[] CoreGameAdversaryIdentifiers =
            new string[]
            {
            "TheKingdomOfBrandenburgPrussia",
            "TheKingdomOfEngland",
            "TheKingdomOfSweden",
            };

        /// <summary>
        /// Same four scenario strings as AvailableScenarios, again in a separate array.
        /// </summary>
        public static string[] CoreGameScenarioIdentifiers =
            new string[]
            {
            "Blitz",
            "DahanInsurrection",
            "GuardTheIslesHeart",
            "RitualsOfTerror",
            };
        /// <summary>
        /// All four ...ByExperienceLevel arrays hold three entries. Here index 0 allows at most 2
        /// spirits and index 2 at most 4.
        /// </summary>
        public static int[] MaxSpiritsByExperienceLevel =
            new int[] { 2, 3, 4 };
        /// <summary>
        /// Caps the complexity by level. The last entry, High, lifts the limit entirely.
        /// </summary>
        public static Complexity[] MaxComplexityByExperienceLevel =
            new Complexity[] { Complexity.Low, Complexity.Moderate, Complexity.High };
        /// <summary>
        /// Together with MaxDifficultyByExperienceLevel, this bounds difficulty by index: index 0
        /// gives 0 to 0, index 1 gives 1 to 4, and index 2 gives 5 to 11.
        /// </summary>
        public static int[] MinDifficultyByExperienceLevel =
            new int[] { 0, 1, 5 };
        public static int[] MaxDifficultyByExperienceLevel =
            new int[] { 0, 4, 11 };

        //
        // Sounds
        //

        public const string MusicCategory = "Music";
        /// <summary>
        /// Category names that group sounds, separating music from one-shot and looping effects.
        /// </summary>
        public const string EffectsCategory = "Effects";
        public const string LoopingEffectsCategory = "LoopingEffects";

        public const string MainMenuMusic = "MainMenu";
        public const string VictoryMusic = "Victory";
        public const string DefeatMusic = "Defeat";

        /// <summary>
        /// Refers to const strings declared further down. Consts are compile-time values, so
        /// declaration order cannot leave these entries null during static initialization.
        /// </summary>
        public static string[] MusicStemsDefault = new string[]
        {
            MusicLeadSpirits,
            MusicSupportSpirits,
            MusicBedIsland,
        };

        /// <summary>
        /// Same stems as MusicStemsDefault minus MusicLeadSpirits.
        /// </summary>
        public static string[] MusicStemsStartOfGame = new string[]
        {
            MusicSupportSpirits,
            MusicBedIsland,
        };

        /// <summary>
        /// Eight entries, one per spirit in AvailableSpirits with a "Lead-" prefix. They are sorted
        /// with ASpreadOfRampantGreen first, so index i here does not match index i in
        /// AvailableSpirits, and the two line up only by name.
        /// </summary>
        public static string[] MusicLeadIdentifiers = new string[]
        {
            "Lead-ASpreadOfRampantGreen",
            "Lead-BringerOfDreamsAndNightmares",
            "Lead-LightningsSwiftStrike",
            "Lead-OceansHungryGrasp",
            "Lead-RiverSurgesInSunlight",
            "Lead-ShadowsFlickerLikeFlame",
            "Lead-Thunderspeaker",
            "Lead-VitalStrengthOfTheEarth"
        };

        /// <summary>
        /// Same spirit set and order as MusicLeadIdentifiers, with a "Support-" prefix.
        /// </summary>
        public static string[] MusicSupportIdentifiers = new string[]
        {
            "Support-ASpreadOfRampantGreen",
            "Support-BringerOfDreamsAndNightmares",
            "Support-LightningsSwiftStrike",
            "Support-OceansHungryGrasp",
            "Support-RiverSurgesInSunlight",
            "Support-ShadowsFlickerLikeFlame",
            "Support-Thunderspeaker",
            "Support-VitalStrengthOfTheEarth"
        };

        /// <summary>
        /// Three of these stem names also fill MusicStemsDefault and MusicStemsStartOfGame.
        /// </summary>
        public const string MusicLeadSpirits = "Lead-Spirits";
        public const string MusicSupportSpirits = "Support-Spirits";
        public const string MusicSupportInvaders = "Support-Invaders";
        public const string MusicBedInvaders = "Bed-Invaders";
        public const string MusicBedIsland = "Bed-Island";
        public const string MusicEndGameDefeat = "EndGame-Defeat";
        public const string MusicEndGameVictory = "EndGame-Victory";

        /// <summary>
        /// Fade times in seconds, fixed regardless of the animation-speed preference.
        /// </summary>
        public const float MusicFadeOutTime = 2f;
        public const float MusicDuckVolume = 0.5f;
        public const float MusicStemFadeInTime = 1f;
        public const float MusicStemFadeOutTime = 1f;
        public const float LoopingEffectFadeOutTime = 1f;

        /// <summary>
        /// Each string is the name requested when the effect is played, so changing a value changes
        /// which sound is asked for.
        /// </summary>
        public const string EffectBlightAdd = "Blight-Add";
        public const string EffectBoardRotate = "Board-Rotate";
        public const string EffectBuildTown = "Build-Town";
        public const string EffectBuildCity = "Build-City";
        public const string EffectCardFlip = "Card-Flip";
        public const string EffectCardDiscard = "Card-Discard";
        public const string EffectCardReveal = "Card-Reveal";
        public const string EffectClickLight = "Click-Light";
        public const string EffectClickHeavy = "Click-Heavy";
        public const string EffectClickGrow = "Click-Grow";
        public const string EffectClickStart = "Click-Start";
        public const string EffectChooseElement = "ChooseElement";
        public const string EffectDahanAdd = "Dahan-Add";
        public const string EffectDefend = "Defend";
        public const string EffectElementsGain = "Elements-Gain";
        public const string EffectEnergyGain = "Energy-Gain";
        public const string EffectExplore = "Explore";
        public const string EffectExploreEmergeOcean = "Explore-Emerge-Ocean";
        public const string EffectExploreEmergeCity = "Explore-Emerge-City";
        public const string EffectExploreJungle = "Explore-Jungle";
        public const string EffectExploreMountain = "Explore-Mountain";
        public const string EffectExploreOcean = "Explore-Ocean";
        public const string EffectExploreSands = "Explore-Sands";
        public const string EffectExploreWetland = "Explore-Wetland";
        public const string EffectFearGenerate = "Fear-Generate";
        public const string EffectIslandPieceAddDamage = "IslandPiece-AddDamage";
        public const string EffectGrowthPanelEnter = "GrowthPanel-Enter";
        public const string EffectGrowthPanelExit = "GrowthPanel-Exit";
        public const string EffectIntroExplorer = "Intro-Explorer";
        public const string EffectIntroFlag = "Intro-Flag";
        public const string EffectIntroShipEnter = "Intro-ShipEnter";
        public const string EffectIntroShipsLanded = "Intro-ShipsLanded";
        public const string EffectIntroWater = "Intro-Water";
        public const string EffectIslandPieceMoveLong = "IslandPiece-Move-Long";
        public const string EffectIslandPieceMoveShort = "IslandPiece-Move-Short";
        public const string EffectIslandPieceTakeDamage = "IslandPiece-TakeDamage";
        public const string EffectIslandPieceDestroy = "IslandPiece-Destroy";
        public const string EffectLandSelect = "Land-Select";
        public const string EffectPieceBeginDrag = "Piece-BeginDrag";
        public const string EffectPieceEndDrag = "Piece-EndDrag";
        public const string EffectPieceSelect = "Piece-Select";
        public const string EffectPowerPlay = "Power-Play";
        public const string EffectPowerUseOnLandFast = "Power-UseOnLand-Fast";
        public const string EffectPowerUseOnLandSlow = "Power-UseOnLand-Slow";
        public const string EffectPowerForget = "Power-Forget";
        public const string EffectPowerReclaim = "Power-Reclaim";
        public const string EffectPresenceDestroy = "Presence-Destroy";
        public const string EffectSpiritSpecial = "Spirit";
        public const string EffectSpiritSubPanelExit = "SpiritSubPanel-Exit";
        public const string EffectStartOfPhaseArrive = "StartOfPhase-Arrive";
        public const string EffectStartOfPhaseEnter = "StartOfPhase-Enter";
        public const string EffectStartOfPhaseExit = "StartOfPhase-Exit";
        public const string EffectTerrorLevel = "TerrorLevel";
        public const string EffectUndo = "Undo";

        /// <summary>
        /// Spirit activity levels step by factors of ten: 1, 10 and 100.
        /// </summary>
        public const int NumberOfFootstepsPerExplore = 3;
        public const int SmallSpiritActivity = 1;
        public const int MediumSpiritActivity = 10;
        public const int LargeSpiritActivity = 100;

        //
        // Key-Value Pair Preferences
        //

        public const string MusicVolumeKey = "MusicVolume";
        /// <summary>
        /// Music defaults to 0.8, while effects default to 1.
        /// </summary>
        public const float MusicVolumeDefaultValue = 0.8f;

        public const string EffectsVolumeKey = "EffectsVolume";
        public const float EffectsVolumeDefaultValue = 1f;

        public const string MainMenuIntroPopupHasBeenShownKey = "MainMenuIntroPopupHasBeenShown";

        /// <summary>
        /// Key for the board look. Its default is BoardStyle.Textured3D.
        /// </summary>
        public const string BoardStyleKey = "Use3DBoard";
        public const BoardStyle BoardStyleDefaultValue = BoardStyle.Textured3D;

        public const string AnimationSpeedKey = "AnimationSpeed";
        /// <summary>
        /// The default 0.5 is the curve's middle key. It gives AnimationSpeedFactor 1 and leaves
        /// UseInstantAnimations false.
        /// </summary>
        public const float AnimationSpeedDefaultValue = 0.5f;

        public const string UseNewGameStoryKey = "UseNewGameStory";
        public const bool UseNewGameStoryDefaultValue = true;

        public const string BoardZoomingKey = "BoardZooming";
        public const bool BoardZoomingDefaultValue = true;

        public const string ShowLandNumbersKey = "ShowLandNumbers";
        public const bool ShowLandNumbersDefaultValue = false;

        public const string StatisticsHistoryAmountIndexKey = "StatisticsHistoryAmountIndex";

        // game setup options:
        // we *are* using PlayerPrefs because these values do persist
        // across games and should be remembered
        public const string PowerProgressionKeyPrefix = "PowerProgression-";
        /// <summary>
        /// SetPlayerExperienceLevel writes this key as the enum's int value, and
        /// GetPlayerExperienceLevel reads it back.
        /// </summary>
        public const string PlayerExperienceLevelKey = "PlayerExperienceLevel";
        public const string UsingThematicMapKey = "UsingThematicMap";
        public const string NoBlightCardKey = "NoBlightCard";
        public const string BonusGrowthKey = "BonusGrowth";
        public const string OmitInitialExploreKey = "OmitInitialExplore";
        public const string UnlimitedUndoKey = "UnlimitedUndo";
        public const string EnablePostTutorialHintsKey = "EnablePostTutorialHintsKey";

        /**
         * Mouse clicks with a click-drag in the these pixel dimensions
         * won't be considered drag events
         */
        public const float MouseClickDriftThreshold = 10;

        /// <summary>
        /// Writes the level as its int value, then sets each progression spirit's flag to true for
        /// Beginner and false for any other level, then saves. For example, Beginner writes true
        /// under "PowerProgression-LightningsSwiftStrike" and the other three progression keys.
        /// </summary>
        public static void SetPlayerExperienceLevel(PlayerExperienceLevel level)
        {
            // set player experience level
            PlayerPrefsX.SetInt(GameConstants.PlayerExperienceLevelKey, (int)level);

            // update setup panel options too
            foreach (var spirit in GameConstants.AvailableProgressionSpirits)
            {
                // The key is the prefix plus the spirit identifier, so renaming an entry in
                // AvailableProgressionSpirits leaves any flag stored under the old name unread.
                PlayerPrefsX.SetBool(GameConstants.PowerProgressionKeyPrefix + spirit, level == PlayerExperienceLevel.Beginner);
            }

            // save
            PlayerPrefsX.Save();
        }

        public static PlayerExperienceLevel GetPlayerExperienceLevel()
        {
            // Casts the stored int to the enum. With nothing stored, the result is the enum's
            // value 0, and the cast does not check that a stored number is a defined level.
            return (PlayerExperienceLevel)PlayerPrefsX.GetInt(GameConstants.PlayerExperienceLevelKey, 0);
        }

        public static uint SteamAppID = 0;
        public static string GoogleStoreURL = "https://play.google.com/store/apps/details?id=YOUR_APP_ID";
        public static string GoogleMarketURL = "market://details?id=YOUR_APP_ID";
        public static string AppleStoreURL = "https://apps.apple.com/us/app/idYOUR_APPLE_APP_ID";
        public static string AppleStoreID = "YOUR_APPLE_APP_ID";
        public const string WebsiteURL = "http://game-website.example";
    }
}
