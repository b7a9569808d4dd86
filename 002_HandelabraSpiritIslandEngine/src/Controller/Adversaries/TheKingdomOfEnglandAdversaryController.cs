using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.Adversaries
{
    /// <summary>
    /// Handle The Kingdom of England.
    /// </summary>
    public class TheKingdomOfEnglandAdversaryController : AdversaryController
    {
        public TheKingdomOfEnglandAdversaryController(GameController gameController, Adversary adversary)
            : base(gameController, adversary)
        {
            //Level 1: ask whether to Build in lands without Invaders
            if (Level >= 1)
            {
                // Registered for every level of this adversary, because any level from 1 up can
                // force builds in empty lands.
                GameController.AddToAskList(AskType.ShouldBuildInLand, this);
            }

            //If a Land ever has 7 Towns & Cities, the game is immediately lost.
            AddTrigger<MoveAction>(m => FindLandControllers(l => l.NumberOfTownsAndCities >= 7).Any(),
                m => GameController.DoAction(GameController.GameOver(this, EndingResult.LoseAdversary)),
                TriggerTiming.After,
                TriggerPriority.Standard);
        }

        public override bool? AskIfShouldBuildInLand(LandController land)
        {
            //a Land without Invaders is Built in if its adjacent Lands have at least 2 Towns/Cities
            if (!land.HasInvaders())
            {
                // Counts towns and cities across all adjacent lands together, so one city next
                // door plus one town elsewhere is enough (1 + 1 = 2).
                if (land.GetAdjacentLands(this).Select(l => l.NumberOfTownsAndCities).Sum() >= 2)
                {
                    return true;
                }
            }
            // Null leaves the decision to the normal build rules instead of forbidding the build.
            return null;
        }

        public override IEnumerator Escalation()
        {
            //level 3 is handled in HighImmigrationStateController
            //on each board with any Town or City, Build in the lands with the most Towns/Cities.
            var boards = GameController.IslandBoardControllers.Where(b => b.Value.LandControllers.Where(l => l.HasTowns || l.HasCities).Any());

            // Boards with no town or city are skipped, so they get no escalation build.
            foreach (var board in boards)
            {
                List < LandController> landsWithMostTownCities = new List<LandController>();
                var lands = from l
                                in board.Value.LandControllers
                            where
                                GameController.IsLandInPlay(this, l)
                            orderby
                                l.NumberOfTownsAndCities descending
                            select
                                l;

                //find all lands with the same most towns+cities
                if (lands.Any())
                {
                    // The list is sorted descending, so the first land holds the highest count;
                    // any land tied with it is also a choice, e.g. counts 3, 3, 1 give two
                    // candidate lands.
                    int highestValue = lands.First().NumberOfTownsAndCities;
                    landsWithMostTownCities.AddRange(lands.Where(l => l.NumberOfTownsAndCities == highestValue));
                    //now you have a list of all the lands with the most towns+cities

                    //then build in one of them
                    IEnumerator buildCoroutine = GameController.SelectLocationsAndDoAction(this,
                        (l) => landsWithMostTownCities.Contains(l),
                        (bc, location) => GameController.DoAction(GameController.BuildLand(bc, location as LandController)),
                        SelectLocationReason.BuildingInLand,
                        null, 1, null, false, true, null, false, false, null,
                        "lands with the most {Town}/{City}");
                    GameController.ExhaustCoroutine(buildCoroutine);
                    yield return GameController.StartCoroutine(buildCoroutine);
                }

            }
        }
    }
}
