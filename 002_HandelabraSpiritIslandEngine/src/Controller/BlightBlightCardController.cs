/*
 * Blight card controller whose blighted-island effect does nothing: its coroutine yields one null
 * and finishes, so no pieces, powers or spirits are changed.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;
using static Handelabra.SpiritIsland.Engine.Constants;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class BlightBlightCardController : BlightCardController
    {
        public BlightBlightCardController(GameController gameController, BlightCard blight) : base(gameController, blight)
        {
        }

        public override IEnumerator BlightedIslandEffect()
        {
            yield return null;
        }
    }
}
