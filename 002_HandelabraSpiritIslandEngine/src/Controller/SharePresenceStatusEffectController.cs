/*
 * Lets a listed group of spirits count each other's presence as their own, either for everything
 * or only for power targeting. It does this by answering the SpiritOwnsPresence ask once
 * registered with the game controller.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
	public class SharePresenceStatusEffectController : StatusEffectController
	{
		//---------------------------------------------------------------------------------------------
        //
        // PROPERTIES
        //
		//---------------------------------------------------------------------------------------------
		public SharePresenceStatusEffect SharePresenceStatusEffect => StatusEffect as SharePresenceStatusEffect;
        public IEnumerable<Spirit> SpiritsToSharePresence => SharePresenceStatusEffect.SpiritsToSharePresence;
        public bool ForPowerTargetingOnly => SharePresenceStatusEffect.ForPowerTargetingOnly;

		public override IEnumerable<LandController> Lands => null;

        public override IEnumerable<SpiritController> Spirits 
		{
			get
			{
				// Evaluated lazily, mapping each listed spirit to its controller on each read.
				return SpiritsToSharePresence.Select(s => FindSpiritController(s));
			}
		}


		//---------------------------------------------------------------------------------------------
		//
		// CONSTRUCTORS
		//
		//---------------------------------------------------------------------------------------------
		public SharePresenceStatusEffectController(GameController gameController, StatusEffect statusEffect) : base(gameController, statusEffect)
		{
            // The null-conditional call skips registration when no game controller is given.
            gameController?.AddToAskList(AskType.SpiritOwnsPresence, this);
		}
		
		public SharePresenceStatusEffectController(GameController gameController, BaseController sourceController, IEnumerable<Spirit> spiritsToSharePresence, bool forPowerOnly) : base(gameController, sourceController)
		{
			// forPowerOnly becomes ForPowerTargetingOnly, which AreSpiritsSharingPresence checks
			// against each query.
			StatusEffect = new SharePresenceStatusEffect(sourceController.BaseModel, spiritsToSharePresence, forPowerOnly);
			gameController?.AddToAskList(AskType.SpiritOwnsPresence, this);
		}

		//---------------------------------------------------------------------------------------------
		//
		// PUBLIC METHODS
		//
		//---------------------------------------------------------------------------------------------
        public override bool? AskIfSpiritOwnsPresence(SpiritController spirit, PresenceController presence, bool forPowerTargeting = false)
        {
            // A true answer here grants ownership; if the spirits are not sharing, the decision
            // falls to the base class.
            if (AreSpiritsSharingPresence(spirit, presence.OwnerSpiritController, forPowerTargeting))
            {
                return true;
            }

            return base.AskIfSpiritOwnsPresence(spirit, presence, forPowerTargeting);
        }

        public bool AreSpiritsSharingPresence(SpiritController spirit1, SpiritController spirit2, bool forPowerTargeting)
        {
            // A targeting-only effect passes only queries made for power targeting; an
            // unrestricted effect passes every query.
            if (!ForPowerTargetingOnly || ForPowerTargetingOnly == forPowerTargeting)
            {
                // Both spirits must be listed. With {A, B}, A asking about B's presence gives
                // true, while A asking about C's presence gives false.
                if (SpiritsToSharePresence.Contains(spirit1.Spirit))
                {
                    return SpiritsToSharePresence.Contains(spirit2.Spirit);
                }
            }

            return false;
        }
	}
}
