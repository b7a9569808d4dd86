/*
 * Places one presence in the highest-numbered wetland on the starting board during setup. It also
 * answers the SacredSite ask: a wetland holding this spirit's presence counts as a sacred site,
 * and every other case is left to the base rule.
 */
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.RiverSurgesInSunlight
{
    public class RiverSurgesInSunlightSpiritController : SpiritController
    {
        public RiverSurgesInSunlightSpiritController(GameController gameController, Spirit spirit) : base(gameController, spirit)
        {

            //ask if land contains sacred site
            if (GameController != null) GameController.AddToAskList(AskType.SacredSite, this);
        }

        public override IEnumerator Setup()
        {
            //put 1 presence in a wetland
            var wetland = FindHighestNumberedLandOnBoard(LandType.Wetland, StartingIslandBoardController);

            var movePresenceAction = GameController.MovePresence(this, OutOfGame.AllPresenceControllers.Take(1), wetland);
            var movePresenceCoroutine = GameController.DoAction(movePresenceAction);
            GameController.ExhaustCoroutine(movePresenceCoroutine);
            yield return GameController.StartCoroutine(movePresenceCoroutine);
        }

        public override bool? AskIfContainsSacredSite(SpiritController spirit, LandController land, bool forPowerTargeting = false)
        {
            // The spirit == this check limits the wetland rule to this spirit's own presence, so
            // other spirits asking about the same wetland get the base answer.
            if (land.IsWetland && spirit == this && land.PresenceOfSpirit(spirit, forPowerTargeting, true) > 0)
                return true;

            return base.AskIfContainsSacredSite(spirit, land, forPowerTargeting);
        }
    }
}
