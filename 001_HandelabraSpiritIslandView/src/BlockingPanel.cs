/*
 * Base for panels that, by default, block game actions, intents, moving to the next state and map
 * interaction exactly while the panel's object is active in the hierarchy; subclasses override
 * single checks to let chosen cases through.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public abstract class BlockingPanel: MonoBehaviour
    {
        public virtual bool ShouldBlockGameAction(GameAction action)
        {
            return gameObject.activeInHierarchy;
        }

        public virtual bool ShouldBlockIntent(Intent intent)
        {
            return gameObject.activeInHierarchy;
        }

        public virtual bool ShouldBlockNextState(GameController gc)
        {
            return gameObject.activeInHierarchy;
        }

        public virtual bool ShouldBlockMapInteraction()
        {
            return gameObject.activeInHierarchy;
        }
    }
}
