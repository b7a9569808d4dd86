/*
 * Generates one fear in the target land. Then, if the land has a town, the owner spirit picks one
 * town there to destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.LightningsSwiftStrike
{
    public class ShatterHomesteadsPowerController : PowerController 
	{
        public ShatterHomesteadsPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power) { }

        public override System.Collections.IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            var coroutine = GameController.GenerateFear(source, 1, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // The town count is checked after the fear has resolved. With no towns, the selection
            // is skipped instead of being offered with nothing to pick.
            if (targetLand.NumberOfTowns > 0)
            {
                // The filter allows only pieces in the land's Towns, and 1 is the number to
                // select. The owner is the only spirit passed in, and each chosen piece is
                // destroyed through its own DoAction. The last argument is the criteria text for
                // the choice.
                coroutine =
                    GameController.SelectPiecesAndDoAction(source,
                    pc => targetLand.Towns.Contains(pc),
                    (bc, pc) =>
                        GameController.DoAction(
                            GameController.DestroyPiece(bc, pc)),
                    SelectPieceReason.DestroyPiece,
                    null,
                    1,
                    GenericObjectExtensions.ToEnumerable(this.OwnerSpiritController),
                    false,
                    false,
                    null,
                    "{Town}");
                this.GameController.ExhaustCoroutine(coroutine);
                yield return this.GameController.StartCoroutine(coroutine);
            }
        }
    }
}
