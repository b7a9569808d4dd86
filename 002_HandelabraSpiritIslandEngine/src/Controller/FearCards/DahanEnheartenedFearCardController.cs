/*
 * Implements a fear card whose three terror levels each let every player pick a land and act on
 * the Dahan there. All three levels call GameController.EachPlayerSelectsLandAndPerformsAction
 * with the FearAction rule type. Level 1 offers lands with Invaders that hold Dahan or border a
 * land with Dahan, and passes each chosen land to PushOrGatherResponse. Levels 2 and 3 accept any
 * land and pass it to GatherAndDealDamageResponse; the only difference between them is the
 * damagePerDahan flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class DahanEnheartenedFearCardController : FearCardController
    {
        public override bool UseSingleRuleAction => false;

        public DahanEnheartenedFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {

        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            // The land filter uses the same two tests as PushOrGatherResponse, so a land that
            // passes it offers at least one of push or gather when it is chosen.
            IEnumerator enumerator = GameController.EachPlayerSelectsLandAndPerformsAction(source, (SpiritController s, LandController l) => l.HasInvaders() && (l.HasDahan || l.GetAdjacentLands(this).Where(l2 => l2.HasDahan).Any()), PushOrGatherResponse, SelectLocationReason.PushOrGather, true, null, false, null, RuleActionType.FearAction, "lands with Invaders");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            // Level 2 keeps damage at a flat 1 by passing damagePerDahan as false.
            IEnumerator enumerator = GameController.EachPlayerSelectsLandAndPerformsAction(source, (SpiritController s, LandController l) => true, (BaseController bc, SpiritController s, LandController l) => GatherAndDealDamageResponse(bc, s, l, false), SelectLocationReason.GatherAndDamage, false, null, true, null, RuleActionType.FearAction, "lands");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            IEnumerator enumerator = GameController.EachPlayerSelectsLandAndPerformsAction(source, (SpiritController s, LandController l) => true, (BaseController bc, SpiritController s, LandController l) => GatherAndDealDamageResponse(bc, s, l, true), SelectLocationReason.GatherAndDamage, false, null, true, null, RuleActionType.FearAction, "lands");
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        /// <summary>
        /// Builds a menu of at most two effects. Push 1 Dahan is offered when the land has Dahan,
        /// and Gather 1 Dahan when a neighbour has Dahan. The spirit then picks one through
        /// ActivateSelectEffect. If neither test holds, the method yields nothing and no choice is
        /// shown.
        /// </summary>
        private IEnumerator PushOrGatherResponse(BaseController source, SpiritController spirit, LandController land)
        {
            List<Effect> effects = new List<Effect>();
            if (land.HasDahan)
            {
                Effect pushEffect = new Effect(GameController, "Push 1 {Dahan}", () => GameController.ActivatePush(source, spirit, land, (IslandPieceController p) => p.IsDahan, 1, 1, null, null), null);
                effects.Add(pushEffect);
            }
            if (land.GetAdjacentLands(this).Where(l2 => l2.HasDahan).Any())
            {
                Effect gatherEffect = new Effect(GameController, "Gather 1 {Dahan}", () => GameController.ActivateGather(source, spirit, land, (IslandPieceController p) => p.IsDahan, 1, 1, null), null);
                effects.Add(gatherEffect);
            }
            if (effects.Any())
            {
                IEnumerator enumerator = GameController.ActivateSelectEffect(source, spirit, effects, false);
                GameController.ExhaustCoroutine(enumerator);
                yield return GameController.StartCoroutine(enumerator);
            }
            yield break;
        }

        /// <summary>
        /// Gathers between zero and two Dahan, but only when some neighbour holds Dahan. It then
        /// passes the land's Dahan and a damage amount to DistributeDamage.
        /// </summary>
        private IEnumerator GatherAndDealDamageResponse(BaseController source, SpiritController spirit, LandController land, bool damagePerDahan)
        {
            if (land.GetAdjacentLands(source).Any((LandController l) => l.HasDahan))
            {
                IEnumerator enumerator = GameController.ActivateGather(source, spirit, land, (IslandPieceController p) => p.IsDahan, 0, 2, null);
                GameController.ExhaustCoroutine(enumerator);
                yield return GameController.StartCoroutine(enumerator);
            }
            // Damage is computed after the gather, so Dahan just gathered count. With no Dahan it
            // stays 0, even when damagePerDahan is set.
            int damage = land.HasDahan ? 1 : 0;
            if (damagePerDahan)
            {
                // Example: with 3 Dahan in the land, level 2 gives 1 damage and level 3 gives 1 *
                // 3 = 3.
                damage *= land.NumberOfDahan;
            }
            // A zero amount skips the DistributeDamage call entirely.
            if (damage > 0)
            {
                IEnumerator distributeDamage = GameController.DistributeDamage(source, land.Dahan, damage, land, null, null, false, null, null, null, null, false);
                GameController.ExhaustCoroutine(distributeDamage);
                yield return GameController.StartCoroutine(distributeDamage);
            }
            yield break;
        }
    }
}
