/*
 * Generates 2 fear first, then lets the target spirit pick one land where it has presence and
 * there are explorers or towns. In that land, the target spirit may push one explorer and then one
 * town. If no land qualifies, or none is picked, only the fear happens.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.ShadowsFlickerLikeFlame
{

    // generate 2 fear
    // the target spirit may push 1 explorer and 1 town from a land with its presence
    public class MantleOfDreadPowerController : PowerController
    {
        public MantleOfDreadPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            // A null land means this fear is not tied to any land.
            IEnumerator switchCoroutine = GameController.GenerateFear(source, 2, null);
            GameController.ExhaustCoroutine(switchCoroutine);
            yield return GameController.StartCoroutine(switchCoroutine);

            // store spirit
            SpiritController spirit = target as SpiritController;
            // select land with the spirit's presence and explorers or towns
            IEnumerable<LandController> lands = FindLandControllers((LandController l) =>
            {
                // The land needs both presence of the target spirit and at least one explorer or
                // town, so every land offered has something to push.
                return l.PresenceOfSpirit(spirit) > 0 && ( l.HasExplorers || l.HasTowns );
            });
            // If no land qualifies, the selection is skipped entirely.
            if ( lands.Any() )
            {
                List<SelectLocationActivation> storedResults = new List<SelectLocationActivation>();
                // Only the target spirit is offered the choice, and the selection writes its
                // result into the storedResults list.
                switchCoroutine = GameController.ActivateSelectLocation(source, new SpiritController[] { spirit }, lands, SelectLocationReason.Push, storedResults);
                GameController.ExhaustCoroutine(switchCoroutine);
                yield return GameController.StartCoroutine(switchCoroutine);
                // If nothing was chosen, the pushes are skipped.
                if (DidSelectLocation(storedResults))
                {
                    LandController land = GetSelectedLocation(storedResults) as LandController;

                    // The explorer push and the town push each run with 0 and 1, so either can be
                    // declined on its own.
                    switchCoroutine = GameController.ActivatePush(source, spirit, land, (IslandPieceController p) => p.IsExplorer, 0, 1);
                    GameController.ExhaustCoroutine(switchCoroutine);
                    yield return GameController.StartCoroutine(switchCoroutine);

                    // This push runs after the explorer push is done, against the same chosen
                    // land.
                    switchCoroutine = GameController.ActivatePush(source, spirit, land, (IslandPieceController p) => p.IsTown, 0, 1);
                    GameController.ExhaustCoroutine(switchCoroutine);
                    yield return GameController.StartCoroutine(switchCoroutine);
                }
            }
        }
    }
}
