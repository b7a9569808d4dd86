/*
 * Deals 1 damage in the target land, or 2 if that land is coastal, and leaves it to the damage
 * distribution step to spread it. It uses no element thresholds, so it ignores the elements in
 * use.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.RiverSurgesInSunlight
{

    // distribute 1 damage, 2 if the target land is coastal
    public class FlashFloodsPowerController : PowerController
    {
        public FlashFloodsPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController targetLand = target as LandController;
            // distribute damage with 1+1 if coastal
            int damage = 1;
            // This power controller is passed to the coastal test, so the result is worked out
            // against this power.
            if (targetLand.IsCoastal(this))
            {
                // A coastal target gets 1 + 1 = 2 damage to distribute, and an inland one keeps 1.
                damage++;
            }
            // Deal damage
            IEnumerator switchCoroutine = GameController.DistributeDamage(source,
                                                                          this.ToEnumerable(),
                                                                          damage,
                                                                          targetLand,
                                                                          null,
                                                                          null,
                                                                          false,
                                                                          null,
                                                                          null,
                                                                          null,
                                                                          null,
                                                                          false);
            // This power is passed as the only damage source, with the damage amount and the
            // target land. Every other option is left null or false.
            GameController.ExhaustCoroutine(switchCoroutine);
            yield return GameController.StartCoroutine(switchCoroutine);
        }
    }
}
