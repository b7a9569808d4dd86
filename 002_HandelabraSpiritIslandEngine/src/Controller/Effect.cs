/*
 * Wraps a described coroutine, supplied as a factory returning an IEnumerator, together with an
 * optional boolean criteria. The result is a controller that has no backing model and uses its
 * description as both Identifier and Title.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class Effect : BaseController
    {
        public string Description { get; private set; }

        public Func<IEnumerator> Method { get; private set; }

        // Mostly used for optional effects.
        // Determines whether or not the effect should be executed.
        public Func<bool> Criteria { get; private set; }

        /// <summary>
        /// No model backs an effect, so BaseModel is always null.
        /// </summary>
        public override Model.BaseModel BaseModel
        {
            get
            {
                return null;
            }
        }

        public override string Identifier
        {
            get
            {
                return this.Description;
            }
        }

        public override string Title
        {
            get
            {
                return this.Description;
            }
        }

        /// <summary>
        /// Criteria stays null when the caller does not pass one.
        /// </summary>
        public Effect(GameController gameController, string description, Func<IEnumerator> method, Func<bool> criteria = null) : base(gameController)
        {
            Description = description;
            Method = method;
            Criteria = criteria;
        }
    }
}
