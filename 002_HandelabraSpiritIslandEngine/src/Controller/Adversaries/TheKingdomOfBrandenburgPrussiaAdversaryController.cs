/*
 * Escalation for this adversary adds Towns: each island board that already holds a Town or City
 * gets one more Town, placed in a land that has none. Qualifying boards are filtered first. For
 * each board, the in-play lands without a Town become the candidates for a one-location selection,
 * and the selection's action adds the Town. Boards with no candidate land are skipped without a
 * prompt.
 */
using System;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.Adversaries
{
    public class TheKingdomOfBrandenburgPrussiaAdversaryController : AdversaryController
    {
        public TheKingdomOfBrandenburgPrussiaAdversaryController(GameController gameController, Adversary adversary)
            : base(gameController, adversary)
        {
        }

        public override IEnumerator Escalation()
        {
            // on each board with a Town or City, add a Town to a land without a Town
            var islandBoards = GameController.IslandBoardControllers.Where(b => b.Value.LandControllers.Where(l => l.HasTowns || l.HasCities).Any());
            // Each entry's Value is the board controller, and that is where the lands are read.
            foreach (var board in islandBoards)
            {
                // This Where query is deferred, so Any and the Contains in the selection criterion
                // each re-run it against the current Town placement.
                var landsWithoutTown = board.Value.LandControllers.Where(l => GameController.IsLandInPlay(this, l) && !l.HasTowns);
                if (landsWithoutTown.Any())
                {
                    var coroutine = GameController.SelectLocationsAndDoAction(this,
                        (LocationController l) => landsWithoutTown.Contains(l),
                        (BaseController bc, LocationController l) => GameController.DoAction(GameController.AddIslandPieces(bc, IslandPieceType.Town, l.ToEnumerable(), 1), true, true, false),
                        SelectLocationReason.AddingTown,
                        numberOfLocations: 1,
                        criteriaDescription: "lands without {Town}");
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }

        }
    }
}
