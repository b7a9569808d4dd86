using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine
{
    public static class SpiritFactory
    {
        /// <summary>
        /// Create an enumerable set of Spirit instances by passing in a list of the spirit identifiers to create.
        /// </summary>
        /// <param name="spiritIdentifiers"></param>
        /// <param name="spiritsUsingPowerProgression"></param>
        /// <returns></returns>
        public static IEnumerable<Spirit> CreateSpirits(IEnumerable<string> spiritIdentifiers, IEnumerable<string> spiritsUsingPowerProgression = null)
        {
            List<Spirit> spirits = new List<Spirit>();
            // Duplicate identifiers create separate Spirit instances, and order is preserved.
            foreach (string spiritIdentifier in spiritIdentifiers)
            {
                bool usingPowerProgression = false;
                // Membership is checked by exact string match against the given identifiers. A
                // null list means no spirit uses power progression.
                if (spiritsUsingPowerProgression != null && spiritsUsingPowerProgression.Contains(spiritIdentifier))
                {
                    usingPowerProgression = true;
                }
                SpiritDefinition definition = new SpiritDefinition(spiritIdentifier);
                spirits.Add(new Spirit(definition, usingPowerProgression));
            }
            return spirits;
        }
    }
}
