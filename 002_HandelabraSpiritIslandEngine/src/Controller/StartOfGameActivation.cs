/*
 * Raises the optional activation that, once used, runs the game's start-of-game coroutines through
 * GameController. It accepts either one source or several, and all flags pass straight to the base
 * Activation, with optional defaulting to true.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class StartOfGameActivation : Activation
    {
        public override string ActivationString => "StartOfGame-";
        public StartOfGameActivation(GameController gameController, BaseController source, IEnumerable<SpiritController> decisionMakers, bool isPersistent = false, bool isExclusive = false, bool isOptional = true, bool isGrowthIcon = false, bool skipToAutoResolve = false) : base(gameController, source, decisionMakers, isPersistent, isExclusive, isOptional, isGrowthIcon, skipToAutoResolve)
        {
        }

        public StartOfGameActivation(GameController gameController, IEnumerable<BaseController> sources, IEnumerable<SpiritController> decisionMakers, bool isPersistent = false, bool isExclusive = false, bool isOptional = true, bool isGrowthIcon = false, bool skipToAutoResolve = false) : base(gameController, sources, decisionMakers, isPersistent, isExclusive, isOptional, isGrowthIcon, skipToAutoResolve)
        {
        }

        public override IEnumerator DoActivation()
        {
            // Deactivating before running the start-of-game coroutines makes the activation
            // one-shot even while those coroutines are still in progress.
            DeactivateSelf();

            IEnumerator coroutine = GameController.RunStartOfGameCoroutines();
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
