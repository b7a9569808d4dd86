/*
 * Groups a spirit's growth option controllers under a numbered group. The group has no model of
 * its own, so its identifier and title come from the owner spirit's identifier plus the group
 * number, for example "<spirit id> Growth Group 2".
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class GrowthGroupController : BaseController
    {
        public IEnumerable<GrowthOptionController> GrowthOptionControllers { get; private set; }

        public SpiritController OwnerSpiritController { get; private set; }

        public int GroupNumber { get; private set; }

        public override BaseModel BaseModel => null;

        public override string Identifier => $"{OwnerSpiritController.Identifier} Growth Group {GroupNumber}";

        public override string Title => Identifier;

        /// <summary>
        /// True only when every option's UsedThisTurn is set and true; an unset value counts as
        /// unused. A group with no options counts as completed, because All is true on an empty
        /// sequence.
        /// </summary>
        public bool WasGrowthGroupCompletedThisTurn => GrowthOptionControllers.All(go => go.GrowthOption.UsedThisTurn.HasValue && go.GrowthOption.UsedThisTurn.Value);

        public GrowthGroupController(GameController gameController, IEnumerable<GrowthOptionController> growthOptionControllers, SpiritController ownerSpirit, int groupNumber) : base(gameController)
        {
            OwnerSpiritController = ownerSpirit;
            GroupNumber = groupNumber;
            GrowthOptionControllers = growthOptionControllers;
        }
    }
}
