/*
 * Checks the owner spirit's Sun, Water and Earth counts and runs only the highest effect tier they
 * reach. The tiers are deal 2 damage to invaders, distribute 2 damage then push, or push one
 * explorer or town. Below 1 Sun and 2 Water nothing happens.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.RiverSurgesInSunlight
{
    public class MassiveFloodingPowerController : PowerController
    {
        public MassiveFloodingPowerController(GameController gameController, BaseController owner, Handelabra.SpiritIsland.Engine.Model.Power power)
            : base(gameController, owner, power)
        {
        }

        /*
         * This power's flow of control determines the aspect chosen.
         * (S >= 3) (W >= 4) (E >= 1) : Deal 2 damage to invaders
         * (S >= 2) (W >= 3)          : Distribute 2 damage, then push up to 3 explorers/towns
         * (S >= 1) (W >= 2)          : Push 1 explorer/town
         */
        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            // These three counts pick the tier, and the if / else-if chain makes the tiers
            // exclusive.
            int sun = OwnerSpiritController.GetNumberOfElements(ElementType.Sun, elementsInUse);
            int water = OwnerSpiritController.GetNumberOfElements(ElementType.Water, elementsInUse);
            int earth = OwnerSpiritController.GetNumberOfElements(ElementType.Earth, elementsInUse);
            // 3 S + 4 W + 1 E -> deal 2D to invaders
            if (sun >= 3 && water >= 4 && earth >= 1)
            {
                // For example, 3 Sun, 4 Water and 0 Earth fail this branch and fall to the
                // two-damage-and-push branch.
                LandController dealDamage = target as LandController;
                // The filter limits the 2 damage to invader pieces, so dahan in the land are
                // untouched.
                DealDamageAction dealDamageAction = GameController.DealDamage(source, this, dealDamage, 2, (IslandPieceController ip) => ip.IsInvader);
                IEnumerator dealDamageCoroutine = GameController.DoAction(dealDamageAction);
                GameController.ExhaustCoroutine(dealDamageCoroutine);
                yield return GameController.StartCoroutine(dealDamageCoroutine);
            }
            // 2 S + 3 W -> D2 then push up to 3 total
            else if (sun >= 2 && water >= 3)
            {
                // Each branch casts the target to a land on its own, since the cast is scoped
                // inside the branch.
                LandController targetLand = target as LandController;
                // dist2
                IEnumerator distributeDamageCoroutine = GameController.DistributeDamage(source,
                                                                                        this.ToEnumerable(),
                                                                                        2,
                                                                                        targetLand,
                                                                                        null,
                                                                                        null,
                                                                                        false,
                                                                                        null,
                                                                                        null,
                                                                                        null,
                                                                                        null,
                                                                                        false);
                // The damage finishes before the push is built, so the push runs against the land
                // as the damage left it.
                GameController.ExhaustCoroutine(distributeDamageCoroutine);
                yield return GameController.StartCoroutine(distributeDamageCoroutine);
                // push
                IEnumerator pushCoroutine = GameController.ActivatePush(source, OwnerSpiritController, targetLand, (IslandPieceController ip) => ip.IsExplorer || ip.IsTown, null, 3);
                // The last two arguments are null and 3, where the lowest tier passes 1 and 1.
                // Both use the same explorer-or-town filter.
                GameController.ExhaustCoroutine(pushCoroutine);
                yield return GameController.StartCoroutine(pushCoroutine);
            }
            // 1 S + 2 W -> Push 1
            else if (sun >= 1 && water >= 2)
            {
                LandController targetLand = target as LandController;
                // push 
                IEnumerator pushCoroutine = GameController.ActivatePush(source, OwnerSpiritController, targetLand, (IslandPieceController ip) => ip.IsExplorer || ip.IsTown, 1, 1);
                // With 1 Sun and 2 Water, the tier chosen whenever the higher checks fail, exactly
                // this one push of an explorer or town is run.
                GameController.ExhaustCoroutine(pushCoroutine);
                yield return GameController.StartCoroutine(pushCoroutine);
            }
        }
    }
}
