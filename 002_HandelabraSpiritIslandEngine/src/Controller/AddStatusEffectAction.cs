/*
 * Puts a status effect into play in three steps. The model effect is added to the game, its
 * controller is registered with the game controller, and then its creation behaviour runs as a
 * nested coroutine.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class AddStatusEffectAction : GameAction
    {
        public StatusEffectController StatusEffectController { get; private set; }

        public AddStatusEffectAction(GameController gameController, BaseController source, StatusEffectController effect)
            : base(gameController, source)
        {
            StatusEffectController = effect;
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: StatusEffectController={StatusEffectController}]";
        }

        public override string ToFriendlyString(bool past)
        {
            return $"{StatusEffectController.Title}.";
        }

        public override IEnumerator DoActionCoroutine()
        {
            // Both registrations happen before PerformOnCreation, so anything the effect does on
            // creation can already find it in the game and in the controller.
            GameController.Game.AddStatusEffect(StatusEffectController.StatusEffect);
            GameController.AddStatusEffectController(StatusEffectController);

            var coroutine = StatusEffectController.PerformOnCreation();
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
