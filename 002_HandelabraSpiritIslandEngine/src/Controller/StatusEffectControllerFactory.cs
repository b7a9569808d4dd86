/*
 * Creates status effect controllers in two ways: from an existing StatusEffect model chosen by its
 * runtime type, or from raw parameters through one typed method per effect kind. Every path that
 * produces a controller calls AddTriggers on it before returning, so the effect is registered as
 * soon as the caller receives it. The model-based path returns null with a warning for an unlisted
 * effect type. The typed methods always call their constructor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;


namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class StatusEffectControllerFactory
    {
        /// <summary>
        /// Checks run in order and the first match wins, so an effect type deriving from two listed
        /// types gets the earlier controller. A null effect matches nothing and takes the warning
        /// path.
        /// </summary>
        public static StatusEffectController CreateStatusEffectController(GameController gameController, StatusEffect effect)
        {
            StatusEffectController effectController = null;

            // Each branch casts with as after a successful is check, so the constructor always
            // receives a non-null model of its own type.
            if (effect is RepeatPowerStatusEffect)
            {
                effectController = new RepeatPowerStatusEffectController(gameController, effect as RepeatPowerStatusEffect);
            }
            else if (effect is SkipInvaderActionsStatusEffect)
            {
                effectController = new SkipInvaderActionsStatusEffectController(gameController, effect as SkipInvaderActionsStatusEffect);
            }
            else if (effect is CancelActionStatusEffect)
            {
                effectController = new CancelActionStatusEffectController(gameController, effect as CancelActionStatusEffect);
            }
            else if (effect is ModifyPowerSpeedStatusEffect)
            {
                effectController = new ModifyPowerSpeedStatusEffectController(gameController, effect as ModifyPowerSpeedStatusEffect);
            }
            else if (effect is ReflectionStatusEffect)
            {
                effectController = new ReflectionStatusEffectController(gameController, effect as ReflectionStatusEffect);
            }
            else if (effect is DahanSimultaneousDamageStatusEffect)
            {
                effectController = new DahanSimultaneousDamageStatusEffectController(gameController, effect as DahanSimultaneousDamageStatusEffect);
            }
            else if (effect is SharePresenceStatusEffect)
            {
                effectController = new SharePresenceStatusEffectController(gameController, effect as SharePresenceStatusEffect);
            }
            else if (effect is ModifyRangeStatusEffect)
            {
                effectController = new ModifyRangeStatusEffectController(gameController, effect as ModifyRangeStatusEffect);
            }
            else if (effect is AdjustHealthStatusEffect)
            {
                effectController = new AdjustHealthStatusEffectController(gameController, effect as AdjustHealthStatusEffect);
            }
            else if (effect is ChooseElementsStatusEffect)
            {
                effectController = new ChooseElementsStatusEffectController(gameController, effect as ChooseElementsStatusEffect);
            }

            // The warning is the only sign of an unlisted effect type: callers get null and no
            // triggers are added.
            if(effectController != null)
                effectController.AddTriggers();
            else
                Log.Warning($"{nameof(StatusEffectControllerFactory)}.{nameof(CreateStatusEffectController)} could not create {nameof(StatusEffectController)} for {effect}.");

            return effectController;
        }

        /// <summary>
        /// Every argument is passed unchanged, in the same order, to the controller's constructor.
        /// The optional ones default to null or false, so callers need to name only the values that
        /// differ.
        /// </summary>
        public static RepeatPowerStatusEffectController CreateRepeatPowerStatusEffectController(GameController gameController, BaseController source, SpiritController spiritToRepeatPower, int? numberOfUses = null, bool payCostToRepeat = false, int? maxPowerCost = null, Power specificPower = null, bool powerCardOnly = false, IEnumerable<PowerTargetController> allowedTargets = null, bool onlyAllowRepeats = false)
        {
            RepeatPowerStatusEffectController effectController = new RepeatPowerStatusEffectController(gameController, source, spiritToRepeatPower, numberOfUses, payCostToRepeat, maxPowerCost, specificPower, powerCardOnly, allowedTargets, onlyAllowRepeats);
            effectController.AddTriggers();
            return effectController;
        }

        /// <summary>
        /// landToSkip and statesToSkip go to the constructor as given. numberOfUses and
        /// statesToSkip default to null.
        /// </summary>
        public static SkipInvaderActionsStatusEffectController CreateSkipInvaderActionsStatusEffectController(GameController gameController, BaseController source, LandController landToSkip, int? numberOfUses = null, IEnumerable<StateType> statesToSkip = null)
        {
            SkipInvaderActionsStatusEffectController effectController = new SkipInvaderActionsStatusEffectController(gameController, source, landToSkip, numberOfUses, statesToSkip);
            effectController.AddTriggers();
            return effectController;
        }

        /// <summary>
        /// Takes only a source and a presence track node; unlike the model-based path above, no
        /// StatusEffect model is needed.
        /// </summary>
        public static ChooseElementsStatusEffectController CreateChooseElementsStatusEffectController(GameController gameController, BaseController source, PresenceTrackNodeController node)
        {
            ChooseElementsStatusEffectController effectController = new ChooseElementsStatusEffectController(gameController, source, node);
            effectController.AddTriggers();
            return effectController;
        }

        /// <summary>
        /// Of the seven parameters after source, only cancelActionType is required. The rest
        /// default to null or false and are forwarded unchanged in declared order.
        /// </summary>
        public static CancelActionStatusEffectController CreateCancelActionStatusEffectController(GameController gameController, BaseController source, CancelActionType cancelActionType, IEnumerable<IslandPieceType> islandPieceTypes = null, IEnumerable<TargetType> targetTypes = null, bool dahanOutnumberTownsAndCities = false, int? minimumNumberOfDahan = null, LandController targetLand = null, bool damageFromRavage = false)
        {
            CancelActionStatusEffectController effectController = new CancelActionStatusEffectController(gameController, source, cancelActionType, islandPieceTypes, targetTypes, dahanOutnumberTownsAndCities, minimumNumberOfDahan, targetLand, damageFromRavage);
            effectController.AddTriggers();
            return effectController;
        }

        /// <summary>
        /// newSpeed is a bool forwarded as is. numberOfUses defaults to null.
        /// </summary>
        public static ModifyPowerSpeedStatusEffectController CreateModifyPowerSpeedStatusEffectController(GameController gameController, BaseController source, SpiritController spirit, bool newSpeed, int? numberOfUses = null)
        {
            ModifyPowerSpeedStatusEffectController effectController = new ModifyPowerSpeedStatusEffectController(gameController, source, spirit, newSpeed, numberOfUses);
            effectController.AddTriggers();
            return effectController;
        }

        /// <summary>
        /// beforeOrAfter is a TriggerTiming forwarded alongside the power, its spirit and the
        /// target. useElements defaults to false.
        /// </summary>
        public static ReflectionStatusEffectController CreateReflectionStatusEffectController(GameController gameController, BaseController source, PowerController power, SpiritController spiritWithPower, TriggerTiming beforeOrAfter, PowerTargetController powerTarget, bool useElements = false)
        {
            ReflectionStatusEffectController effectController = new ReflectionStatusEffectController(gameController, source, power, spiritWithPower, beforeOrAfter, powerTarget, useElements);
            effectController.AddTriggers();
            return effectController;
        }

        /// <summary>
        /// specificLand defaults to null and is passed straight through.
        /// </summary>
        public static DahanSimultaneousDamageStatusEffectController CreateDahanSimultaneousDamageStatusEffectController(GameController gameController, BaseController source, LandController specificLand = null)
        {
            DahanSimultaneousDamageStatusEffectController effectController = new DahanSimultaneousDamageStatusEffectController(gameController, source, specificLand);
            effectController.AddTriggers();
            return effectController;
        }

        public static SharePresenceStatusEffectController CreateSharePresenceStatusEffectController(GameController gameController, BaseController source, IEnumerable<SpiritController> spiritsToSharePresence, bool forPowerOnly)
        {
            // The controllers are reduced to their Spirit models with a LINQ Select, which is
            // deferred, so the projection runs only when it is enumerated. A null
            // spiritsToSharePresence makes Select throw ArgumentNullException before construction.
            SharePresenceStatusEffectController effectController = new SharePresenceStatusEffectController(gameController, source, spiritsToSharePresence.Select(sc => sc.Spirit), forPowerOnly);
            effectController.AddTriggers();
            return effectController;
        }

        /// <summary>
        /// Uses the same projection to Spirit models as the share-presence method, under the same
        /// parameter name. rangeModifier is an int forwarded unchanged.
        /// </summary>
        public static ModifyRangeStatusEffectController CreateModifyRangeStatusEffectController(GameController gameController, BaseController source, IEnumerable<SpiritController> spiritsToSharePresence, int rangeModifier)
        {
            ModifyRangeStatusEffectController effectController = new ModifyRangeStatusEffectController(gameController, source, spiritsToSharePresence.Select(sc => sc.Spirit), rangeModifier);
            effectController.AddTriggers();
            return effectController;
        }

        /// <summary>
        /// landsToAffect is taken as Land models, not land controllers. It is forwarded with
        /// healthModifier and pieceType without any checks here.
        /// </summary>
        public static AdjustHealthStatusEffectController CreateAdjustHealthStatusEffectController(GameController gameController, BaseController source, int healthModifier, IslandPieceType pieceType, IEnumerable<Land> landsToAffect)
        {
            AdjustHealthStatusEffectController effectController = new AdjustHealthStatusEffectController(gameController, source, healthModifier, pieceType, landsToAffect);
            effectController.AddTriggers();
            return effectController;
        }
    }
}
