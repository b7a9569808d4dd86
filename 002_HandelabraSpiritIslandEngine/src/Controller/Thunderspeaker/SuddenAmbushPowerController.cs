/*
 * Resolves the power on a target land. The owning spirit may gather up to one dahan into it, and
 * zero is allowed. Then, only if the land has both invaders and dahan, explorers there are
 * selected for destruction. The number offered equals the land's dahan count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.Thunderspeaker
{
    public class SuddenAmbushPowerController : PowerController
    {
        public SuddenAmbushPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            var coroutine = GameController.ActivateGather(source, OwnerSpiritController, targetLand, (IslandPieceController p) => p.IsDahan, minNumberToGather: 0, maxNumberToGather: 1);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // These checks run after the gather, so a dahan gathered in can both enable the
            // destroy step and raise the count.
            if(targetLand.HasInvaders(true))
            { 
                if(targetLand.HasDahan)
                {   
                    //destroy (numberOfDahan) explorers
                    coroutine = GameController.SelectPiecesAndDoAction(source, p => targetLand.Explorers.Contains(p), (bc, p) => GameController.DoAction(GameController.DestroyPiece(bc, p)),
                        SelectPieceReason.DestroyPiece, null, targetLand.NumberOfDahan, criteriaDescription: "{Explorer}");

                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }
        }
    }
}
