/*
 * Chooses between two effects depending on whether the target land holds invaders. With invaders
 * it pushes explorers; otherwise it removes 1 blight. Exactly one branch runs per use.
 */
using System.Collections;
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class SongOfSanctityPowerController : PowerController
    {
        public SongOfSanctityPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = (LandController)target;
            if (targetLand.HasInvaders(true))
            {
                // NumberOfExplorers is passed as both of the last two arguments, read when the
                // push is set up. For 3 explorers the call receives 3 and 3.
                var coroutine = GameController.ActivatePush(source, OwnerSpiritController, targetLand, p => p.IsExplorer, 
                    targetLand.NumberOfExplorers, targetLand.NumberOfExplorers);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
            else
            {
                // This branch runs only when the HasInvaders(true) check above is false.
                RemoveBlightAction removeBlight = GameController.RemoveBlight(source, targetLand, 1);
                var coroutine = GameController.DoAction(removeBlight);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
