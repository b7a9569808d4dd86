/*
 * Applies two element-gated effects based on the owner's elements in use. The two checks are
 * independent, so enough Moon and Air can trigger both. With at least 2 Moon and 2 Air, the source
 * selects from unflipped fear cards outside the fear discard, and each selected card is flipped
 * through DoAction. With at least 3 Moon, the targeted spirit picks one element it already holds
 * and gains it again.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.BringerOfDreamsAndNightmares
{
    public class SpiritsMayYetDreamPowerController : PowerController
    {
        public SpiritsMayYetDreamPowerController(GameController gameController, BaseController owner, Power power) : base(gameController, owner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            // Element counts come from the owner, but the element choice and gain apply to
            // targetSpirit, which may be a different spirit.
            SpiritController targetSpirit = target as SpiritController;

            int numMoons = OwnerSpiritController.GetNumberOfElements(ElementType.Moon, elementsInUse);
            int numAir = OwnerSpiritController.GetNumberOfElements(ElementType.Air, elementsInUse);

            if (numMoons >= 2 && numAir >= 2)
            {
                // You may flip unflipped fear cards that are not in the Fear discard.
                List<CardController> validCards = GameController.FindCardControllers(cc => cc.IsFearCard && !cc.IsFlipped && cc.OwnerLocationController != GameController.FearDiscard).ToList();
                // The per-card lambda builds a FlipCard action and runs it, so each selected card
                // is flipped with its own action.
                IEnumerator flipFearCardsRoutine = GameController.SelectCardsAndDoAction(source, validCards, (bc, cc) => GameController.DoAction(GameController.FlipCard(bc, cc)), SelectCardReason.FlipCard, null, 1, null, true, "fear cards");
                GameController.ExhaustCoroutine(flipFearCardsRoutine);
                yield return GameController.StartCoroutine(flipFearCardsRoutine);
            }

            if (numMoons >= 3)
            {
                // The Spirit may "re-gain" an Element they currently have one or more of.
                IEnumerable<ElementType> remainingTypes = targetSpirit.Elements.Keys.Where(k => targetSpirit.Elements[k] > 0).Distinct();
				// When the target holds no elements, no choice is created and nothing is gained.
				if (remainingTypes.Any())
                {
                    ChooseElementsActivation elementAct = GameController.CreateChooseElementsActivation(
                        source,
                        targetSpirit,
                        1,
                        false,
                        false,
                        remainingTypes);
                    IEnumerator chooseElementRoutine = GameController.ActivateExclusive(source, elementAct.ToEnumerable());
                    GameController.ExhaustCoroutine(chooseElementRoutine);
                    yield return GameController.StartCoroutine(chooseElementRoutine);
                    // A null or empty ElementsChosen, as after a declined choice, skips
                    // GainElements.
                    if (elementAct.ElementsChosen != null && elementAct.ElementsChosen.Any())
                    {
                        GainElementsAction gainElement = GameController.GainElements(
                            source,
                            targetSpirit,
                            elementAct.ElementsChosen);
                        chooseElementRoutine = GameController.DoAction(gainElement);
                        GameController.ExhaustCoroutine(chooseElementRoutine);
                        yield return GameController.StartCoroutine(chooseElementRoutine);
                    }
                }
            }
        }
    }
}
