using System;
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Base of the controllers for ongoing status effects. Subclasses build their StatusEffect
    /// model, add their triggers through AddTriggerToStatusEffect and react to creation, expiry and
    /// the start of a loaded game.
    /// </summary>
    public abstract class StatusEffectController : BaseControllerSourced
    {
        public override BaseModel BaseModel => StatusEffect;

        public StatusEffect StatusEffect { get; protected set; }

        /// <summary>
        /// Triggers added for this effect; ExpireStatusEffectAction removes them when it expires.
        /// </summary>
        public List<ITrigger> Triggers { get; private set; }

        /// <summary>
        /// Null means unlimited uses.
        /// </summary>
        public int? NumberOfUses => StatusEffect?.NumberOfUses;

        /// <summary>
        /// The lands this effect applies to, or null when it is not tied to lands.
        /// </summary>
        public abstract IEnumerable<LandController> Lands { get; }

        /// <summary>
        /// The spirits this effect applies to, or null when it is not tied to spirits.
        /// </summary>
        public abstract IEnumerable<SpiritController> Spirits { get; }

        /// <summary>
        /// True when StartGame has to run as a loaded game starts.
        /// </summary>
        public virtual bool PerformStartGame => false;

        /// <summary>
        /// Rebuilds the controller for an existing model, e.g. from a saved game. The source
        /// controller is looked up from the model's source.
        /// </summary>
        public StatusEffectController(GameController gameController, StatusEffect statusEffect)
            : base(gameController, FindSourceControllers(gameController, statusEffect))
        {
            StatusEffect = statusEffect;
            Triggers = new List<ITrigger>();
        }

        /// <summary>
        /// The subclass creates the StatusEffect model.
        /// </summary>
        public StatusEffectController(GameController gameController, BaseController source)
            : base(gameController, source)
        {
            Triggers = new List<ITrigger>();
        }

        private static IEnumerable<BaseController> FindSourceControllers(GameController gameController, StatusEffect statusEffect)
        {
            List<BaseController> sources = new List<BaseController>();
            if (statusEffect.Source != null)
            {
                BaseController source = gameController.FindBaseController(statusEffect.Source);
                if (source != null)
                {
                    sources.Add(source);
                }
            }
            return sources;
        }

        /// <summary>
        /// Adds a game trigger and records it, so it is removed when the effect expires.
        /// </summary>
        public ITrigger AddTriggerToStatusEffect<T>(BaseController source, Func<T, bool> criteria, Func<T, IEnumerator> response, TriggerTiming triggerTiming = TriggerTiming.Before) where T : GameAction
        {
            ITrigger trigger = GameController.AddTrigger(source, criteria, response, triggerTiming);
            Triggers.Add(trigger);
            return trigger;
        }

        /// <summary>
        /// Runs after the effect has been added to the game.
        /// </summary>
        public virtual IEnumerator PerformOnCreation()
        {
            yield break;
        }

        /// <summary>
        /// Runs after the effect's triggers are removed and before it leaves the game.
        /// </summary>
        public virtual IEnumerator PerformOnExpiry()
        {
            yield break;
        }

        /// <summary>
        /// Runs when a loaded game starts, if PerformStartGame is true.
        /// </summary>
        public virtual IEnumerator StartGame()
        {
            yield break;
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: StatusEffect={StatusEffect}, NumberOfUses={NumberOfUses}]";
        }
    }
}
