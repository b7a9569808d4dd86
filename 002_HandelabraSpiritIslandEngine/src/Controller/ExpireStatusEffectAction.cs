/*
 * Takes a status effect out of play in a fixed order. Its triggers are dropped first, then its
 * expiry behaviour runs as a nested coroutine. Only after that is it removed from the game model,
 * from the controller's list and from every ask list.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ExpireStatusEffectAction : GameAction
    {
        public StatusEffectController StatusEffectController { get; private set; }

        public ExpireStatusEffectAction(GameController gameController, BaseController source, StatusEffectController effect)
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
            return $"\"{StatusEffectController.Title}\" expired.";
        }

        public override IEnumerator DoActionCoroutine()
        {
            // Any triggering effects should be cleaned up when the status effect expires
            foreach (var trigger in StatusEffectController.Triggers.ToList())
            {
                StatusEffectController.RemoveTrigger(trigger);
                StatusEffectController.Triggers.Remove(trigger);
            }

            // Runs while the effect is still registered, so expiry code can still reach it through
            // the game and the controller, but its triggers no longer fire.
            var coroutine = StatusEffectController.PerformOnExpiry();
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            GameController.Game.RemoveStatusEffect(StatusEffectController.StatusEffect);
            GameController.RemoveStatusEffectController(StatusEffectController);
            // Clears it from every ask list as well, so no list still refers to it after it
            // expires.
            GameController.RemoveFromAllAskLists(StatusEffectController);
        }
    }
}
