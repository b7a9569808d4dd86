/*
 * Drowns towns, or cities too, in the target land, with the reach set by how many Water and Earth
 * elements the owner spirit has. Below 2 Water and 1 Earth it does nothing. Otherwise it builds a
 * piece filter, a count and a display name, then hands them to one piece selection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.OceansHungryGrasp
{
    // 2W + E: drown 1 town; 3W + 2E: towns or cities may be drowned; 4W + 3E: drown 2
    public class OceanBreaksTheShorePowerController : PowerController
    {
        public OceanBreaksTheShorePowerController(GameController gameController, BaseController owner, Model.Power power)
            : base(gameController, owner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController land = target as LandController;

            // Both counts come from the owner spirit, with the elements in use for this power
            // passed along.
            int water = OwnerSpiritController.GetNumberOfElements(ElementType.Water, elementsInUse);
            int earth = OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse);

            // if you meet minimum requirements
            if (water >= 2 && earth >= 1)
            {
                // 2W + E -> drown 1 town
                IEnumerable<IslandPieceController> piecesToDrown = land.Towns;
                // For example, 3 Water and 1 Earth stays at one town, and 4 Water and 2 Earth
                // drowns one town or city.
                int numberToDrown = 1;
                string pieceName = "{Town}";
                // 3W 2E -> drown 1 town or city
                if(water >= 3 && earth >= 2)
                {
                    // Where is lazy, so the selection predicate's Contains call sees the land's
                    // invaders as they are when each piece is tested.
                    piecesToDrown = land.Invaders.Where(p => p.IsTown || p.IsCity);
                    pieceName += "/{City}";
                }
                // 4W 3E -> drown 2
                if(water >= 4 && earth >= 3)
                {
                    // Every count that passes this check also passes the town-or-city check above,
                    // so two drowned pieces are always chosen from towns and cities.
                    numberToDrown = 2;
                }
                // select pieces
                IEnumerator switchCoroutine = GameController.SelectPiecesAndDoAction(
                    source,
                    (PieceController p) => piecesToDrown.Contains(p),
                    (BaseController bc, PieceController p) => GameController.DoAction(GameController.DoSpiritUniqueAction(bc, OwnerSpiritController, p.ToEnumerable())),
                    SelectPieceReason.DrownPiece,
                    null,
                    numberToDrown, //numberToSelect
                    null,
                    false,
                    false,
                    null,
                    pieceName
                    );
                // Each chosen piece goes through the spirit's unique action, with the owner spirit
                // as the actor.
                GameController.ExhaustCoroutine(switchCoroutine);
                yield return GameController.StartCoroutine(switchCoroutine);
            }
        }
    }
}
