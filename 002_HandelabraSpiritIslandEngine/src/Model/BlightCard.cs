/*
 * Represents a blight card whose values all come from its BlightCardDefinition: each property
 * casts BaseDefinition and forwards the matching field, so they return data only once a definition
 * is set. The constructor sets the definition and builds the card's own blight-supply location.
 * After loading, Deserialize looks the definition up again from the cache by Identifier.
 */
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [System.Serializable]
    public class BlightCard : Card
    {
        /// <summary>
        /// The location with the global blight supply.
        /// </summary>
        public Location BlightLocation { get; private set; }

        /// <summary>
        /// The as-cast yields null when BaseDefinition is a different definition type, and every
        /// forwarding property below would then throw a NullReferenceException on access.
        /// </summary>
        public BlightCardDefinition BlightCardDefinition { get { return BaseDefinition as BlightCardDefinition; } }

        public override string Title { get { return BlightCardDefinition.Title; } }

        public int HealthyIslandNumberPerPlayer { get { return BlightCardDefinition.HealthyIslandNumberPerPlayer; } }

        public IEnumerable<string> HealthyIslandBody { get { return BlightCardDefinition.HealthyIslandBody; } }

        /// <summary>
        /// Nullable to allow certain BlightCards not to enforce the adding of blight.
        /// </summary>
        public int? BlightedIslandNumberPerPlayer { get { return BlightCardDefinition.BlightedIslandNumberPerPlayer; } }

        public IEnumerable<string> BlightedIslandBody { get { return BlightCardDefinition.BlightedIslandBody; } }

        public string BlightedIslandEffectTitle { get { return BlightCardDefinition.BlightedIslandEffectTitle; } }

        public string BlightedIslandEffectBody { get { return BlightCardDefinition.BlightedIslandEffectBody; } }

        public BlightCard(BlightCardDefinition definition)
            : base(false)
        {
            SetDefinition(definition);
            // Built after SetDefinition, with this card passed as the owner of the blight-supply
            // location.
            BlightLocation = new Location(this, LocationType.Blight, "Blight", "Blight");
        }

        protected override void Deserialize()
        {
            // Restores the definition from DefinitionCache using the serialized Identifier, so the
            // forwarding properties work again after loading.
            SetDefinition(DefinitionCache.FindDefinitionByIdentifier<BlightCardDefinition>(Identifier));
        }
    }
}
