/*
 * Deals damage in the target land with this power as the only source. The amount is 2, or 5 when
 * the land holds 3 or more dahan. In that case 2 fear is also generated after the damage.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.VitalStrengthOfTheEarth
{
    public class RitualsOfDestructionPowerController : PowerController
    {
        public RitualsOfDestructionPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            var damageAmount = 2;
            var gainFear = false;

            // Dahan are counted among the pieces in play before any damage is dealt. For example,
            // 3 dahan give 5 damage plus fear, and 2 dahan give 2 damage and no fear.
            if (targetLand.IslandPieceControllersInPlay.Where(p => p.IsDahan).Count() >= 3)
            {
                damageAmount += 3;
                gainFear = true;
            }

            var coroutine = GameController.DistributeDamage(source, this.ToEnumerable(), damageAmount, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // gainFear was fixed before damage, so dahan lost during the damage step do not cancel
            // the fear.
            if (gainFear)
            {
                coroutine = GameController.GenerateFear(source, 2, targetLand);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
