/*
 * Cancels invader actions aimed at one land while the effect has uses left, and answers no when
 * asked whether that land can be ravaged. Both paths go through ShouldSkipLand, which checks the
 * remaining uses, the land and the state type. The trigger runs before each InvaderAction. When it
 * matches, SkipResponse cancels the action and, for a limited effect, counts down NumberOfUses and
 * expires the effect when it reaches zero. Answering the ravage question uses up no uses. Both
 * constructors join the LandCanBeRavaged ask list, so an effect rebuilt from an existing model
 * answers the same way as a new one.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Skips the invader actions in one land during the given invader states (all of them when
    /// none are given), optionally for a limited number of uses.
    /// </summary>
    public class SkipInvaderActionsStatusEffectController : StatusEffectController
    {
        public SkipInvaderActionsStatusEffect SkipInvaderActionsStatusEffect => StatusEffect as SkipInvaderActionsStatusEffect;
        public IEnumerable<StateType> StatesToSkip => SkipInvaderActionsStatusEffect.StatesToSkip;
        public LandController LandToSkip => GameController.FindLandController(SkipInvaderActionsStatusEffect.LandToSkip);

        public override IEnumerable<LandController> Lands => new[] { LandToSkip };

        public override IEnumerable<SpiritController> Spirits => null;

        public SkipInvaderActionsStatusEffectController(GameController gameController, StatusEffect statusEffect) : base(gameController, statusEffect)
        {
            GameController.AddToAskList(AskType.LandCanBeRavaged, this);
        }

        public SkipInvaderActionsStatusEffectController(GameController gameController, BaseController sourceController, LandController landToSkip, int? numberOfUses = null, IEnumerable<StateType> statesToSkip = null) : base(gameController, sourceController)
        {
            StatusEffect = new SkipInvaderActionsStatusEffect(sourceController.BaseModel, landToSkip?.Land, numberOfUses, statesToSkip);
            GameController.AddToAskList(AskType.LandCanBeRavaged, this);
        }

        public override void AddTriggers()
        {
            base.AddTriggers();

            // Invader actions in the land are cancelled before they happen.
            AddTriggerToStatusEffect<InvaderAction>(SourceController, (InvaderAction a) => GameController.StateController != null && ShouldSkip(a, GameController.StateController.StateType), (InvaderAction a) => SkipResponse(a));
        }

        /// <summary>
        /// An empty list of states skips every invader state.
        /// </summary>
        public bool ShouldSkipState(StateType stateType)
        {
            return !StatesToSkip.Any() || StatesToSkip.Contains(stateType);
        }

        public bool ShouldSkip(InvaderAction action, StateType stateType)
        {
            // Only the action's target land and the state passed in decide; the kind of invader
            // action is not checked here.
            return ShouldSkipLand(action.LandTargetForInvaderAction, stateType);
        }

        public override bool? AskIfLandCanBeRavaged(LandController landController)
        {
            // Ravage is passed as the state whatever the current state is. With StatesToSkip =
            // {Build}, ShouldSkipState(Ravage) is false, so the base answer is returned.
            if (ShouldSkipLand(landController, StateType.Ravage))
            {
                return false;
            }

            return base.AskIfLandCanBeRavaged(landController);
        }

        private bool ShouldSkipLand(LandController landController, StateType stateType)
        {
            // Null uses means unlimited. With NumberOfUses 1 the check passes; once SkipResponse
            // lowers it to 0, the check fails, so this effect skips nothing more.
            return (!NumberOfUses.HasValue || NumberOfUses > 0)
                && landController.Land == SkipInvaderActionsStatusEffect.LandToSkip
                && ShouldSkipState(stateType);
        }

        /// <summary>
        /// Each skip uses up one use of a limited effect, which expires once none are left.
        /// </summary>
        private IEnumerator SkipResponse(InvaderAction action)
        {
            // The action is cancelled before a use is counted, so a limited effect still blocks
            // the action that uses it up.
            CancelAction cancelAction = GameController.CancelAction(this, action);
            IEnumerator coroutine = GameController.DoAction(cancelAction);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            if (NumberOfUses.HasValue)
            {
                // With NumberOfUses 2, the first skip leaves 1 and the second leaves 0, which
                // expires the effect.
                StatusEffect.NumberOfUses = StatusEffect.NumberOfUses - 1;
                if (StatusEffect.NumberOfUses < 1)
                {
                    // The controller is both the source and the target of its own expiry.
                    ExpireStatusEffectAction expireStatusEffect = GameController.ExpireStatusEffect(this, this);
                    coroutine = GameController.DoAction(expireStatusEffect);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: StatusEffect={StatusEffect}, NumberOfUses={NumberOfUses}, LandToSkip={SkipInvaderActionsStatusEffect?.LandToSkip?.Identifier}, StatesToSkip={StatesToSkip.ToCommaList()}]";
        }
    }
}
