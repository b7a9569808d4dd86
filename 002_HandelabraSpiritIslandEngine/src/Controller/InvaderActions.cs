/*
 * Declares the base for invader steps on a land, reported to the game as rule actions of the
 * invader kind, and the Explore step built on it. Exploring adds one Explorer to the target land
 * through a nested AddIslandPieces action. Once that finishes, it journals the land together with
 * the explore-slot invader card when one was given.
 */
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections.Generic;
using Handelabra;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public abstract class InvaderAction : GameAction
    {
        public LandController LandTargetForInvaderAction { get; protected set; }

        public override bool IsRuleAction { get { return true; } }

        public InvaderAction(GameController gameController, BaseController source, LandController landTarget) : base(gameController, source)
        {
            LandTargetForInvaderAction = landTarget;
        }

        /// <summary>
        /// Pairs with IsRuleAction above, so subclasses report the InvaderAction rule type unless
        /// they override it.
        /// </summary>
        public override RuleActionType? GetRuleActionType()
        {
            return RuleActionType.InvaderAction;
        }
    }

    public class ExploreAction : InvaderAction
    {
        public LandController SourceLand { get; private set; }

        public InvaderCardController ExploreSlotInvaderCard { get; private set; }

        public ExploreAction(GameController gameController, BaseController source, LandController landToExplore, LandController sourceLand = null, InvaderCardController exploreSlotInvaderCard = null) : base(gameController, source, landToExplore)
        {
            SourceLand = sourceLand;
            ExploreSlotInvaderCard = exploreSlotInvaderCard;
        }

        public override IEnumerator DoActionCoroutine()
        {
            // The target land is wrapped as a one-item sequence, and the count of 1 places a
            // single Explorer.
            AddIslandPiecesAction addIslandPiecesAction = GameController.AddIslandPieces(this, IslandPieceType.Explorer, LandTargetForInvaderAction.ToEnumerable(), 1);
            IEnumerator addIslandPiecesCoroutine = GameController.DoAction(addIslandPiecesAction);
            GameController.ExhaustCoroutine(addIslandPiecesCoroutine);
            yield return GameController.StartCoroutine(addIslandPiecesCoroutine);

            // Recorded only after the Explorer is placed; ExploreSlotInvaderCard may be null, as
            // its constructor default allows.
            JournalIndex = Journal.RecordExploreLandJournalEntry(LandTargetForInvaderAction.Land, ExploreSlotInvaderCard?.InvaderCard);

            yield break;
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            string tense = pastTense ? "explored" : "explore";
            return $"The Invaders {tense} {LandTargetForInvaderAction.Title}.";
        }
    }
}
