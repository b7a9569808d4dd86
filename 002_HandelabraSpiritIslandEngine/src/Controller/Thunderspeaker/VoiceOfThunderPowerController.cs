/*
 * Gives the owning spirit a choice of one of two effects on the target land: push up to 4 dahan,
 * or generate 2 fear. Each Effect is built with a label, a lambda that does the work, and a lambda
 * that tests the land. The test is dahan present for the push and invaders present for the fear.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.Thunderspeaker
{
    public class VoiceOfThunderPowerController : PowerController
    {
        public VoiceOfThunderPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            var effects = new List<Effect>();

            // Wrapping the push in a lambda defers it, so nothing moves until this effect is the
            // one selected.
            effects.Add(new Effect(GameController, "Push up to 4 {Dahan}", () => GameController.ActivatePush(source, OwnerSpiritController, targetLand, (IslandPieceController p) => p.IsDahan, maxNumberToPush: 4), () => targetLand.HasDahan));
            effects.Add(new Effect(GameController, "2 {Fear}", () => GameController.GenerateFear(source, 2, targetLand), () => targetLand.HasInvaders()));

            // The choice and the chosen effect are both driven through ActivateSelectEffect, so
            // this power finishes only when that coroutine does.
            var coroutine = GameController.ActivateSelectEffect(source, OwnerSpiritController, effects);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
