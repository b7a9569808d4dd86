/*
 * Fear card effects, one per terror level. Level 1 makes each land holding any Presence Defend 2.
 * Level 2 does the same, then gives each Spirit Energy equal to the number of lands holding both
 * Invaders and that Spirit's Sacred Site. Level 3 hands Invader removal to every player through
 * EachPlayerRemovesIslandPieces, with a per-land figure of twice that land's Presence. Energy
 * gains run as separate FearAction rule actions, one after another in SpiritControllers order.
 */
using System;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class BeliefTakesRootFearCardController : FearCardController
    {
        /// <summary>
        /// False at terror level 1 and true at levels 2 and 3.
        /// </summary>
        public override bool UseSingleRuleAction { get { return GameController.TerrorLevel > 1; } }

        public BeliefTakesRootFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {
        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            // The Presence lands are gathered once, before the action is built, and DefendLands
            // receives that set.
            IEnumerable<LandController> landControllers = FindLandControllers(l => l.NumberOfPresence > 0);
            DefendAction defendAction = GameController.DefendLands(source, landControllers, 2);
            IEnumerator storedResults = GameController.DoAction(defendAction, true, true, false);
            GameController.ExhaustCoroutine(storedResults);
            yield return GameController.StartCoroutine(storedResults);
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            // each land with Presence Defends 2
            IEnumerable<LandController> landControllers = FindLandControllers(l => l.NumberOfPresence > 0);
            GameAction defendAction = GameController.DefendLands(source, landControllers, 2);
            IEnumerator storedResults = GameController.DoAction(defendAction, true, true, false);
            GameController.ExhaustCoroutine(storedResults);
            yield return GameController.StartCoroutine(storedResults);

            // each Spirit gains 1 Energy per land with Invaders and its Sacred Site
            IEnumerable<LandController> landsWithInvaders = FindLandControllers(l => l.HasInvaders());
            foreach (SpiritController spirit in SpiritControllers)
            {
                // Example: a Spirit with Sacred Sites in three lands, two of which hold Invaders,
                // gets energy 2.
                IEnumerable<LandController> landsWithInvadersAndPresence = landsWithInvaders.Where(l => GameController.DoesLandContainSacredSiteOfSpirit(l, spirit, true));
                int energy = landsWithInvadersAndPresence.Count();
                // A Spirit with no qualifying land gets no GainEnergy action and no rule action at
                // all.
                if (energy > 0)
                {
                    storedResults = GameController.PerformRuleAction(source, bc => GameController.DoAction(GameController.GainEnergy(bc, spirit, energy, false, false), true, true, false), RuleActionType.FearAction);
                    GameController.ExhaustCoroutine(storedResults);
                    yield return GameController.StartCoroutine(storedResults);
                }
            }
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            // The per-land lambda ignores the Spirit and returns 2 × Presence, so a land with 3
            // Presence yields 6.
            var coroutine = GameController.EachPlayerRemovesIslandPieces(source,
                (SpiritController s, IslandPieceController p) => p.IsInvader,
                null,
                (SpiritController s, LandController l) => 2 * l.NumberOfPresence,
                null,
                true,
                RuleActionType.FearAction,
                null,
                true,
                "lands",
                "Invaders");
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
