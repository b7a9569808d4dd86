/*
 * Generates fear in the target land only when the owner spirit has at least 1 Moon, 1 Air and 2
 * Water. Higher element counts raise the amount through nested checks, and the total is passed to
 * a single fear call.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.OceansHungryGrasp
{
    // generate fear in the target land, more with more moon, air and water
    public class PoundShipsToSplintersPowerController : PowerController
    {
        public PoundShipsToSplintersPowerController(GameController gameController, BaseController owner, Model.Power power)
            : base(gameController, owner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = target as LandController;

            int m = OwnerSpiritController.GetNumberOfElements(ElementType.Moon, elementsInUse);
            int a = OwnerSpiritController.GetNumberOfElements(ElementType.Air, elementsInUse);
            int w = OwnerSpiritController.GetNumberOfElements(ElementType.Water, elementsInUse);

            // requirement 1M + 1A + 2W
            if (m >= 1 && a >= 1 && w >= 2)
            {
                // add at least 1
                int amount = 1;
                // add +1 with 2M + 1A + 3W
                if (m >= 2 && a >= 1 && w >= 3)
                {
                    // The deepest check can only be reached from inside this one, so the three
                    // tiers stack.
                    amount++;
                    // add +2 with 3M + 2A + 4W
                    if (m >= 3 && a >= 2 && w >= 4)
                    {
                        // Tracing 3 Moon, 2 Air and 4 Water gives 1 + 1 + 2 = 4 fear. Tracing 3
                        // Moon, 1 Air and 4 Water fails the inner check and gives 2.
                        amount += 2;
                    }
                }
                // The target land is passed as the place where the fear is generated.
                IEnumerator switchCoroutine = GameController.GenerateFear(source, amount, targetLand);
                GameController.ExhaustCoroutine(switchCoroutine);
                yield return GameController.StartCoroutine(switchCoroutine);
            }
        }
    }
}
