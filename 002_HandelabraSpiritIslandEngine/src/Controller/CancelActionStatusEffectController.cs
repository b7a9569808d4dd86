/*
 * Cancels invader actions, damage, destruction or blight in lands that meet a set of criteria. It
 * works in two ways. The ask-list answers (AskIfLandCanBeRavaged, AskIfLandCanBeBlighted) veto a
 * ravage or blight before it happens. The triggers added in AddTriggers react to actions as they
 * occur, either cancelling them or stripping out matching targets. Every land filter goes through
 * DoesLandMatchCriteria, which ANDs the target types, the dahan conditions and an optional single
 * land. The model-restoring constructor registers for both asks, while the creating constructor
 * registers only for the ravage ask.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
	public class CancelActionStatusEffectController : StatusEffectController
	{
		//---------------------------------------------------------------------------------------------
        //
        // PROPERTIES
        //
		//---------------------------------------------------------------------------------------------
		public CancelActionStatusEffect CancelActionStatusEffect => StatusEffect as CancelActionStatusEffect;
		public CancelActionType CancelActionType => CancelActionStatusEffect.CancelActionType;
		public IEnumerable<IslandPieceType> IslandPieceTypesToCancel => CancelActionStatusEffect.IslandPieceTypes;
		public IEnumerable<TargetType> TargetTypes => CancelActionStatusEffect.TargetTypes;
		public bool DahanOutnumberTownsAndCities => CancelActionStatusEffect.DahanOutnumberTownsAndCities;
		public int? MinimumNumberOfDahan => CancelActionStatusEffect.MinimumNumberOfDahan;
		public Land TargetLand => CancelActionStatusEffect.TargetLand;
		public bool DamageFromRavage => CancelActionStatusEffect.DamageFromRavage;
		
		/// <summary>
		/// Recomputed on every read, so the set follows current dahan, town and city counts instead
		/// of a snapshot taken at creation.
		/// </summary>
		public override IEnumerable<LandController> Lands
		{
			get
			{
				return GameController.FindLandControllers(this, DoesLandMatchCriteria);
			}
		}

		/// <summary>
		/// A null result means this effect is scoped to lands only, with no spirits.
		/// </summary>
		public override IEnumerable<SpiritController> Spirits => null;


		//---------------------------------------------------------------------------------------------
		//
		// CONSTRUCTORS
		//
		//---------------------------------------------------------------------------------------------
		public CancelActionStatusEffectController(GameController gameController, StatusEffect statusEffect) : base(gameController, statusEffect) {
            // Rebuilding from an existing model registers for both ravage and blight queries.
            GameController.AddToAskList(AskType.LandCanBeRavaged, this);
            GameController.AddToAskList(AskType.LandCanBeBlighted, this);
		}
		
		public CancelActionStatusEffectController(GameController gameController, BaseController sourceController, CancelActionType cancelActionType,
            IEnumerable<IslandPieceType> islandPieceTypes = null, IEnumerable<TargetType> targetTypes = null, bool dahanOutnumberTownsAndCities = false, 
            int? minimumNumberOfDahan = default, LandController targetLand = null, bool damageFromRavage = false) : base(gameController, sourceController)
		{
            // The model stores the Land, not its controller; a null targetLand leaves TargetLand
            // null, which means no single-land restriction in DoesLandMatchCriteria.
            StatusEffect = new CancelActionStatusEffect(sourceController.BaseModel, 
                cancelActionType, 
                islandPieceTypes, 
                targetTypes, 
                dahanOutnumberTownsAndCities, 
                minimumNumberOfDahan, 
                targetLand?.Land, 
                damageFromRavage);

            // Only the ravage ask is registered here. For AddBlight effects built this way, blight
            // is cancelled by the AddBlightAction trigger in AddTriggers.
            GameController.AddToAskList(AskType.LandCanBeRavaged, this);
		}


        //---------------------------------------------------------------------------------------------
        //
        // PUBLIC METHODS
        //
        //---------------------------------------------------------------------------------------------
        public override void AddTriggers()
		{
            base.AddTriggers();

            // Ravage has no case here and adds no trigger; it is handled through
            // AskIfLandCanBeRavaged and ShouldCancelInvaderAction.
            switch (CancelActionType)
            {
                case CancelActionType.Explore:
                    AddTriggerToStatusEffect<ExploreAction>(SourceController, (ExploreAction a) => ShouldCancelExplore(a), (a) => GameController.DoAction(GameController.CancelAction(this, a)));
                    break;
                case CancelActionType.Build:
                    AddTriggerToStatusEffect<BuildAction>(SourceController, (BuildAction a) => ShouldCancelBuild(a), (a) => GameController.DoAction(GameController.CancelAction(this, a)));
                    break;
                case CancelActionType.DamageToPiece:
                    // Without a piece-type list there is nothing to match, so the error is logged
                    // and no damage trigger is added.
                    if (IslandPieceTypesToCancel != null)
                    {
                        // Fires only when damage is dealt rather than set, and at least one target
                        // is an island piece of a listed type standing in a matching land. With
                        // DamageFromRavage, the damage must also carry a source ravage action.
                        // CancelDamage then removes just those targets.
                        AddTriggerToStatusEffect<DealDamageAction>(SourceController, 
                            (DealDamageAction dd) => !dd.SetDamageInstead && dd.DamageTargets.Where(t => t.IsIslandPiece && IslandPieceTypesToCancel.Contains((t as IslandPieceController).IslandPieceType) && DoesLandMatchCriteria((t as IslandPieceController).OwnerLandController)).Any()
                                                        && (!DamageFromRavage || dd.SourceRavageAction != null), 
                            (dd) => CancelDamage(dd));
                    }
                    else
                    {
                        Log.Error("CancelActionStatusEffectController could not create a status effect controller of type DamageToPiece because IslandPieceTypesToCancel was null");
                    }
                    break;
                case CancelActionType.AddBlight:
                    // Cancels the whole blight action whenever its destination land matches; there
                    // is no piece-type filter for blight.
                    AddTriggerToStatusEffect<AddBlightAction>(SourceController, (AddBlightAction a) => DoesLandMatchCriteria(a.LandDestination), (a) => GameController.DoAction(GameController.CancelAction(this, a)));
                    break;
                case CancelActionType.DestroyPiece:
                    if (IslandPieceTypesToCancel != null)
                    {
                        // Same matching as the damage trigger, but with no ravage or set-damage
                        // conditions; CancelDestroy removes only the matching pieces.
                        AddTriggerToStatusEffect<DestroyPiecesAction>(SourceController, (DestroyPiecesAction dp) => dp.PiecesBeingDestroyed.Where(t => t.IsIslandPiece && IslandPieceTypesToCancel.Contains((t as IslandPieceController).IslandPieceType) && DoesLandMatchCriteria((t as IslandPieceController).OwnerLandController)).Any(), (dp) => CancelDestroy(dp));
                    }
                    else
                    {
                        Log.Error("CancelActionStatusEffectController could not create a status effect controller of type DestroyPiece because IslandPieceTypesToCancel was null");
                    }
                    break;
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of the action. For example, a RavageAction under an
        /// Explore effect returns false. An InvaderAction that is none of the three types returns
        /// true.
        /// </summary>
        public bool ShouldCancelInvaderAction(InvaderAction a)
        {
            if (a is RavageAction)
            {
                return ShouldCancelRavage(a as RavageAction);
            }
            else if (a is BuildAction)
            {
                return ShouldCancelBuild(a as BuildAction);
            }
            else if (a is ExploreAction)
            {
                return ShouldCancelExplore(a as ExploreAction);
            }

            return true;
        }

        private bool ShouldCancelRavage(RavageAction a)
        {
            return CancelActionType == CancelActionType.Ravage && DoesLandMatchCriteria(a.LandTargetForInvaderAction);
        }

        private bool ShouldCancelBuild(BuildAction a)
        {
            if (CancelActionType == CancelActionType.Build)
            {
                // A null type list matches any building. With types {Town}, a City build returns
                // false even in a matching land.
                return (IslandPieceTypesToCancel == null || IslandPieceTypesToCancel.Contains(a.BuildingType)) && DoesLandMatchCriteria(a.LandTargetForInvaderAction);
            }

            return false;
        }

        private bool ShouldCancelExplore(ExploreAction a)
        {
            return CancelActionType == CancelActionType.Explore && DoesLandMatchCriteria(a.LandTargetForInvaderAction);
        }

        public bool DoesLandMatchTargetType(LandController land)
        {
            // A null TargetTypes matches every land; otherwise matching any one listed type is
            // enough.
            return TargetTypes == null || TargetTypes.Where(t => land.DoesMatchTargetType(this, t)).Any();
        }

        /// <summary>
        /// All active conditions are ANDed. For example, with DahanOutnumberTownsAndCities, a land
        /// with 3 dahan and 3 towns or cities fails because 3 &gt; 3 is false. With
        /// MinimumNumberOfDahan 2, a land with 1 dahan fails.
        /// </summary>
        private bool DoesLandMatchCriteria(LandController land)
        {
            bool landMatchesTargetTypes = DoesLandMatchTargetType(land);
            if (DahanOutnumberTownsAndCities)
            {
                landMatchesTargetTypes &= land.NumberOfDahan > land.NumberOfTownsAndCities;
            }
            if (MinimumNumberOfDahan != null)
            {
                landMatchesTargetTypes &= land.NumberOfDahan >= MinimumNumberOfDahan;
            }
            if (TargetLand != null)
            {
                landMatchesTargetTypes &= land.Land == TargetLand;
            }

            return landMatchesTargetTypes;
        }

        private IEnumerator CancelDamage(DealDamageAction dd)
        {
            // Only matching targets are dropped, so the other targets are still damaged. For
            // example, damage aimed at an explorer and a dahan, under types {Dahan}, still hits
            // the explorer.
            dd.RemoveDamageTargets(t => t.IsIslandPiece && IslandPieceTypesToCancel.Contains((t as IslandPieceController).IslandPieceType) && DoesLandMatchCriteria((t as IslandPieceController).OwnerLandController));

            // The action is cancelled outright only once removal leaves no targets at all.
            if (!dd.DamageTargets.Any())
            {
                CancelAction ca = GameController.CancelAction(this, dd);
                var coroutine = GameController.DoAction(ca);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
            yield return null;
        }

        private IEnumerator CancelDestroy(DestroyPiecesAction dp)
        {
            // Uses the same predicate as the DestroyPiece trigger, so the pieces removed here are
            // exactly the ones that made the trigger fire.
            var pieces = dp.PiecesBeingDestroyed.Where(t => t.IsIslandPiece && IslandPieceTypesToCancel.Contains((t as IslandPieceController).IslandPieceType) && DoesLandMatchCriteria((t as IslandPieceController).OwnerLandController));
            dp.RemovePiecesFromDestroy(pieces);

            // As with damage, the destroy action is cancelled only when no pieces remain to
            // destroy.
            if (!dp.PiecesBeingDestroyed.Any())
            {
                CancelAction ca = GameController.CancelAction(this, dp);
                var coroutine = GameController.DoAction(ca);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
            yield return null;
        }

        /// <summary>
        /// Returns false to forbid the ravage in a matching land; any other land gets the base
        /// class's answer.
        /// </summary>
        public override bool? AskIfLandCanBeRavaged(LandController landController)
        {
            if (CancelActionType == CancelActionType.Ravage && DoesLandMatchCriteria(landController))
            {
                return false;
            }

            return base.AskIfLandCanBeRavaged(landController);
        }

        /// <summary>
        /// Blocks blight the same way, but only for AddBlight effects; other types defer to the
        /// base class.
        /// </summary>
        public override bool? AskIfLandCanBeBlighted(LandController landController)
        {
            if (CancelActionType == CancelActionType.AddBlight && DoesLandMatchCriteria(landController))
            {
                return false;
            }

            return base.AskIfLandCanBeBlighted(landController);
        }
    }
}
