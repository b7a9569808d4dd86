/*
 * Generates two fear in the target land, then lets the owning spirit pick one town or city there
 * and downgrade it: a town becomes an explorer and a city becomes a town. The selection coroutine
 * records its result in a list. The replacement runs only after that coroutine has finished, and
 * only if a piece was actually picked.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.ShadowsFlickerLikeFlame
{
    public class CropsWitherAndFadePowerController : PowerController
    {
        public CropsWitherAndFadePowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController, powerOwner, power)
        { }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController land = target as LandController;
            IEnumerator generateFear = GameController.GenerateFear(source, 2, land);
            GameController.ExhaustCoroutine(generateFear);
            yield return GameController.StartCoroutine(generateFear);

            List<SelectPieceActivation> storedResults = new List<SelectPieceActivation>();
            // The candidates are the land's towns joined with its cities, and only the owning
            // spirit is asked to choose.
            IEnumerator selectPiece = GameController.ActivateSelectPiece(source, OwnerSpiritController.ToEnumerable(), land.Towns.Union(land.Cities), SelectPieceReason.ReplacePiece, storedResults);
            GameController.ExhaustCoroutine(selectPiece);
            yield return GameController.StartCoroutine(selectPiece);

            // With no town or city in the land, or no pick made, the power ends after the fear.
            if (DidSelectPiece(storedResults))
            {
                // should only be one entry in storedResults
                PieceController chosenPiece = GetSelectedPiece(storedResults);

                // Only towns and cities were offered, so any piece that is not a town is treated
                // as a city and becomes a town.
                IslandPieceType replacement = chosenPiece.IsTown ? IslandPieceType.Explorer : IslandPieceType.Town;
                ReplacePieceAction replacePiece = GameController.ReplacePieces(source, chosenPiece, replacement, 1);
                IEnumerator replaceCoroutine = GameController.DoAction(replacePiece);
                GameController.ExhaustCoroutine(replaceCoroutine);
                yield return GameController.StartCoroutine(replaceCoroutine);
            }
        }
    }
}
