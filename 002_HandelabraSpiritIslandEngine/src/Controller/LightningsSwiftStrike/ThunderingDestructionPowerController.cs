/*
 * Destroys towns or cities in the target land, scaled by how many fire, air and water elements the
 * owner spirit has, with elementsInUse passed to each count. Nested thresholds decide which piece
 * types are legal and how many may be destroyed, and the matching criteria text is built alongside
 * them. If no piece is legal, the selection never runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.LightningsSwiftStrike
{
    public class ThunderingDestructionPowerController : PowerController
    {
        public ThunderingDestructionPowerController(GameController gameController, BaseController owner, Model.Power power)
            : base(gameController, owner, power) { }

        public override System.Collections.IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var target1 = target as LandController;

            // Each element count is read once here and reused by every threshold below.
            var fire = OwnerSpiritController.GetNumberOfElements(ElementType.Fire, elementsInUse);
            var air = OwnerSpiritController.GetNumberOfElements(ElementType.Air, elementsInUse);
            var water = OwnerSpiritController.GetNumberOfElements(ElementType.Water, elementsInUse);

            // Determine Legal Pieces
            List<PieceController> pieces = new List<PieceController>();
            // This starts at 1, and only the two innermost tiers raise it, up to at most 3.
            int numberToDestroy = 1;
            // This ends up empty, "{Town}" or "{Town}/{City}", and it is only used when at least
            // the town tier is met.
            string numberOfDescription = "";
            // The thresholds are nested, so each tier also needs the ones before it. For example,
            // 5 fire, 4 air and 1 water allows towns or cities with numberToDestroy = 2, and 5
            // fire, 5 air and 2 water gives numberToDestroy = 3.
            if (fire >= 3 && air >= 2)
            {
                // AddRange copies the land's current towns into a local list, so the legal set is
                // fixed before the selection starts.
                pieces.AddRange(target1.Towns);
                numberOfDescription += "{Town}";
                if (fire >= 4 && air >= 3)
                {
                    pieces.AddRange(target1.Cities);
                    numberOfDescription += "/{City}";
                    if (fire >= 5 && air >= 4 && water >= 1)
                    {
                        numberToDestroy++;
                        if (fire >= 5 && air >= 5 && water >= 2)
                        {
                            numberToDestroy++;
                        }
                    }
                }
            }

            // The list is empty below 3 fire or 2 air. It is also empty when a tier is met but the
            // land has none of the allowed pieces, so nothing is destroyed.
            if (pieces.Any())
            {
                // numberToDestroy is passed where Shatter Homesteads passes 1, and only the owner
                // spirit is given as the chooser.
                var coroutine =
                    GameController.SelectPiecesAndDoAction(source,
                    pc => pieces.Contains(pc),
                    (bc, pc) =>
                        GameController.DoAction(
                            GameController.DestroyPiece(bc, pc)),
                    SelectPieceReason.DestroyPiece,
                    null,
                    numberToDestroy,
                    GenericObjectExtensions.ToEnumerable(this.OwnerSpiritController),
                    false,
                    false,
                    null,
                    $"{numberOfDescription}"
                    );
                this.GameController.ExhaustCoroutine(coroutine);
                yield return this.GameController.StartCoroutine(coroutine);
            }
        }
    }
}
