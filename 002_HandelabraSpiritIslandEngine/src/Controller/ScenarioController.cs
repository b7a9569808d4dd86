/*
 * Acts as the card controller and damage source for a scenario, passing most display text and
 * settings through from the Scenario model. Subclasses change behaviour by overriding the virtual
 * hooks: setup and unique-action coroutines, activation checks and save flags. By default these
 * yield an empty coroutine or answer false, with two exceptions: ShouldDeactivateAfterUse answers
 * true, and MakeAfterSetupAdjustments logs a warning. When a subclass reports after-setup
 * adjustments, AddTriggers registers a low-priority trigger that runs them before the
 * setup-completion action.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    // Represents the game controller for a Scenario.
    public class ScenarioController : CardController, DamageSource
    {
        public Scenario Scenario { get; private set; }
        /// <summary>
        /// Set in the constructor from the scenario's location model. The protected setter lets
        /// subclasses replace it.
        /// </summary>
        public LocationController ScenarioLocation { get; protected set; }

        public override BaseModel BaseModel
        {
            get
            {
                return Scenario;
            }
        }

        public override string Title { get
            {
                return this.Scenario.Title;
            }
        }

        public int Difficulty
        {
            get
            {
                return this.Scenario.Difficulty;
            }
        }

        public string FlavorText { get
            {
                return this.Scenario.FlavorText;
            }
        }
        public IEnumerable<string> NotablyEasierBody { get
            {
                return this.Scenario.NotablyEasierBody;
            }
        }
        public IEnumerable<string> NotablyHarderBody { get
            {
                return this.Scenario.NotablyHarderBody;
            }
        }
        public IEnumerable<string> IntroductionBody { get
            {
                return this.Scenario.IntroductionBody;
            }
        }
        public IEnumerable<string> RulesChangesBody { get
            {
                return this.Scenario.RulesChangesBody;
            }
        }
        public IEnumerable<string> SetupChangesBody { get
            {
                return this.Scenario.SetupChangesBody;
            }
        }

        public virtual bool HasAfterSetupAdjustments { get { return false; } }

        public string ScenarioUniqueActionDescription { get
            {
                return this.Scenario.ScenarioUniqueActionDescription;
            }
        }

        public bool UseSpecialFearHandling { get
            {
                return this.Scenario.UseSpecialFearHandling;
            }
        }

        public IEnumerable<string> Victory { get
            {
                return this.Scenario.Victory;
            }
        }

        public string AdditionalLossCondition { get
            {
                return this.Scenario.AdditionalLossCondition;
            }
        }

        /// <summary>
        /// Looked up through GameController on every read rather than cached.
        /// </summary>
        public IEnumerable<LandController> ScenarioLands
        {
            get
            {
                return GameController.FindLandControllers(this.Scenario.ScenarioLands);
            }
        }

        #region DamageSource implementation
        public virtual bool ShouldSaveBeforeUniqueAction { get { return false; } }
        public virtual bool ShouldSaveAfterUniqueAction { get { return false; } }
        public virtual bool ShouldDeactivateAfterUse { get { return true; } }

        /// <summary>
        /// A scenario names no fixed damage amount, so DamageToDeal is null. The flags below mark
        /// the source as a scenario, not a spirit, island piece or power.
        /// </summary>
        public int? DamageToDeal { get { return null; } }

        public bool IsSpirit { get { return false; } }
        public bool IsIslandPiece { get { return false; } }
        public bool IsPower { get { return false; } }
        public bool IsScenario { get { return true; } }
        #endregion

        /// <summary>
        /// The base CardController receives the scenario as its card model. The location controller
        /// is built here, before any triggers are added.
        /// </summary>
        public ScenarioController(GameController gameController, Scenario scenario) : base(gameController, scenario)
        {
            this.Scenario = scenario;
            this.ScenarioLocation = LocationControllerFactory.CreateLocationController(gameController, scenario.ScenarioLocation);
        }

        /// <summary>
        /// Base triggers are added first. HasAfterSetupAdjustments is read once here, so a subclass
        /// must already return true by the time AddTriggers runs. The trigger matches every
        /// CompleteSetupAction and fires before it with low priority.
        /// </summary>
        public override void AddTriggers()
        {
            base.AddTriggers();

            if (this.HasAfterSetupAdjustments)
            {
                AddTrigger<CompleteSetupAction>(
                    cs => true,
                    cs => MakeAfterSetupAdjustments(),
                    TriggerTiming.Before,
                    TriggerPriority.Low);
            }
        }

        public virtual IEnumerator PerformAdditionalInvaderSetup()
        {
            // This method can be overridden by specific scenarios to apply extra setup if required.
            yield return null;
        }

        /// <summary>
        /// Runs when HasAfterSetupAdjustments is true but a subclass has not overridden this
        /// coroutine; it logs a warning and yields once.
        /// </summary>
        public virtual IEnumerator MakeAfterSetupAdjustments()
        {
            Log.Warning("Attempted After-Setup adjustments but none were provided.");
            yield return null;
        }

        /// <summary>
        /// The default unique action yields a single null and changes nothing, whatever location is
        /// passed.
        /// </summary>
        public virtual IEnumerator PerformScenarioUniqueAction(LocationController location)
        {
            yield return null;
        }

        public virtual bool ShouldCreateActivationForState(StateController state)
        {
            return false;
        }

        public virtual bool ShouldActivationBeEnabled(ScenarioActivation activation)
        {
            return false;
        }
    }
}
