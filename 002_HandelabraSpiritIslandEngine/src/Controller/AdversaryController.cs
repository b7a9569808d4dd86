/*
 * Wraps an adversary model as a card controller whose properties read straight through to that
 * model. On construction it builds one level controller for each adversary level through the
 * factory. A level the factory cannot build is logged and left out. The escalation, extra invader
 * setup and after-setup adjustment coroutines each yield a single null here, so a subclass
 * supplies any real behaviour by overriding them.
 */
using System.Collections.Generic;

using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class AdversaryController : CardController
    {
        public Handelabra.SpiritIsland.Engine.Model.Adversary Adversary { get; private set; }

        public override BaseModel BaseModel => Adversary;

        public override string Title => Adversary.Title;
        public string ShortTitle => Adversary.ShortTitle;

        public int? Level => Adversary.Level;

        public string AdditionalLossCondition => Adversary.AdditionalLossCondition;
        public string AdditionalLossConditionTitle => Adversary.AdditionalLossConditionTitle;
        public string StageIIEscalationTitle => Adversary.StageIIEscalationTitle;
        public string StageIIEscalationBody => Adversary.StageIIEscalationBody;

        public IEnumerable<AdversaryLevelController> AdversaryLevelControllers { get; private set; }

        /// <summary>
        /// Virtual so that a subclass can turn the escalation coroutine off; in this class the
        /// value is always true.
        /// </summary>
        public virtual bool ShouldRunEscalationCoroutine => true;

        public int Difficulty => Adversary.Difficulty;
        public bool HasAfterSetupAdjustments => false;

        public AdversaryController(GameController gameController, Adversary adversary) : base(gameController, adversary)
        {
            Adversary = adversary;
            // This must run after Adversary is assigned, because the level controllers are built
            // from Adversary.AdversaryLevels.
            CreateAdversaryLevelControllers();
        }

        public override void AddTriggers()
        {
            base.AddTriggers();

            if (HasAfterSetupAdjustments)
            {
                AddTrigger<CompleteSetupAction>((CompleteSetupAction cs) => true, (CompleteSetupAction cs) => MakeAfterSetupAdjustments(), TriggerTiming.Before, TriggerPriority.Standard);
            }
        }

        private void CreateAdversaryLevelControllers()
        {
            var levelControllers = new List<AdversaryLevelController>();
            foreach(AdversaryLevel level in Adversary.AdversaryLevels)
            {
                var controller = GameModifierControllerFactory.CreateAdversaryLevelController(GameController, level);
                if(controller != null)
                {
                    levelControllers.Add(controller);
                }
                else
                {
                    // A level that the factory cannot build is logged instead of thrown, so
                    // AdversaryLevelControllers can hold fewer entries than the model has levels.
                    Log.Error("Could not create AdversaryLevelController for " + level.Title + ".");
                }
            }
            // The list is assigned once, after every level has been tried, so readers never see it
            // half filled.
            AdversaryLevelControllers = levelControllers;
        }

        /// <summary>
        /// Default escalation only yields one null, so running it as a coroutine finishes at once.
        /// </summary>
        public virtual IEnumerator Escalation()
        {
            yield return null;
        }

        public virtual IEnumerator PerformAdditionalInvaderSetup()
        {
            yield return null;
        }

        public virtual IEnumerator MakeAfterSetupAdjustments()
        {
            yield return null;
        }
    }
}
