using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class TalonsOfLightningPowerController : PowerController {
        public TalonsOfLightningPowerController(GameController gameController, BaseController powerOwner, Power power)
              : base(gameController, powerOwner, power) {

            // Registration is skipped when there is no GameController, since the ask list lives on
            // it.
            if (GameController != null) {
                // This power asks to modify its own range.
                GameController.AddToAskList(AskType.PowerRange, this);
            }
        }


        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse) {
            LandController targetLand = target as LandController;


            IEnumerator coroutine = GameController.GenerateFear(source, 3, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Fear is generated before damage, so the fear does not depend on what the damage
            // removes.
            coroutine = GameController.DistributeDamage(source, this.ToEnumerable(), 5, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            int fireElements = OwnerSpiritController.GetNumberOfElements(ElementType.Fire, elementsInUse);
            int airElements = OwnerSpiritController.GetNumberOfElements(ElementType.Air, elementsInUse);

            // The town destruction needs both elements at 3 or more among those in use for this
            // play; 2 fire with 4 air does nothing extra.
            if (fireElements >= 3 && airElements >= 3) {
                IEnumerable<LandController> viableLand = targetLand.GetAdjacentLands(this).Where(l => l.HasTowns);
                List<IslandPieceController> viablePieces = viableLand.SelectMany(l => l.Towns).ToList();
                // The selection limit is the number of adjacent lands with towns, and the shared
                // viablePieces list shrinks after each destruction; the lambda captures that same
                // list, so later choices see the removals.
                coroutine = GameController.SelectPiecesAndDoAction(source, p => viablePieces.Contains(p),
                                    (a, p) => DestroyTownResponse(a, p, viablePieces),
                                    SelectPieceReason.DestroyPiece, null, viableLand.Count(), null, false, true, null, "{Town}");
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);

            }
        }

        private IEnumerator DestroyTownResponse(BaseController source, PieceController pieceToDestroy, List<IslandPieceController> viablePieces) {
            LandController townLand = pieceToDestroy.OwnerLandController;

            DestroyPiecesAction destroyTowns = GameController.DestroyPiece(source, pieceToDestroy);

            IEnumerator coroutine = GameController.DoAction(destroyTowns, true, true, false);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Remove other towns from this land, since only one town per land may be destroyed.
            viablePieces.RemoveAll(p => p.OwnerLandController == townLand || p.OwnerLocationController == GameController.OutOfGame);

        }

        public override int? AskPowerRange(PowerController power) {
            // Modify this card's power range (only matters if the card would have been able to hit the desired land
            // before the ability.  If this power's range would now prevent its use on a target, it will be invalid from
            // that point on.)
            if (power == this && power.OwnerSpiritController != null && power.OwnerSpiritController.GetNumberOfElements(ElementType.Fire, null) >= 3
                && power.OwnerSpiritController.GetNumberOfElements(ElementType.Air, null) >= 3) {

                // A fixed range of 2 replaces the card's printed range instead of adding to it.
                return 2;

            }

            // Default: let other cards modify range
            return null;

        }


        // If the elements in use do not meet the threshold, the extended range does not apply,
        // so the target must be reachable without the range bonus.
        public override bool DoesPowerHaveRequiredElements(PowerTargetController target, Dictionary<ElementType, int> elementsInUse = null) {
            if(OwnerSpiritController.GetNumberOfElements(ElementType.Fire, null) >= 3 && OwnerSpiritController.GetNumberOfElements(ElementType.Air, null) >=3) { 
                    // Only a Fire or Air entry below 3 counts as falling short; an element missing
                    // from elementsInUse does not trigger the narrower range check.
                    if (elementsInUse != null && 
                        (elementsInUse.ContainsKey(ElementType.Fire) && elementsInUse[ElementType.Fire] < 3 || 
                        elementsInUse.ContainsKey(ElementType.Air) && elementsInUse[ElementType.Air] < 3)) {

                        // GetPowerRange already includes this card's own +2 bonus while the spirit
                        // has 3 fire and 3 air, so subtracting 2 gives the range the elements
                        // actually in use support.
                        int? managedRange = GameController.GetPowerRange(this) - 2;


                        return GetPowerTargetChoices(overrideRange: managedRange).Contains(target);
                    }
            }
            return base.DoesPowerHaveRequiredElements(target, elementsInUse);

        }



    }
}
