/*
 * Stores a source, a timing, a priority and two delegates, all set once in the constructor.
 * DoesMatchTypeAndCriteria tests an action against the type and the criteria. RunTrigger runs the
 * response as a coroutine through the stored game controller.
 */
using System;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// A trigger on game actions of type T (or a subclass of it) that meet a criteria; the response
    /// runs before or after the action, as the timing says.
    /// </summary>
    public class Trigger<T> : ITrigger where T : GameAction
    {
        private GameController GameController { get; set; }

        public Type ActionType => typeof(T);

        public BaseController Source { get; private set; }

        public TriggerTiming TriggerTiming { get; private set; }

        public TriggerPriority TriggerPriority { get; private set; }

        private Func<T, bool> Criteria { get; set; }

        private Func<T, IEnumerator> Response { get; set; }

        public Trigger(GameController gameController, BaseController source, Func<T, bool> criteria, Func<T, IEnumerator> response, TriggerTiming triggerTiming, TriggerPriority triggerPriority)
        {
            GameController = gameController;
            Source = source;
            Criteria = criteria;
            Response = response;
            TriggerTiming = triggerTiming;
            TriggerPriority = triggerPriority;
        }

        public bool DoesMatchTypeAndCriteria(GameAction action)
        {
            // The type test comes first and && stops early, so an action of another type returns
            // false and Criteria only ever receives a non-null T.
            return action is T && Criteria(action as T);
        }

        public IEnumerator RunTrigger(GameAction action)
        {
            // The cast uses as, so an action that is not a T reaches the response as null. The
            // response therefore relies on the action having passed DoesMatchTypeAndCriteria
            // first.
            IEnumerator coroutine = Response(action as T);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: ActionType={ActionType.Name}, Source={Source}, TriggerTiming={TriggerTiming}, TriggerPriority={TriggerPriority}]";
        }
    }
}
