/*
 * Generates fear in the target land, then lets the owning spirit push explorers or towns out of
 * it. Fear is 2, or 6 when at least 4 Moon are in use. The push is started only after the fear
 * step has been yielded.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class TerrifyingNightmaresPowerController : PowerController
    {
        public TerrifyingNightmaresPowerController(GameController gameController, BaseController powerOwner, Handelabra.SpiritIsland.Engine.Model.Power power) : base(gameController, powerOwner, power)
        {

        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = (LandController)target;

            // generate 2 fear; e. generate 4 more fear; push up to 4 explorers or towns
            int fearAmount = 2;
            // With 4 or more Moon, fear becomes 2 + 4 = 6; with 3 it stays at 2.
            if (OwnerSpiritController.GetNumberOfElements(ElementType.Moon, elementsInUse) >= 4)
            { 
                fearAmount += 4;
            }
            var coroutine = GameController.GenerateFear(source, fearAmount, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Explorers and towns are pushed by one call. Its last two arguments are null and 4,
            // in the positions where the other powers here pass their push counts.
            coroutine = GameController.ActivatePush(source, OwnerSpiritController, targetLand,
                 p => p.IsExplorer || p.IsTown, null, 4);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
