/*
 * Destroys up to 3 Towns the owning spirit picks in the target land, deals 1 damage aimed at Towns
 * and Cities there, adds Blight, and with 3 or more Sun in use destroys one City. The
 * SkipToAddBlight flag from the base controller splits the run in two. It is set just before the
 * Blight step and cleared only after the last step, so a repeat call made while it is set begins
 * at the Blight step.
 */
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class DroughtPowerController : PowerController
    {
        public DroughtPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
            
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            IEnumerator coroutine = null;

            if (!SkipToAddBlight)
            {
                // Selection is filtered by owner land, so Towns elsewhere can't be picked, and 3
                // is the most that can be destroyed.
                coroutine = GameController.SelectPiecesAndDoAction(source, (p) => p.IsTown && p.OwnerLandController == targetLand, (b, p) => GameController.DoAction(GameController.DestroyPiece(b, p)), SelectPieceReason.DestroyPiece, null, 3, OwnerSpiritController.ToEnumerable(), false, false, null, "{Town}");
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);

                var damageAction = GameController.DealDamage(source, this, targetLand, 1, (IslandPieceController ip) => ip.IsTown || ip.IsCity);

                coroutine = GameController.DoAction(damageAction);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
            SkipToAddBlight = true;

            coroutine = GameController.AddBlight(source, targetLand, false);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Sun is counted against elementsInUse after Blight is added; with 2 Sun the City step
            // is skipped.
            if (OwnerSpiritController.GetNumberOfElements(ElementType.Sun, elementsInUse) >= 3)
            {
                coroutine = GameController.SelectPiecesAndDoAction(source, (p) => p.IsCity && p.OwnerLandController == targetLand, (b, p) => GameController.DoAction(GameController.DestroyPiece(b, p)), SelectPieceReason.DestroyPiece, null, 1, OwnerSpiritController.ToEnumerable(), false, false, null, "{City}");
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
            SkipToAddBlight = false;
        }

    }
}
