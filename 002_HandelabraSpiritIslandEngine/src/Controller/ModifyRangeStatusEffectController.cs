/*
 * Changes the range of powers used by a chosen set of spirits. Both constructors register this
 * controller for power-range asks, but only when a GameController is given. When asked about a
 * power, it returns RangeModifier if the power's owner spirit is in the set and null otherwise.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ModifyRangeStatusEffectController : StatusEffectController
    {
        public ModifyRangeStatusEffect ModifyRangeStatusEffect => StatusEffect as ModifyRangeStatusEffect;

        public IEnumerable<Spirit> SpiritsToModify => ModifyRangeStatusEffect.SpiritsToModify;

        public int RangeModifier => ModifyRangeStatusEffect.RangeModifier;

        public override IEnumerable<LandController> Lands => null;

        public override IEnumerable<SpiritController> Spirits => SpiritsToModify.Select(s => FindSpiritController(s));

        public ModifyRangeStatusEffectController(GameController gameController, StatusEffect statusEffect) :
            base(gameController, statusEffect)
        {
            if (gameController != null)
                gameController.AddToAskList(AskType.PowerRange, this);
        }

        /// <summary>
        /// spiritsToSharePresence becomes the set of spirits whose power ranges are modified.
        /// </summary>
        public ModifyRangeStatusEffectController(GameController gameController, BaseController sourceController, IEnumerable<Spirit> spiritsToSharePresence, int rangeModifier) :
            base(gameController, sourceController)
        {
            StatusEffect = new ModifyRangeStatusEffect(sourceController.BaseModel, spiritsToSharePresence, rangeModifier);
            if (gameController != null)
                gameController.AddToAskList(AskType.PowerRange, this);
        }

        /// <summary>
        /// Example with RangeModifier 1: a power owned by a listed spirit gets 1. A null power, a
        /// power without an owner, or a power whose owner is not listed gets null, meaning no
        /// adjustment.
        /// </summary>
        public override int? AskPowerRange(PowerController power)
        {
            if (power != null && power.OwnerSpiritController != null && SpiritsToModify.Contains(power.OwnerSpiritController.Spirit))
                return RangeModifier;
            return null;
        }
    }
}
