/*
 * Turns damage and destruction caused by this spirit's own Powers into pretend effects and answers
 * them with Fear and Pushes. Before a qualifying DealDamageAction or DestroyPiecesAction resolves,
 * a trigger cancels it or strips its pieces, records pretend damage or pretend destruction in the
 * two field lists, and then HandleBringerPostDestroy runs. HandleBringerPostDestroy groups the
 * affected pieces by land and calls GenerateFearAndPushPiecesResponse once for each land. The
 * pretend state stays in place until the next rule action, when a third trigger resets every
 * recorded piece and empties both lists.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.BringerOfDreamsAndNightmares
{
    public class BringerOfDreamsAndNightmaresSpiritController : SpiritController
    {
        #region Constructors

        /// <summary>
        /// Registers this controller for the MakesDamagePretend ask type. Both tracking lists start
        /// empty and are filled only by the two prevent responses.
        /// </summary>
        public BringerOfDreamsAndNightmaresSpiritController(GameController gameController, Handelabra.SpiritIsland.Engine.Model.Spirit spirit) : base(gameController, spirit)
        {
            AddToAskList(AskType.MakesDamagePretend);

            this._piecesWithPretendDamage = new List<IslandPieceController>();
            this._piecesPretendDestroyed = new List<PieceController>();
        }

        /// <summary>
        /// Moves the first two out-of-game presence onto the highest-numbered Sands land of the
        /// starting island board.
        /// </summary>
        public override IEnumerator Setup()
        {
            LandController startLand = FindHighestNumberedLandOnBoard(LandType.Sands, StartingIslandBoardController);
            MovePresenceAction action = GameController.MovePresence(this, this.OutOfGame.AllPresenceControllers.Take(2), startLand);
            IEnumerator actionRoutine = GameController.DoAction(action);

            GameController.ExhaustCoroutine(actionRoutine);
            yield return GameController.StartCoroutine(actionRoutine);
        }

        /// <summary>
        /// The destroy trigger fires only when the destroy comes from one of this spirit's Powers,
        /// any damage behind it also qualifies, and none of this spirit's own presence is among the
        /// pieces. The damage trigger uses the same damage test. The After trigger on rule actions
        /// runs only while some pretend state is still recorded.
        /// </summary>
        public override void AddTriggers()
        {
            base.AddTriggers();

            AddTrigger<DestroyPiecesAction>(dp => dp.SourceUsePowerAction?.PowerToUse.OwnerSpiritController == this
                    && (dp.DamageThatCausedDestroy == null || IsBringerPowerDealingDamage(dp.DamageThatCausedDestroy.SourceController, dp.DamageThatCausedDestroy.DamageSources.ToList(), dp.DamageThatCausedDestroy.SetDamageInstead))
                    && (dp.SourceSpiritController == null || dp.SourceSpiritController == this)
                    && !dp.PiecesBeingDestroyed.Any(p => p.IsPresence && p.ToPresence().OwnerSpiritController == this),
                dp => PreventDestroyResponse(dp),
                TriggerTiming.Before);

            AddTrigger<DealDamageAction>(dd => IsBringerPowerDealingDamage(dd.SourceController, dd.DamageSources.ToList(), dd.SetDamageInstead),
                dd => PreventDamageResponse(dd),
                TriggerTiming.Before);

            AddTrigger<GameAction>(ga => ga.IsRuleAction && (this._piecesWithPretendDamage.Any() || this._piecesPretendDestroyed.Any()),
                ga => ClearPretendDamageDestroy(ga),
                TriggerTiming.After);
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Takes the pieces out of the destroy action instead of letting them be removed. It marks
        /// them as pretend destroyed, so the Fear and Push handling still happens for them.
        /// </summary>
        private IEnumerator PreventDestroyResponse(DestroyPiecesAction dp)
        {
            List<PieceController> nonPresencePiecesBeingDestroyed = dp.PiecesBeingDestroyed.Where(p => !p.IsPresence || p.ToPresence().OwnerSpiritController != this).ToList();
            dp.RemovePiecesFromDestroy(nonPresencePiecesBeingDestroyed);

            // The comparison runs after RemovePiecesFromDestroy, so it counts the pieces still
            // left in the action.
            if (dp.PiecesBeingDestroyed.Count() == nonPresencePiecesBeingDestroyed.Count())
            {
                CancelAction action = GameController.CancelAction(this, dp);
                IEnumerator actionRoutine = GameController.DoAction(action);

                GameController.ExhaustCoroutine(actionRoutine);
                yield return GameController.StartCoroutine(actionRoutine);
            }

            // The source Power is looked up even if the action was cancelled. This is because
            // HandleBringerPostDestroy still needs it for the Fear and Push.
            PowerController sourcePower = GetSourcePowerController(dp);

            if (nonPresencePiecesBeingDestroyed.Any())
            {
                foreach (PieceController piece in nonPresencePiecesBeingDestroyed)
                {
                    piece.IsPretendDestroyed = true;
                    this._piecesPretendDestroyed.Add(piece);
                }

                IEnumerator handleOtherDestroyRoutine = HandleBringerPostDestroy(dp, sourcePower, nonPresencePiecesBeingDestroyed);
                GameController.ExhaustCoroutine(handleOtherDestroyRoutine);
                yield return GameController.StartCoroutine(handleOtherDestroyRoutine);
            }
        }

        /// <summary>
        /// Checks three places in priority order: the UsePowerAction that started the action, then
        /// a SourceController that is itself a Power, then SourcePowerController. If none is set,
        /// it logs a warning and returns null.
        /// </summary>
        private PowerController GetSourcePowerController(GameAction action)
        {
            PowerController sourcePower = null;

            if (action.SourceUsePowerAction != null)
                sourcePower = action.SourceUsePowerAction.PowerToUse;
            else if (action.SourceController is PowerController)
                sourcePower = action.SourceController as PowerController;
            else if (action.SourcePowerController != null)
                sourcePower = action.SourcePowerController;
            else
                Log.Warning($"{nameof(BringerOfDreamsAndNightmaresSpiritController)}.{nameof(GetSourcePowerController)} could not find source PowerController, which may cause problems. The GameAction is {action.GetType()}, and its sources are {action.GetSourcesRecursive().ToCommaList()}.");

            return sourcePower;
        }

        /// <summary>
        /// Cancels the real damage first. It then applies each amount from DamageDistribution as
        /// pretend damage on the matching island piece, so real health never changes.
        /// </summary>
        private IEnumerator PreventDamageResponse(DealDamageAction dd)
        {
            CancelAction action = GameController.CancelAction(this, dd);
            IEnumerator actionRoutine = GameController.DoAction(action);

            GameController.ExhaustCoroutine(actionRoutine);
            yield return GameController.StartCoroutine(actionRoutine);

            foreach (var kvp in dd.DamageDistribution)
            {
                IslandPieceController ipc = FindIslandPieceController(kvp.Key);

                if (ipc != null)
                {
                    this._piecesWithPretendDamage.Add(ipc);
                    ipc.TakePretendDamage(kvp.Value);
                }
            }

            PowerController sourcePower = GetSourcePowerController(dd);
            // A damaged island piece whose pretend health is not above zero counts as destroyed.
            // For example, a piece with 2 pretend health that takes 2 damage reaches 0 and is
            // selected.
            List<PieceController> piecesToDestroy = dd.DamageTargets.Where(dt => dt.IsIslandPiece && !(FindIslandPieceController(dt).CurrentPretendHealth > 0)).Cast<PieceController>().ToList();

            if (piecesToDestroy.Any())
            {
                foreach (IslandPieceController p in piecesToDestroy.Cast<IslandPieceController>())
                {
                    p.IsPretendDestroyed = true;
                    _piecesPretendDestroyed.Add(p);
                }

                IEnumerator handleOtherDeathRoutine = HandleBringerPostDestroy(dd, sourcePower, piecesToDestroy);
                GameController.ExhaustCoroutine(handleOtherDeathRoutine);
                yield return GameController.StartCoroutine(handleOtherDeathRoutine);
            }
        }

        /// <summary>
        /// Runs after a rule action. It restores the pretend damage and pretend-destroyed flag on
        /// each tracked piece, then empties both lists so the next Power starts clean.
        /// </summary>
        private IEnumerator ClearPretendDamageDestroy(GameAction ga)
        {
            foreach (IslandPieceController ipc in this._piecesWithPretendDamage)
            {
                ipc.ResetPretendDamage();
            }

            foreach (PieceController piece in this._piecesPretendDestroyed)
            {
                piece.IsPretendDestroyed = false;
            }

            this._piecesWithPretendDamage.Clear();
            this._piecesPretendDestroyed.Clear();

            yield return null;
        }

        /// <summary>
        /// If every piece is in one land, that land is handled directly. If the pieces span several
        /// lands, the player picks the lands to handle, with the number set to the count of
        /// distinct lands. If the list is empty, nothing happens.
        /// </summary>
        private IEnumerator HandleBringerPostDestroy(BaseController source, PowerController sourcePower, List<PieceController> piecesToHandle)
        {
            IEnumerable<LandController> lands = piecesToHandle.Select(p => p.OwnerLandController).Distinct();
            IEnumerator pieceRoutine = null;

            if (lands.Count() == 1)
            {
                pieceRoutine = GenerateFearAndPushPiecesResponse(source, sourcePower, lands.First(), piecesToHandle);
            }
            else if (lands.Count() > 1)
            {
                string locationText = "locations";

                pieceRoutine = GameController.SelectLocationsAndDoAction(this,
                    l => lands.Contains(l),
                    (bc, lc) => GenerateFearAndPushPiecesResponse(source, sourcePower, lc, piecesToHandle),
                    SelectLocationReason.Push,
                    null,
                    lands.Count(),
                    this.ToEnumerable(),
                    criteriaDescription: locationText);
            }

            if (pieceRoutine != null)
            {
                GameController.ExhaustCoroutine(pieceRoutine);
                yield return GameController.StartCoroutine(pieceRoutine);
            }
        }

        /// <summary>
        /// Adds 5 Fear for each City and 2 for each Town in this location; Explorers add none. For
        /// example, one City and two Towns give 9 Fear, and a lone Explorer gives none, so the Fear
        /// call is skipped. The cast to land gives null if the location is not a LandController.
        /// </summary>
        private IEnumerator GenerateFearAndPushPiecesResponse(BaseController source, PowerController sourcePower, LocationController location, List<PieceController> piecesToHandle)
        {
            LandController land = location as LandController;
            IEnumerable<PieceController> pieces = piecesToHandle.Where(p => p.OwnerLocationController == location);
            int fearValue = 0;

            foreach (PieceController p in pieces)
            {
                if (p.IsCity)
                {
                    fearValue += 5;
                }
                else if (p.IsTown)
                {
                    fearValue += 2;
                }
            }

            if (fearValue > 0)
            {
                IEnumerator fearRoutine = GameController.GenerateFear(source, fearValue, land);
                GameController.ExhaustCoroutine(fearRoutine);
                yield return GameController.StartCoroutine(fearRoutine);
            }

            // Explorers and Towns among the handled pieces are pushed out of the land in one push
            // activation. The count of these pieces is passed as both of the final two push
            // arguments.
            IEnumerable<IslandPieceController> components = pieces.Where(p => p.IsExplorer || p.IsTown).Cast<IslandPieceController>();

            if (components.Any())
            {
                IEnumerator pushPiecesRoutine = GameController.ActivatePush(source, this.ToEnumerable(), land, components, components.Count(), components.Count());
                GameController.ExhaustCoroutine(pushPiecesRoutine);
                yield return GameController.StartCoroutine(pushPiecesRoutine);
            }
        }

        /// <summary>
        /// Answers true for damage that comes from this spirit's Powers. Any other case is left to
        /// the base SpiritController.
        /// </summary>
        public override bool? AskIfDamageShouldBePretend(BaseController source, List<DamageSource> damageSources, bool setDamageInstead)
        {
            if (IsBringerPowerDealingDamage(source, damageSources, setDamageInstead))
                return true;
            else
                return base.AskIfDamageShouldBePretend(source, damageSources, setDamageInstead);
        }

        /// <summary>
        /// Returns false for set-damage. It also returns false for damage from a reflection status
        /// effect whose Power belongs to another spirit. Otherwise it returns true when the source,
        /// or any listed damage source, is a Power owned by this spirit.
        /// </summary>
        private bool IsBringerPowerDealingDamage(BaseController source, List<DamageSource> damageSources, bool setDamageInstead)
        {
            // if it's a set damage thing from another source then don't convert
            if (setDamageInstead)
            {
                return false;
            }

            // damage caused by a status effect that reflects another spirit's power doesn't count
            if (source as RuleAction != null && (source as RuleAction).SourceStatusEffectController != null)
            {
                ReflectionStatusEffectController r = (source as RuleAction).SourceStatusEffectController as ReflectionStatusEffectController;
                if (r != null && r.SpiritWithPower != null && r.SpiritWithPower != Spirit)
                {
                    return false;
                }
            }

            if (source is PowerController && (source as PowerController).OwnerSpiritController == this ||
                damageSources.Any(ds => ds.IsPower && (ds as PowerController).OwnerSpiritController == this))
            {
                return true;
            };

            return false;
        }
        #endregion Methods

        #region Fields
        /// <summary>
        /// Pieces given pretend damage since the last rule action; a piece is added once for each
        /// damage entry, so it can appear more than once.
        /// </summary>
        private List<IslandPieceController> _piecesWithPretendDamage;
        /// <summary>
        /// Pieces flagged IsPretendDestroyed since the last rule action; ClearPretendDamageDestroy
        /// clears their flags and this list.
        /// </summary>
        private List<PieceController> _piecesPretendDestroyed;
        #endregion Fields
    }
}
