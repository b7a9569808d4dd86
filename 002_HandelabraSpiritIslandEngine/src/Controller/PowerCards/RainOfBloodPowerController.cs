/*
 * Generates fear in the target land, with the amount raised by one when it holds enough towns and
 * cities.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class RainOfBloodPowerController : PowerController
    {
        public RainOfBloodPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            int fearAmount = 2;
            // Towns and cities count together: 1 town plus 1 city reaches 2 and gives 3 fear,
            // while a single city gives 2.
            if (targetLand.NumberOfTowns + targetLand.NumberOfCities >= 2)
            {
                fearAmount++;
            }

            var coroutine =  GameController.GenerateFear(source, fearAmount, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
