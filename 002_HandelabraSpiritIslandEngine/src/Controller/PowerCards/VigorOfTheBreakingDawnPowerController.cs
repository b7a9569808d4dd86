/*
 * Deals damage equal to twice the Dahan count in the target land. Then, if 3 Sun and 2 Animal are
 * in use, it lets the owner push up to 2 Dahan out and deals the same twice-Dahan damage in each
 * land that received pushed pieces. Push results are collected in storedResults and read back
 * through DidPushPieces and GetLandsPushedInto. For example, 3 Dahan at the target give 6 damage
 * there; pushing 2 of them into a land that already held 1 Dahan gives 3 × 2 = 6 damage in that
 * land.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class VigorOfTheBreakingDawnPowerController : PowerController
    {
        public VigorOfTheBreakingDawnPowerController(GameController gameController, BaseController powerOwner, Power power)
            : base(gameController, powerOwner, power)
        {

        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var land = target as LandController;
            // This count is read before any push, so the first damage step uses the target's
            // starting Dahan.
            var numberOfDahan = land.NumberOfDahan;
            var damageAmount = numberOfDahan * 2;
            // Holds the DistributeDamage coroutine for both the target step and each destination
            // step.
            var healCoroutine = default(IEnumerator);
            if (damageAmount > 0)
            {
                healCoroutine = this.GameController.DistributeDamage(source, this.ToEnumerable<DamageSource>(), damageAmount, land);
                this.GameController.ExhaustCoroutine(healCoroutine);
                yield return this.GameController.StartCoroutine(healCoroutine);
            }

            var sunCount = this.OwnerSpiritController.GetNumberOfElements(ElementType.Sun, elementsInUse);
            var animalCount = this.OwnerSpiritController.GetNumberOfElements(ElementType.Animal, elementsInUse);
            if (sunCount >= 3 && animalCount >= 2)
            {
                var storedResults = new List<PushPiecesActivation>();
                // Minimum 0 and maximum 2, so the owner may push no Dahan at all. storedResults is
                // filled by the push so that the destination lands can be recovered afterwards.
                var pushCoroutine = this.GameController.ActivatePush(source, this.OwnerSpiritController, land, pc => pc.IsDahan, 0, 2, storedResults);
                this.GameController.ExhaustCoroutine(pushCoroutine);
                yield return this.GameController.StartCoroutine(pushCoroutine);

                if (this.DidPushPieces(storedResults))
                {
                    var landsPushedInto = this.GetLandsPushedInto(storedResults);

                    foreach (var pushedLand in landsPushedInto)
                    {
                        // The count is read again for each destination after the push, so it
                        // includes both the Dahan already there and those that arrived.
                        numberOfDahan = pushedLand.NumberOfDahan;
                        damageAmount = numberOfDahan * 2;

                        healCoroutine = this.GameController.DistributeDamage(source, this.ToEnumerable<DamageSource>(), damageAmount, pushedLand);
                        this.GameController.ExhaustCoroutine(healCoroutine);
                        yield return this.GameController.StartCoroutine(healCoroutine);
                    }
                }
            }
        }
    }
}
