/*
 * Defends every land that has Dahan by an amount computed from its Dahan count; each terror level
 * chooses the formula it passes to Defend. Defend groups the lands by NumberOfDahan and runs one
 * FearAction rule action per group. Lands that share a count are therefore defended together in a
 * single DefendLands action.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class DahanOnTheirGuardFearCardController : FearCardController
    {
        public override bool UseSingleRuleAction => false;

        public DahanOnTheirGuardFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {

        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            IEnumerator enumerator = Defend(source, 0, 1);
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            IEnumerator enumerator = Defend(source, 1, 1);
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            IEnumerator enumerator = Defend(source, 0, 2);
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        /// <summary>
        /// The amount is multiply * (dahan + add). With 3 Dahan, level 1 (0, 1) gives 3, level 2
        /// (1, 1) gives 4 and level 3 (0, 2) gives 6. Lands without Dahan are left out by the
        /// filter.
        /// </summary>
        private IEnumerator Defend(BaseController source, int add, int multiply)
        {
            IEnumerable<IGrouping<int, LandController>> enumerable = from l in FindLandControllers((LandController l) => l.HasDahan) group l by l.NumberOfDahan;
            using (IEnumerator<IGrouping<int, LandController>> enumerator = enumerable.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    IGrouping<int, LandController> landGroup = enumerator.Current;
                    // Every land in a group has the same NumberOfDahan, so reading it from the
                    // first land is valid for the whole group. A LINQ group is never empty, so
                    // First cannot fail.
                    int amount = multiply * (landGroup.First().NumberOfDahan + add);
                    // landGroup and amount are declared inside the loop, so each rule action's
                    // lambda captures its own group's values.
                    IEnumerator defendLands = GameController.PerformRuleAction(source, (BaseController bc) => GameController.DoAction(GameController.DefendLands(bc, landGroup, amount), true, true, false), RuleActionType.FearAction, null);
                    GameController.ExhaustCoroutine(defendLands);
                    yield return GameController.StartCoroutine(defendLands);
                }
            }
            yield break;
        }
    }
}
