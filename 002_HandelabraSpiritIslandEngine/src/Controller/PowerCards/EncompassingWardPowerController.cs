/*
 * Defends every land where the target spirit has presence by 2, using a single DefendLands action
 * run through DoAction.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class EncompassingWardPowerController : PowerController
    {
        public EncompassingWardPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetSpirit = target as SpiritController;
            // The filter keeps lands whose presence count for the target spirit is above zero; a
            // spirit with no presence anywhere leaves no land matching.
            var affectedLands = FindLandControllers(l => l.PresenceOfSpirit(targetSpirit) > 0);
            var action = GameController.DefendLands(source, affectedLands, 2);
            var coroutine = GameController.DoAction(action);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
