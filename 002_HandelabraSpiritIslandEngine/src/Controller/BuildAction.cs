/*
 * Places one invader building in one land. The constructor picks the piece type once.
 * DoActionCoroutine adds that piece through a nested add-pieces action and waits for it to finish.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class BuildAction : InvaderAction
    {
        public IslandPieceType BuildingType { get; private set; }

        public BuildAction(GameController gameController, BaseController source, LandController landToBuild)
                    : base(gameController, source, landToBuild)
        {
            // A city is built only when towns strictly outnumber cities: 2 towns and 1 city give a
            // city, while 1 town and 1 city, or neither, give a town.
            if (LandTargetForInvaderAction.NumberOfTowns > LandTargetForInvaderAction.NumberOfCities)
                BuildingType = IslandPieceType.City;
            else
                BuildingType = IslandPieceType.Town;
        }

        public override IEnumerator DoActionCoroutine()
        {
            // BuildingType may be City here even though the variable is named for towns.
            var addTownAction = GameController.AddIslandPieces(this, BuildingType, LandTargetForInvaderAction.ToEnumerable());
            var coroutine = GameController.DoAction(addTownAction);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            var done = pastTense ? "built" : "build";

            return $"The Invaders {done} a {BuildingType} in {LandTargetForInvaderAction.Title}.";
        }
    }
}
