/*
 * Shared enumerations used across the engine to name ask queries, action kinds, selection reasons,
 * phases, states and outcomes. Members get implicit values from their declaration order, starting
 * at zero, so inserting or reordering members changes the number behind every later member of that
 * enum.
 */
namespace Handelabra.SpiritIsland.Engine
{
    /// <summary>
    /// Controllers sign up for a kind with GameController.AddToAskList and are then consulted
    /// through matching overrides; for example an adversary registered for DamageAmountAdjustment
    /// answers AskForDamageAmountAdjustment, summing its level controllers' values and returning
    /// null when none of them gives one.
    /// </summary>
    public enum AskType
    {
        DefenseValueAdjustment,
        SacredSite,
        PowerSpeed,
        LandType,
        LandInPlay,
        DahanSimultaneousDamage,
        ShouldBuildInLand,
        SpiritOwnsPresence,
        PowerRange,
        ModifiesPowerActivations,
        NextStateController,
        DamageAmountAdjustment,
        EnergyCostAdjustment,
        BlightCardBlightedIslandNumberPerPlayerAdjustment,
        /// <summary>
        /// A controller registered here answers AskIfPreventsAutoRavage; returning true stops
        /// Ravage from resolving on its own, as needed when a response asks a player to pick a
        /// land.
        /// </summary>
        PreventsAutoResolvingRavage,
        PreventInvadersDestroyedWinCondition,
        PreventTerrorVictoryWinCondition,
        AddExtraWinCondition, 
        AddExtraLoseCondition,
        HasRuleActionFlag,
        LandCanBeRavaged,
        IslandPieceHealthAdjustment,
        LandCanBeBlighted,
        ReplacesEnding,
        /// <summary>
        /// Some effects cause damage to be dealt that should not actually deal any damage.
        /// </summary>
        MakesDamagePretend
    }
    
    public enum CancelActionType
    {
        Explore,
        Build,
        DamageToPiece,
        AddBlight,
        DestroyPiece,
        Ravage,
    }
    
	public enum Complexity
	{
		Low,
		Moderate,
		High
	}
    
    public enum ContinueReason
    {
        FinishedPhase,
        FinishedMovingPieces,
        FinishedUsingPowers,
        FinishedPlayingPowerCards,
        None
    }
    
	public enum EndingResult
	{
		WinInvadersDestroyed,
        WinTerrorVictory,
        WinSacrificeVictory,
        WinScenario,
        LoseSpiritDestroyed,
		LoseTimeRunsOut,
        LoseTooMuchBlight,
		LoseAdversary,
        LoseScenario
	}
    
    public enum GrowthType
    {
        ReclaimCards,
        GainPowerCard,
        AddPresence,
        GainEnergy,
        CardPlayThisTurn,
        AddPresenceJungleWetland,
        AddPresenceDahanInvaders,
        AddPresenceDahan,
        GatherPresenceEachOcean,
        AddPresenceOcean,
        PushPresenceEachOcean,
        AddPresenceCoastal
    }
    
    public enum IslandPieceType
    {
        Dahan,
        Explorer,
        Town,
        City
    }
    
	public enum LandType
	{
		Jungle,
        Mountain,
        Ocean,
        Sands,
        Wetland,
        /// <summary>
        /// Coastal can appear among an invader card's land types; adversary setup matches it
        /// through a land's IsCoastal check rather than against the land's LandType.
        /// </summary>
        Coastal
	}
    
	public enum LocationType
	{
		PlayArea,
		Deck,
		Discard,
		Hand,
		Land,
		Blight,
        Explore,
        Build,
        Ravage,
        PresenceTrackNode,
        ProgressionDeck,
        OutOfGame,
        MajorPowerDeck,
        MajorPowerDiscard,
        MinorPowerDeck,
        MinorPowerDiscard,
        Reveal,
        Scenario,
        AdversaryInvaderSlot,
        FearEarned
	}
    
    /// <summary>
    /// Values rise from Low to Critical; adversary rule messages are sent at Standard.
    /// </summary>
    public enum MessagePriority
    {
        Low,
        Standard,
        High,
        Critical
    }
    
    public enum MoveCardReason
    {
        PlayingPowerCard,
        GainingPowerCard,
        Debugging,
        AdvancingInvaderCards,
        ForgettingPowerCard,
        EarningFearCard,
        ReclaimingPowerCard,
        SettingTerrorLevel,
        /// <summary>
        /// Tags the setup discard of the top Invader card that comes before extra Towns are placed.
        /// </summary>
        AdversarySetup,
        UnplayingPowerCard
    }

    public enum PhaseType
    {
        StartOfGame,
        Spirit,
        FastPower,
        Invader,
        SlowPower,
        TimePasses
    }

    public enum PowerType
    {
        Major,
        Minor,
        Unique,
        Innate
    }
    
    public enum PracticeModeType
    {
        StartOfGameGrowth,
        SkipInitialInvaderActions,
        UnlimitedUndo,
        NoBlightCard
    }
    
    /// <summary>
    /// Tags what a rule action is performed as; explore responses run under InvaderAction via
    /// PerformRuleAction.
    /// </summary>
    public enum RuleActionType
    {
        SpiritAction,
        InvaderAction
       ,FearAction
       ,BlightAction
       ,ScenarioAction
    }
    
    public enum SelectCardReason
    {
        RepeatPower,
        ReclaimCard,
        GainPower,
        ForgetPower,
        FlipCard,
        GiftPower
    }
    
    public enum SelectLocationReason
    {
        PowerDeckToDrawFrom,
        CascadingBlight,
        AddingPresence,
        RemovingInvaders,
        GatherAndDamage,
        PerformPower,
        Push,
        MovePieceToLand,
        DealDamage,
        SelectEffect,
        Gather,
        PushOrGather,
        /// <summary>
        /// Used both for adding a Town next to a land receiving Blight and for the setup Town on
        /// the least-invaded matching land.
        /// </summary>
        AddingTown,
        BuildingInLand,
        AddingExplorer,
        RemoveBlight,
        ReplacingInvaders,
        RavageLand,
        DestroyPresenceAndPush,
        MovePresence,
        InnerLand,
        Defend,
        MovePieceToLegalPosition
    }

    public enum SelectPieceReason
    {
        DestroyPresence,
        DestroyPiece,
        /// <summary>
        /// Used when a player picks which Dahan to turn into a Town because the Dahan are not all
        /// the same.
        /// </summary>
        ReplacePiece,
        RemovePiece,
        DrownPiece,
        MovePiece,
        DealDamage,
        MovePresence,
        DestroyToPreventBuild,
        DestroyToPreventRavage
    }

    public enum SelectSpiritReason
    {
        PayEnergy,
        ForgetPowerOrDestroyPresence
    }

    public enum SpiritPhaseStatus
    {
        Grow,
        GainEnergy,
        PlayPayPower,
        Complete
    }
    
    public enum StateType
    {
        PlayerSetup,
        InvadersStartingAction,
        Grow,
        GainEnergy,
        PlayPayPower,
        FastPower,
        BlightedIsland,
        Fear,
        Ravage,
        Build,
        Explore,
        AdvanceInvaderCards,
        SlowPower,
        TimePasses,
        HighImmigration,
        SpiritPhase,
        None
    }
    
    public enum StatusEffectType
    {
        RepeatPower,
        SkipInvaderActions,
        CancelAction,
        ModifyPowerSpeed,
        DahanSimultaneousDamage,
        AdjustHealth
    }

    public enum TargetType
    {
        AnyLand,
        Coastal,
        Inland,
        LandWithInvaders,
        LandWithNoInvaders,
        Jungle,
        Mountain,
        Ocean,
        Sands,
        Wetland,
        AnySpirit,
        AnotherSpirit,
        LandWithDahan,
        LandWithBlight,
        LandWithNoBlight,
        JungleWetland,
        MountainJungle,
        LandWithCity,
        MountainWetland
    }

    public enum TrackNodeType
	{
        EnergyPerTurn,
        CardPlaysPerTurn,
		Element,
        ReclaimCards
	}

    /// <summary>
    /// Passed with each trigger alongside its timing; values rise from Low to High.
    /// </summary>
    public enum TriggerPriority
    {
        Low,
        Standard,
        High
    }

    /// <summary>
    /// Before triggers run while the action can still be changed, such as adding an extra Blight to
    /// it; After triggers react to its result.
    /// </summary>
    public enum TriggerTiming
    {
        Before,
        After
    }
    
    public enum VictoryCondition
    {
        NoExplorers,
        NoTowns,
        NoCities
    }
}
