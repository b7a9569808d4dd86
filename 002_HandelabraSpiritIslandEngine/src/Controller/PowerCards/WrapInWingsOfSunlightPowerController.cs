/*
 * Optionally gathers up to 3 Dahan into the target land when 2 Sun, 2 Air and 2 Animal are in use.
 * It then has the owner choose a land from all lands, move up to 5 of the target's Dahan there,
 * and Defend 5 in the chosen land. The gather runs first, so gathered Dahan count in the HasDahan
 * check and can be moved. Results of each prompt are collected in lists and read back with
 * GetSelectedLocation and GetSelectedPieces. Defend is applied whenever a land is chosen, even if
 * no Dahan moved.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class WrapInWingsOfSunlightPowerController : PowerController
    {
        public WrapInWingsOfSunlightPowerController(GameController gameController, BaseController powerOwner, Power power)
            : base(gameController, powerOwner, power)
        {

        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            var coroutine = default(IEnumerator);

            var sunCount = this.OwnerSpiritController.GetNumberOfElements(ElementType.Sun, elementsInUse);
            var airCount = this.OwnerSpiritController.GetNumberOfElements(ElementType.Air, elementsInUse);
            var animalCount = this.OwnerSpiritController.GetNumberOfElements(ElementType.Animal, elementsInUse);
            if (sunCount >= 2 && airCount >= 2 && animalCount >= 2)
            {
                // Minimum 0 and maximum 3, so the gather may bring in no Dahan.
                coroutine = this.GameController.ActivateGather(source, this.OwnerSpiritController, targetLand, ip => ip.IsDahan, 0, 3);
                this.GameController.ExhaustCoroutine(coroutine);
                yield return this.GameController.StartCoroutine(coroutine);
            }

            // Current location will remain as an option - to allow for selections that need to defend but have no Dahan on target land
            var selectLocationReason = SelectLocationReason.MovePieceToLand;
            IEnumerable<PieceController> validPieces = null;

            // With Dahan present, the location prompt is given those Dahan as validPieces. With
            // none, validPieces stays null and the reason switches to Defend.
            if (targetLand.HasDahan)
            {
                validPieces = targetLand.Dahan;
            }
            else
            {
                selectLocationReason = SelectLocationReason.Defend;
            }

            var selectLocationActivation = new List<SelectLocationActivation>();
            // A predicate that returns true for every land makes all lands candidates for the
            // destination.
            coroutine = this.GameController.ActivateSelectLocation(source, this.OwnerSpiritController.ToEnumerable(), this.FindLandControllers((LandController l) => true), selectLocationReason, selectLocationActivation, null, false, validPieces);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);

            // Only the first selection is read. If it is not a LandController, for example null,
            // neither the move nor the Defend happens.
            if (this.GetSelectedLocation(selectLocationActivation, 0) is LandController selectedLand)
            {
                // The Dahan count is checked again here, and with zero Dahan the code goes
                // straight to the Defend.
                if(targetLand.NumberOfDahan > 0)
                {
                    var storedResultsDahan = new List<SelectPiecesActivation>();
                    // Between 0 and 5 Dahan may be chosen, so the owner may choose none, a case
                    // handled below.
                    coroutine = this.GameController.ActivateSelectPieces(this, this.OwnerSpiritController.ToEnumerable(), targetLand.Dahan, SelectPieceReason.MovePiece, storedResultsDahan, 0, 5);
                    this.GameController.ExhaustCoroutine(coroutine);
                    yield return this.GameController.StartCoroutine(coroutine);

                    if (this.DidSelectPieces(storedResultsDahan))
                    {
                        var selectedPieces = this.GetSelectedPieces(storedResultsDahan);
                        // An empty selection issues no MovePieces action.
                        if (selectedPieces.Any())
                        {
                            var moveAction = this.GameController.MovePieces(source, selectedPieces, selectedLand);
                            coroutine = this.GameController.DoAction(moveAction, true, true, false);
                            this.GameController.ExhaustCoroutine(coroutine);
                            yield return this.GameController.StartCoroutine(coroutine);
                        }
                    }
                }

                // Defend 5 goes to the chosen land, which is the target only when the owner picked
                // the target itself.
                var defendAction = this.GameController.DefendLand(source, selectedLand, 5);
                coroutine = this.GameController.DoAction(defendAction);
                this.GameController.ExhaustCoroutine(coroutine);
                yield return this.GameController.StartCoroutine(coroutine);
            }
        }
    }
}
