/*
 * A fear card whose title and body come from its FearCardDefinition, plus a mutable record of the
 * terror level it resolves at. ResolvedAtTerrorLevel starts as null in the constructor and changes
 * only through SetResolvedAtTerrorLevel. Deserialize runs the base step and then rebinds the
 * definition from DefinitionCache by Identifier.
 */
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [System.Serializable]
    public class FearCard : Card
    {
        public FearCardDefinition FearCardDefinition { get { return BaseDefinition as FearCardDefinition; } }
        public override string Title { get { return FearCardDefinition.Title; } }
        public IEnumerable<string> Body { get { return FearCardDefinition.Body; } }
        /// <summary>
        /// Track the terror level that this card comes into effect at. This influences how the card is interpreted.
        /// </summary>
        public int? ResolvedAtTerrorLevel { get; private set; }

        public FearCard(FearCardDefinition definition)
            : base(false)
        {
            SetDefinition(definition);
            ResolvedAtTerrorLevel = null;
        }

        protected override void Deserialize()
        {
            base.Deserialize();
            SetDefinition(DefinitionCache.FindDefinitionByIdentifier<FearCardDefinition>(Identifier));
        }

        /// <summary>
        /// Accepts null, which returns the card to its unresolved state.
        /// </summary>
        public void SetResolvedAtTerrorLevel(int? terrorLevel)
        {
            ResolvedAtTerrorLevel = terrorLevel;
        }
    }
}
