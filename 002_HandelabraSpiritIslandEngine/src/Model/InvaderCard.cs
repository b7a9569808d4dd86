/*
 * An invader card exposing its title, stage, land types and escalation flag. Each value is read
 * through a cast of BaseDefinition to InvaderCardDefinition, so none of them work until a
 * definition is set.
 */
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [System.Serializable]
    public class InvaderCard : Card
    {
        public InvaderCardDefinition InvaderCardDefinition { get { return BaseDefinition as InvaderCardDefinition; } }

        public override string Title { get { return InvaderCardDefinition.Title; } }
        public int Stage { get { return InvaderCardDefinition.Stage; } }
        public IEnumerable<LandType> LandTypes { get { return InvaderCardDefinition.LandTypes; } }
        public bool Escalation { get { return InvaderCardDefinition.Escalation; } }

        public InvaderCard(InvaderCardDefinition definition) : base(false)
        {
            SetDefinition(definition);
        }

        protected override void Deserialize()
        {
            base.Deserialize();
            // Base deserialization runs first, then the definition is fetched from DefinitionCache
            // by the restored Identifier; every forwarding property above depends on it.
            SetDefinition(DefinitionCache.FindDefinitionByIdentifier<InvaderCardDefinition>(Identifier));
        }
    }
}
