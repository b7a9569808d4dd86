/*
 * A rule that reacts to a kind of game action, before or after it resolves, by running a coroutine
 * response.
 */
namespace Handelabra.SpiritIsland.Engine.Controller
{
    using System;
    using System.Collections;

    public interface ITrigger
    {
        Type ActionType { get; }

        BaseController Source { get; }

        TriggerTiming TriggerTiming { get; }

        TriggerPriority TriggerPriority { get; }

        bool DoesMatchTypeAndCriteria(GameAction action);

        IEnumerator RunTrigger(GameAction action);
    }
}
