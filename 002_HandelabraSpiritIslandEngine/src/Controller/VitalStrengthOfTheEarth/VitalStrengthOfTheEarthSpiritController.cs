/*
 * Sets up a spirit's starting presence and raises defense in lands where it has a sacred site. The
 * constructor joins the DefenseValueAdjustment ask list, which AskForDefenseValueAdjustment
 * answers. Setup moves two out-of-game presence to the highest-numbered Mountain land on the
 * spirit's starting board and waits for that move to finish. It then moves one more presence to
 * the highest-numbered Jungle land.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.VitalStrengthOfTheEarth
{
    public class VitalStrengthOfTheEarthSpiritController : SpiritController
    {
        public VitalStrengthOfTheEarthSpiritController(GameController gameController, Spirit spirit) : base(gameController, spirit)
        {
            if (GameController != null)
            {
                GameController.AddToAskList(AskType.DefenseValueAdjustment, this);
            }
        }

        public override IEnumerator Setup()
        {
            var highestJungleLand = this.FindHighestNumberedLandOnBoard(LandType.Mountain, this.StartingIslandBoardController);
            // Takes the first two presence from OutOfGame and passes false as the last argument to
            // MovePresence.
            MovePresenceAction mp = GameController.MovePresence(this, OutOfGame.AllPresenceControllers.Take(2), highestJungleLand, false);
            var coroutine = GameController.DoAction(mp);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            var highestLand = this.FindHighestNumberedLandOnBoard(LandType.Jungle, this.StartingIslandBoardController);
            // Runs only after the Mountain move has been awaited, and takes one presence from what
            // OutOfGame holds at that point.
            mp = GameController.MovePresence(this, OutOfGame.AllPresenceControllers.Take(1), highestLand, false);
            coroutine = GameController.DoAction(mp);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override int? AskForDefenseValueAdjustment(LandController land)
        {
            // Returns 3 for any land that holds this spirit's sacred site and null for every other
            // land.
            if(this.GameController.DoesLandContainSacredSiteOfSpirit(land, this))
            {
                return 3;

            }

            return null;
        }
    }
}
