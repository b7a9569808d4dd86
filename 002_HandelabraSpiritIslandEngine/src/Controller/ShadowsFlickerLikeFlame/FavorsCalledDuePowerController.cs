/*
 * Lets the owning spirit gather Dahan into the target land. After the gather, it generates three
 * fear if the land has invaders and the Dahan now outnumber them.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.ShadowsFlickerLikeFlame
{
    public class FavorsCalledDuePowerController : PowerController
    {
        public FavorsCalledDuePowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController, powerOwner, power)
        { }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            LandController land = target as LandController;

            // The 0 and 4 bounds let the spirit gather anywhere from none up to four Dahan.
            IEnumerator gather = GameController.ActivateGather(source, OwnerSpiritController, land, (IslandPieceController pc) => pc.IsDahan, 0, 4, storedResults: null);
            GameController.ExhaustCoroutine(gather);
            yield return GameController.StartCoroutine(gather);
            // The check runs after the gather, so gathered Dahan count. For example, 3 Dahan
            // against 2 invaders gives fear, while 2 against 2 does not; a land with no invaders
            // never qualifies.
            if (land.HasInvaders() && land.NumberOfDahan > land.NumberOfInvaders)
            {
                IEnumerator genFear = GameController.GenerateFear(source, 3, land);
                GameController.ExhaustCoroutine(genFear);
                yield return GameController.StartCoroutine(genFear);
            }
        }
    }
}
