/*
 * Hooks one power's reflection behaviour onto every game action. Deciding and responding are
 * delegated to that power's controller, together with the stored target and elements flag. The
 * target controller lives on this class rather than being derived from the model, so the restoring
 * constructor looks it up from the model's PowerTarget.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
	public class ReflectionStatusEffectController : StatusEffectController
	{
		//---------------------------------------------------------------------------------------------
        //
        // PROPERTIES
        //
		//---------------------------------------------------------------------------------------------
		public ReflectionStatusEffect ReflectionStatusEffect => StatusEffect as ReflectionStatusEffect;
		public Power PowerWithController => ReflectionStatusEffect.PowerWithController;
		public Spirit SpiritWithPower => ReflectionStatusEffect.SpiritWithPower;
		public TriggerTiming BeforeOrAfter => ReflectionStatusEffect.BeforeOrAfter;
		public PowerTargetController PowerTarget { get; private set; }
		public bool UseElements => ReflectionStatusEffect.UseElements;

		public override IEnumerable<LandController> Lands
		{
			get
			{
				// The target is either a land or a spirit, so at most one of Lands and Spirits
				// returns a value.
				if(PowerTarget as LandController != null)
				{
					return new[] { PowerTarget as LandController };
				}

				return null;
			}
		}

		public override IEnumerable<SpiritController> Spirits
		{
			get
			{
				if(PowerTarget as SpiritController != null)
				{
					return new[] { PowerTarget as SpiritController };
				}

				return null;
			}
		}


		//---------------------------------------------------------------------------------------------
		//
		// CONSTRUCTORS
		//
		//---------------------------------------------------------------------------------------------
		public ReflectionStatusEffectController(GameController gameController, StatusEffect statusEffect) : base(gameController, statusEffect) {
            // Rebuilding from a saved model resolves the stored target back to its controller.
            PowerTarget = GameController.FindPowerTargetController(ReflectionStatusEffect.PowerTarget);
		}
		
		public ReflectionStatusEffectController(GameController gameController, BaseController sourceController, PowerController power, SpiritController spiritWithPower, TriggerTiming beforeOrAfter, 
			PowerTargetController powerTarget, bool useElements = false) : base(gameController, sourceController)
		{
            PowerTarget = powerTarget;
			// The model keeps plain model objects (Power, Spirit, PowerTarget), while the
			// controller keeps the PowerTargetController.
			StatusEffect = new ReflectionStatusEffect(sourceController.BaseModel, power.Power, spiritWithPower.Spirit, beforeOrAfter, powerTarget.PowerTarget, useElements);
		}


		//---------------------------------------------------------------------------------------------
		//
		// PUBLIC METHODS
		//
		//---------------------------------------------------------------------------------------------
		public override void AddTriggers()
		{
            base.AddTriggers();

            // First throws if no power controller holds PowerWithController, so that power must be
            // in play when triggers are added.
            PowerController powerController = GameController.FindPowerControllers(pc => pc.Power == PowerWithController).First();

            // Runs on every GameAction at the stored timing. The response runs as a SpiritAction
            // rule action, with the triggering action as its only associated controller.
            AddTriggerToStatusEffect<GameAction>(SourceController, 
                ga => powerController.CheckReflectionCriteria(SourceController, this, ga, PowerTarget, UseElements),
                ga => GameController.PerformRuleAction(this, bc => powerController.PerformReflectionResponse(bc, this, ga, PowerTarget, UseElements), RuleActionType.SpiritAction, ga.ToEnumerable().Cast<BaseController>().ToList<BaseController>()),
                BeforeOrAfter);
		}
	}
}
