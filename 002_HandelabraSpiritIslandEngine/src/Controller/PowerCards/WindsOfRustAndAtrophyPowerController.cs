/*
 * Applies a fixed sequence of steps to the target land: 1 fear, Defend 6, then an optional
 * downgrade chosen by the owner, either one Town to an Explorer or one City to a Town. If the
 * owner has at least 3 Air, 3 Water and 2 Animal in use and the power's RepeatList is empty, a
 * status effect is then created that lets the owner use this same power once more. Each step is
 * yielded before the next, so the Defend is in place before any piece changes and the repeat is
 * granted last.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class WindsOfRustAndAtrophyPowerController : PowerController
    {
        public WindsOfRustAndAtrophyPowerController(GameController gameController, BaseController powerOwner, Power power)
            : base(gameController, powerOwner, power)
        {

        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            var coroutine = this.GameController.GenerateFear(source, 1, targetLand);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);

            // DefendLand returns an action, and DoAction turns it into the coroutine that applies
            // Defend 6 to the target.
            var defendAction = this.GameController.DefendLand(source, targetLand, 6);
            coroutine = this.GameController.DoAction(defendAction);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);

            var storedResults = new List<SelectPieceActivation>();
            // The candidates are the land's Towns together with its Cities; Union also drops
            // duplicate entries. The owner's choice lands in storedResults.
            coroutine = this.GameController.ActivateSelectPiece(
                source, 
                this.OwnerSpiritController.ToEnumerable(), 
                targetLand.Towns.Union(targetLand.Cities), 
                SelectPieceReason.ReplacePiece, 
                storedResults, 
                false);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);

            // If no piece was chosen, for example because the land has neither Towns nor Cities,
            // the replacement is skipped and the steps continue with the element check.
            if(this.DidSelectPiece(storedResults))
            {
                var selectedPiece = this.GetSelectedPiece(storedResults);
                // The candidates are only Towns and Cities, so any selected piece that is not a
                // Town is a City and becomes a Town.
                var pieceType = selectedPiece.IsTown ? IslandPieceType.Explorer : IslandPieceType.Town;

                var replacePieceAction = this.GameController.ReplacePieces(source, selectedPiece, pieceType);
                coroutine = this.GameController.DoAction(replacePieceAction, true, true, false);
                this.GameController.ExhaustCoroutine(coroutine);
                yield return this.GameController.StartCoroutine(coroutine);
            }

            var airCount = this.OwnerSpiritController.GetNumberOfElements(ElementType.Air, elementsInUse);
            var waterCount = this.OwnerSpiritController.GetNumberOfElements(ElementType.Water, elementsInUse);
            var animalCount = this.OwnerSpiritController.GetNumberOfElements(ElementType.Animal, elementsInUse);

            // Any entry in Power.RepeatList prevents the repeat effect, even when all three
            // element thresholds are met.
            if (airCount >= 3 && waterCount >= 3 && animalCount >= 2 && !Power.RepeatList.Any())
            {
                coroutine = this.GameController.CreateRepeatPowerStatusEffect(
                    source: this, 
                    spiritToRepeatPower: this.OwnerSpiritController,
                    numberOfUses: 1,
                    specificPower: this.Power);
                this.GameController.ExhaustCoroutine(coroutine);
                yield return this.GameController.StartCoroutine(coroutine);
            }
        }
    }
}
