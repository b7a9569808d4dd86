/*
 * Drowns dahan and invaders that end up in an ocean land and turns the invader health it drowns
 * into energy for this spirit. Setup puts one presence in the starting board's first ocean and
 * then one in a coastal land the player picks. Two after-move triggers, one for single-piece moves
 * and one for multi-piece moves, send drowned pieces through the spirit-unique action. That action
 * destroys the pieces and divides their invader health by the number of spirits, paying the
 * quotient as energy and keeping the remainder in a property for the next drowning. Through ask
 * answers, an ocean counts as a wetland, and for power, presence and blight sources it counts as
 * in play, while this spirit has presence on that ocean's board.
 */
using System;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.OceansHungryGrasp
{
    public class OceansHungryGraspSpiritController : SpiritController
    {
        #region Properties
        /// <summary>
        /// Property key for invader health drowned but not yet paid out as energy; it holds the
        /// remainder left after dividing by the number of spirits.
        /// </summary>
        public const string DrownedInvaderHealth = "DrownedInvaderHealth";
        #endregion

        /// <summary>
        /// Registers for the LandType and LandInPlay asks only when a GameController exists, so
        /// that AskForLandType and AskIfLandIsInPlay are consulted.
        /// </summary>
        public OceansHungryGraspSpiritController(GameController gameController, Spirit spirit) : base(gameController, spirit)
        {
            //ask if land counts as wetland
            //ask if land is in play
            if (GameController != null)
            {
                GameController.AddToAskList(AskType.LandType, this);
                GameController.AddToAskList(AskType.LandInPlay, this);
            }
        }

        public override IEnumerator Setup()
        {
            //add one presence to an ocean, then one to a chosen coastal land
            var ocean = GameController.FindLandControllers(this, l => l.OwnerBoard == StartingIslandBoardController && l.IsOcean, true).First();

            // Each move takes the first out-of-game presence that is left when the move runs, so
            // the coastal placement below uses a different presence from this one.
            var movePresenceAction = GameController.MovePresence(this, OutOfGame.AllPresenceControllers.Take(1), ocean);
            var movePresenceCoroutine = GameController.DoAction(movePresenceAction);
            GameController.ExhaustCoroutine(movePresenceCoroutine);
            yield return GameController.StartCoroutine(movePresenceCoroutine);

            var coastal = FindLandControllers(l => l.OwnerBoard == StartingIslandBoardController && l.IsCoastal(this));

            // Choices are limited to the coastal lands on the starting board found above.
            var setupLocationSelection = GameController.SelectLocationsAndDoAction(this, l => coastal.Contains(l),
                                                                                                  (bc, l) => GameController.DoAction(GameController.MovePresence(bc, OutOfGame.AllPresenceControllers.Take(1), l)),
                                                                                                  SelectLocationReason.AddingPresence,
                                                                                                  null, 1, criteriaDescription:"coastal lands");
            var setupLocationCoroutine = GameController.AddOrExecuteStartOfGameCoroutine(setupLocationSelection);
            GameController.ExhaustCoroutine(setupLocationCoroutine);
            yield return GameController.StartCoroutine(setupLocationCoroutine);
        }

        public override void AddTriggers()
        {
            base.AddTriggers();

            //invaders and dahan drown when pushed into open ocean
            AddTrigger<MovePiecesAction>(mp => !mp.SourceChain.Contains(this) && mp.PieceMovements.Any(pm => (pm.Item1.IsDahan || pm.Item1.IsInvader) &&  pm.Item3.IsLand && pm.Item3.ToLand().IsOcean), DrownPiecesResponse, TriggerTiming.After, TriggerPriority.Standard );
            AddTrigger<MovePieceAction>(mp => !mp.SourceChain.Contains(this) && ((mp.PieceBeingMoved.IsDahan || mp.PieceBeingMoved.IsInvader) && mp.ToLocationController.IsLand && mp.ToLocationController.ToLand().IsOcean), DrownPieceResponse, TriggerTiming.After, TriggerPriority.Standard );
        }

        private IEnumerator DrownPieceResponse(MovePieceAction mp)
        {
            // The trigger runs after the move, so this checks the land the piece is in now, and
            // only a piece that actually ended up in an ocean is destroyed.
            if (mp.PieceBeingMoved.OwnerLandController.IsOcean)
            {
                var destroyPiecesAction = GameController.DoSpiritUniqueAction(new BaseController[] { this, mp }, this, mp.PieceBeingMoved.ToIslandPiece().ToEnumerable());
                var destroyPiecesCoroutine = GameController.DoAction(destroyPiecesAction);
                GameController.ExhaustCoroutine(destroyPiecesCoroutine);
                yield return GameController.StartCoroutine(destroyPiecesCoroutine);
            }

        }

        private IEnumerator DrownPiecesResponse(MovePiecesAction mp)
        {
            //get pieces that moved to oceans
            var invadersAndDahan = mp.PiecesBeingMoved.Where(p => p.OwnerLandController != null && p.OwnerLandController.IsOcean && (p.IsDahan || p.IsInvader)).ToList();

            if (invadersAndDahan.Any())
            {
                var destroyPiecesAction = GameController.DoSpiritUniqueAction(new BaseController[] { this, mp }, this, invadersAndDahan);
                var destroyPiecesCoroutine = GameController.DoAction(destroyPiecesAction);
                GameController.ExhaustCoroutine(destroyPiecesCoroutine);
                yield return GameController.StartCoroutine(destroyPiecesCoroutine);
            }
        }

        /// <summary>
        /// Runs for both drowning triggers, with the triggering move action passed as source.
        /// </summary>
        public override IEnumerator PerformSpiritUniqueAction(BaseController source, IEnumerable<PieceController> piecestoAffect)
        {
            //get unique parameters
            var drowningInvaderHealth = piecestoAffect.Where(p => p.IsInvader).Cast<IslandPieceController>().Sum(p => p.NormalMaxHealth);

            //drown invaders
            var destroyPiecesAction = GameController.DestroyPieces(new List<BaseController> { source, this }, piecestoAffect);
            var destroyPiecesCoroutine = GameController.DoAction(destroyPiecesAction);
            GameController.ExhaustCoroutine(destroyPiecesCoroutine);
            yield return GameController.StartCoroutine(destroyPiecesCoroutine);

            //gain equal amount of energy
            var existingData = GetPropertyInt(DrownedInvaderHealth, 0).Value;
            var finalHealth = drowningInvaderHealth + existingData;
            var energyGain = finalHealth / GameController.NumberOfSpirits;
            var drownedHealthToStore = finalHealth % GameController.NumberOfSpirits;

            // With no whole share to pay, no gain action runs, but the running total is still
            // stored below.
            if (energyGain > 0)
            {
                var gainEnergyAction = GameController.GainEnergy(source, this, energyGain);
                destroyPiecesCoroutine = GameController.DoAction(gainEnergyAction);
                GameController.ExhaustCoroutine(destroyPiecesCoroutine);
                yield return GameController.StartCoroutine(destroyPiecesCoroutine);
            }

            //store extra health
            SetPropertyInt(DrownedInvaderHealth, drownedHealthToStore);

        }

        /// <summary>
        /// Null means this spirit has no opinion about the land's type.
        /// </summary>
        public override LandType? AskForLandType(LandController land)
        {
            //ocean counts as wetland while this spirit has presence on its board
            return (land.IsOcean && land.OwnerBoard.LandControllers.Any(l => l.PresenceOfSpirit(this, false, true) > 0)) ? LandType.Wetland : (LandType?)null;
        }

        public override bool? AskIfLandIsInPlay(BaseController source, LandController land)
        {

            // Only sources linked to powers, presence or blight, directly or through
            // BaseControllerSourced, can make an ocean count as in play.
            if (source != null && ( source is PowerController
                                 || source is PresenceController
                                 || source is BlightPieceController
                                 || source is UsePowerAction
                                 || source is AddBlightAction
                                 || (source is BaseControllerSourced && ((source as BaseControllerSourced).SourcePowerController != null 
                                                                      || (source as BaseControllerSourced).SourceUsePowerAction != null
                                                                      || (source as BaseControllerSourced).SourceAddBlightAction != null))))
            {
                var inPlayOnly = true;
                // When presence itself is the source, presence that is not in play also counts
                // toward the board check.
                if (source is PresenceController)
                    inPlayOnly = false;

                if (land.IsOcean && land.OwnerBoard.LandControllers.Any(l => l.PresenceOfSpirit(this, false, inPlayOnly) > 0))
                    return true;
            }

            // Null leaves the decision to other answerers.
            return null;

        }

        public override bool CanMovePresenceToLand(BaseController source, LandController land)
        {
            // Presence may be moved to any land that is not inland for the given source.
            return !land.IsInland(source);
        }
    }
}
