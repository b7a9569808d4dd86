/*
 * Adds a fixed amount of defense to each of a set of lands. It does this synchronously in
 * DoAction, without coroutines. Each land gets its own Defend record, which carries the source
 * model, the land and the amount.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class DefendAction : GameAction
    {
        public IEnumerable<LandController> LandsToDefend { get; protected set; }

        public int Amount { get; protected set; }

        public override bool ShouldUseCoroutines => false;

        public DefendAction(GameController gameController, BaseController source, IEnumerable<LandController> landsToDefend, int amount)
            : base(gameController, source)
        {
            // ToList snapshots the lands, so later changes to the caller's collection or a
            // deferred query do not change which lands are defended.
            LandsToDefend = landsToDefend.ToList();
            Amount = amount;
        }

        public override void DoAction()
        {
            foreach (LandController landController in LandsToDefend)
            {
                // A separate Defend is built per land, so no record object is shared between
                // lands.
                Defend defend = new Defend(SourceModel, landController.Land, Amount);

                // Land.Defense holds these records; TimePassesAction sums their amounts to find
                // the lands it clears.
                landController.Land.AddDefense(defend);
            }
        }

        public override string ToString()
        {
            string toString = "[{0}: Source={1}, LandsToDefend=[{2}], Amount={3}]";

            return string.Format(toString, this.GetType().Name, SourceModel, LandsToDefend?.Select(l => l.Title).ToCommaList(), Amount);
        }

        public override string ToFriendlyString(bool past)
        {
            return $"Defend {Amount} in {LandsToDefend.Select(l => l.Title).ToCommaList(useAnd: true)}.";
        }
    }
}
