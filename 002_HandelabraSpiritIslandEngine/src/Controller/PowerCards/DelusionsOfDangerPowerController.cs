/*
 * Lets the owner spirit choose one of two effects on the target land: push exactly 1 explorer
 * away, or generate 2 fear there. Both options are built as Effect delegates, and only the one
 * picked in ActivateSelectEffect runs.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class DelusionsOfDangerPowerController : PowerController
    {
        public DelusionsOfDangerPowerController(GameController gameController, BaseController powerOwner, Model.Power power) : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            List<Effect> effects = new List<Effect>();
            // Minimum and maximum are both 1, so choosing the push means moving exactly one
            // explorer.
            effects.Add(new Effect(GameController, "Push 1 {Explorer}", () => GameController.ActivatePush(source, OwnerSpiritController, targetLand, (p) => p.IsExplorer, 1, 1)));
            effects.Add(new Effect(GameController, "2 {Fear}", () => GameController.GenerateFear(source, 2, targetLand)));
            var coroutine = GameController.ActivateSelectEffect(source, OwnerSpiritController, effects);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
