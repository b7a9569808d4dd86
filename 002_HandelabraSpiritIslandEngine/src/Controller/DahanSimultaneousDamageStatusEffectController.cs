/*
 * Makes dahan deal their damage simultaneously, either in every land or in one stored land, by
 * answering the DahanSimultaneousDamage ask once registered on the game controller's ask list.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller
{
	public class DahanSimultaneousDamageStatusEffectController : StatusEffectController
	{
		//---------------------------------------------------------------------------------------------
        //
        // PROPERTIES
        //
		//---------------------------------------------------------------------------------------------
		public DahanSimultaneousDamageStatusEffect DahanSimultaneousDamageStatusEffect => StatusEffect as DahanSimultaneousDamageStatusEffect;
        public Land SpecificLand => DahanSimultaneousDamageStatusEffect.SpecificLand;

        public override IEnumerable<LandController> Lands
        {
            get
            {
                // With a specific land the scope is that one land; a null result leaves the effect
                // with no land scope.
                if (SpecificLand != null)
                {
                    return new[] { GameController.FindLandController(SpecificLand) };
                }

                return null;
            }
        }

        public override IEnumerable<SpiritController> Spirits => null;

        //---------------------------------------------------------------------------------------------
        //
        // CONSTRUCTORS
        //
        //---------------------------------------------------------------------------------------------
        public DahanSimultaneousDamageStatusEffectController(GameController gameController, StatusEffect statusEffect) : base(gameController, statusEffect) {
            // Registration is skipped when no game controller is available, so the effect then
            // answers no queries.
            if (GameController != null)
            {
                GameController.AddToAskList(AskType.DahanSimultaneousDamage, this);
            }
		}
		
		public DahanSimultaneousDamageStatusEffectController(GameController gameController, BaseController sourceController, LandController specificLand = null) : base(gameController, sourceController) {
            // A null specificLand stores a null Land, which makes AskIfDahanDealSimultaneousDamage
            // answer true for every land.
            StatusEffect = new DahanSimultaneousDamageStatusEffect(sourceController.BaseModel, specificLand?.Land);
            if (GameController != null)
            {
                GameController.AddToAskList(AskType.DahanSimultaneousDamage, this);
            }
		}
		
		//---------------------------------------------------------------------------------------------
		//
		// PUBLIC METHODS
		//
		//---------------------------------------------------------------------------------------------
		public override bool? AskIfDahanDealSimultaneousDamage(LandController land)
		{
            // No stored land means every land answers true; otherwise only the stored land answers
            // true and all others answer false.
            if (SpecificLand == null)
            {
                return true;
            }
            return SpecificLand == land.Land;
		}
	}
}
