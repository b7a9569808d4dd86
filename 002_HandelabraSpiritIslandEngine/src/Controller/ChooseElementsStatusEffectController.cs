/*
 * Binds a choose-elements status effect to a presence track node. When the game starts or the
 * effect is created, it activates an element choice for the spirit that owns that node. Both
 * constructors resolve the node's controller and add it to SourceControllers. PerformStartGame
 * returns true, so StartGame is also run at game start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ChooseElementsStatusEffectController : StatusEffectController
    {
        public PresenceTrackNodeController PresenceTrackNodeController { get; private set; }
        public IEnumerable<ElementType> AllowedElements { get; private set; }
        public int? NumberOfElementsToChoose { get; private set; }
        public override bool PerformStartGame => true;

        public override IEnumerable<LandController> Lands => null;

        public override IEnumerable<SpiritController> Spirits => null;

        /// <summary>
        /// Rebuilds the controller from an existing model by looking up the node controller from
        /// the model's node.
        /// </summary>
        public ChooseElementsStatusEffectController(GameController gameController, StatusEffect statusEffect) :
            base(gameController, statusEffect)
        {
            var CEStatusEffect = (statusEffect as ChooseElementsStatusEffect);
            PresenceTrackNodeController = FindPresenceTrackNodeController(CEStatusEffect.PresenceTrackNode);
            MakePresenceTrackNodeASource();
        }

        /// <summary>
        /// Takes the node controller directly and builds a new model for it.
        /// </summary>
        public ChooseElementsStatusEffectController(GameController gameController, BaseController sourceController, PresenceTrackNodeController node) :
            base(gameController, sourceController)
        {
            PresenceTrackNodeController = node;
            StatusEffect = new ChooseElementsStatusEffect(sourceController.BaseModel, node.PresenceTrackNode);
            MakePresenceTrackNodeASource();
        }

        /// <summary>
        /// The node is added only when absent, so SourceControllers never holds it twice even if
        /// this runs more than once.
        /// </summary>
        private void MakePresenceTrackNodeASource()
        {
            if (!SourceControllers.Contains(PresenceTrackNodeController))
                SourceControllers = SourceControllers.Union(new BaseController[] { PresenceTrackNodeController });
        }

        /// <summary>
        /// An effect created mid-game runs the same activation as one present at game start.
        /// </summary>
        public override IEnumerator PerformOnCreation()
        {
            var coroutine = StartGame();
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override IEnumerator StartGame()
        {
            // This effect is the source and the node's owning spirit is the one who chooses.
            var activation = GameController.CreateChooseElementsActivation(this, PresenceTrackNodeController.OwnerSpiritController, 1, false, false, null, true);
            // The activation is cast to Activation and wrapped as a single-item sequence, because
            // Activate takes a sequence, and it is raised on the node controller.
            GameController.Activate(PresenceTrackNodeController, ((Activation)activation).ToEnumerable());
            // StartGame yields once right after activating and does not wait for the choice to
            // finish.
            yield return null;
        }
    }
}
