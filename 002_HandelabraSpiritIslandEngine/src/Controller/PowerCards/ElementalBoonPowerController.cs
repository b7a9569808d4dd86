/*
 * Has the target spirit choose 3 elements and grants them to that spirit, then grants the same
 * elements to the card's owner when the owner is a different spirit. The choice runs as an
 * exclusive activation that must finish before its ElementsChosen are read, which is why its
 * coroutine is yielded first.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class ElementalBoonPowerController : PowerController
    {
        public ElementalBoonPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
            
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetSpirit = target as SpiritController;

            var elementAct = GameController.CreateChooseElementsActivation(source, targetSpirit, 3);
            var coroutine = GameController.ActivateExclusive(source, elementAct.ToEnumerable());
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            var gainElementsAction = GameController.GainElements(source, targetSpirit, elementAct.ElementsChosen);
            coroutine = GameController.DoAction(gainElementsAction);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Compared by reference: targeting the owner itself grants the 3 elements once, not
            // twice, while any other spirit leads to both gaining them.
            if (targetSpirit != OwnerSpiritController)
            {
                gainElementsAction = GameController.GainElements(source, OwnerSpiritController, elementAct.ElementsChosen);
                coroutine = GameController.DoAction(gainElementsAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }

    }
}
