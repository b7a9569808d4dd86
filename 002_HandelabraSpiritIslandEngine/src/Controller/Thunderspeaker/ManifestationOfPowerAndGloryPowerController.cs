/*
 * Resolves the power on a target land. It first generates 1 fear there, then deals damage equal to
 * the number of dahan times the number of the owning spirit's presence in that land. The damage
 * sources are this power plus every dahan in the land.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.Thunderspeaker
{
    public class ManifestationOfPowerAndGloryPowerController : PowerController
    {
        public ManifestationOfPowerAndGloryPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            //gain fear
            var coroutine = GameController.GenerateFear(source, 1, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // The counts are taken after the fear step. Presence counts only if its owner is this
            // power's OwnerSpiritController. For example, 3 dahan and 2 own presence give 6
            // damage, while 0 dahan or 0 own presence gives 0.
            var numberOfDahan = targetLand.NumberOfDahan;
            var numberOfPresences = targetLand.PresenceControllersInPlay.Where(p => p.OwnerSpiritController == OwnerSpiritController).Count();

            var totalDamage = numberOfDahan * numberOfPresences;

            // A zero product skips the damage step entirely, so no distribution is started with
            // nothing to deal.
            if (totalDamage > 0)
            {
                var damageSource = new List<DamageSource>();
                damageSource.Add(this);
                damageSource.AddRange(targetLand.Dahan);

                coroutine = GameController.DistributeDamage(source, damageSource, numberOfDahan * numberOfPresences, targetLand);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
