/*
 * Raises the max health of one island piece type in a fixed set of lands while the effect lasts,
 * and lowers it again when the effect expires. On creation it adds HealthModifier to matching
 * pieces in play in those lands, and on expiry it subtracts it from every matching piece found
 * there. Between those two points it answers health-adjustment asks for pieces that move, so a
 * piece moving into the area gains the bonus and a piece moving out loses it. Both constructors
 * register for those asks.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class AdjustHealthStatusEffectController : StatusEffectController
    {
        public AdjustHealthStatusEffect AdjustHealthStatusEffect => StatusEffect as AdjustHealthStatusEffect;

        public int HealthModifier => AdjustHealthStatusEffect.HealthModifier;

        public IslandPieceType PieceType => AdjustHealthStatusEffect.PieceType;

        public IEnumerable<Land> LandsToAffect => AdjustHealthStatusEffect.LandsToAffect;

        /// <summary>
        /// Maps each affected land model to its controller through the GameController.
        /// </summary>
        public override IEnumerable<LandController> Lands => LandsToAffect.Select(l => GameController.FindLandController(l));

        /// <summary>
        /// The effect is tied to lands, not spirits, so no spirit list is exposed.
        /// </summary>
        public override IEnumerable<SpiritController> Spirits => null;

        public AdjustHealthStatusEffectController(GameController gameController, StatusEffect statusEffect) :
            base(gameController, statusEffect)
        {
            AddToAskList(AskType.IslandPieceHealthAdjustment);
        }

        /// <summary>
        /// Builds a new effect model from the source controller's model, for effects created during
        /// play instead of rebuilt from an existing model.
        /// </summary>
        public AdjustHealthStatusEffectController(GameController gameController, BaseController sourceController, int healthModifier, IslandPieceType pieceType, IEnumerable<Land> landsToAffect) :
            base(gameController, sourceController)
        {
            StatusEffect = new AdjustHealthStatusEffect(sourceController.BaseModel, healthModifier, pieceType, landsToAffect);
            AddToAskList(AskType.IslandPieceHealthAdjustment);
        }

        /// <summary>
        /// Example with HealthModifier 2: a matching piece moving from an unaffected land into an
        /// affected one gets +2, and moving out gets -2. A move between two affected lands returns
        /// null, as does a move between two unaffected ones, because the bonus is already correct.
        /// A location that is not a land counts as unaffected.
        /// </summary>
        public override int? AskForIslandPieceHealthAdjustment(IslandPieceController piece, LocationController origin, LocationController destination)
        {
            if (piece.IslandPieceType == PieceType)
            {
                bool originContains = false;
                bool destinationContains = false;

                if (origin.IsLand && LandsToAffect.Contains(origin.ToLand().Land))
                    originContains = true;
                if (destination.IsLand && LandsToAffect.Contains(destination.ToLand().Land))
                    destinationContains = true;

                if (!originContains && destinationContains)
                    return HealthModifier;
                else if (originContains && !destinationContains)
                    return -HealthModifier;
            }
            return null;
        }

        public override IEnumerator PerformOnCreation()
        {
            // Only pieces currently in play in the affected lands get the bonus on creation.
            var pieces = FindLandControllers(LandsToAffect).SelectMany(l => l.IslandPieceControllersInPlay.Where(p => p.IslandPieceType == PieceType));

            // If no matching piece is present, no action is run.
            if (pieces != null && pieces.Any())
            {
                var modifyMaxHealth = GameController.ModifyMaxHealth(this, pieces, HealthModifier);
                var coroutine = GameController.DoAction(modifyMaxHealth, true, true);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }

        public override IEnumerator PerformOnExpiry()
        {
            // Expiry collects every island piece controller of the type in the lands, not only
            // those in play, and removes the bonus by negating the modifier.
            var pieces = FindLandControllers(LandsToAffect).SelectMany(l => l.AllIslandPieceControllers.Where(p => p.IslandPieceType == PieceType));

            if (pieces != null && pieces.Any())
            {
                var modifyMaxHealth = GameController.ModifyMaxHealth(this, pieces, -HealthModifier);
                var coroutine = GameController.DoAction(modifyMaxHealth, true, true);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
