/*
 * A terror level card that gives its title, level number and victory conditions, each read from
 * its TerrorLevelCardDefinition.
 */
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [System.Serializable]
    public class TerrorLevelCard : Card
    {
        /// <summary>
        /// Private, so callers reach the definition only through Title, TerrorLevel and
        /// VictoryConditions.
        /// </summary>
        private TerrorLevelCardDefinition TerrorLevelCardDefinition { get { return BaseDefinition as TerrorLevelCardDefinition; } }

        public override string Title { get { return TerrorLevelCardDefinition.Title; } }
        public int TerrorLevel { get { return TerrorLevelCardDefinition.TerrorLevel; } }
        public IEnumerable<VictoryCondition> VictoryConditions { get { return TerrorLevelCardDefinition.VictoryConditions; } }
        public TerrorLevelCard(TerrorLevelCardDefinition definition) : base(false)
        {
            SetDefinition(definition);
        }

        protected override void Deserialize()
        {
            base.Deserialize();
            // Rebinds the definition from DefinitionCache by Identifier after the base step, since
            // all the properties forward to it.
            SetDefinition(DefinitionCache.FindDefinitionByIdentifier<TerrorLevelCardDefinition>(Identifier));
        }
    }
}
