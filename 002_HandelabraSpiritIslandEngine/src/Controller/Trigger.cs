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
        public GameController GameController { get; private set; }

        public Type ActionType => typeof(T);

        public BaseController Source { get; private set; }

        public TriggerTiming TriggerTiming { get; private set; }

        public TriggerPriority TriggerPriority { get; private set; }

        public Func<T, bool> Criteria { get; private set; }

        public Func<T, IEnumerator> Response { get; private set; }

        public Trigger(GameController gameController, BaseController source, Func<T, bool> criteria, Func<T, IEnumerator> response, TriggerTiming triggerTiming, TriggerPriority triggerPriority)
        {
            GameController = gameController;
            Source = source;
            Criteria = criteria;
            Response = response;
            TriggerTiming = triggerTiming;
            TriggerPriority = triggerPriority;
        }

        /// <summary>
        /// A null criteria accepts every action of the type.
        /// </summary>
        public bool DoesMatchTypeAndCriteria(GameAction action)
        {
            return action is T && (Criteria == null || Criteria(action as T));
        }

        public IEnumerator RunTrigger(GameAction action)
        {
            if (Response != null)
            {
                IEnumerator coroutine = Response(action as T);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: ActionType={ActionType.Name}, Source={Source}, TriggerTiming={TriggerTiming}, TriggerPriority={TriggerPriority}]";
        }
    }
}
