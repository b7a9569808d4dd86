/*
 * Applies defend 3 to the target land as an action, then creates a dahan simultaneous-damage
 * status effect on that same land. The defend action finishes before the status effect is created.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.Thunderspeaker
{
    public class WordsOfWarningPowerController : PowerController
    {
        public WordsOfWarningPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            var defend = GameController.DefendLand(source, targetLand, 3);
            var coroutine = GameController.DoAction(defend);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // The status effect is created with this power as its source, unlike the defend above,
            // which uses the source passed in.
            coroutine = GameController.CreateDahanSimultaneousDamageStatusEffect(this, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
