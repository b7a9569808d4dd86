using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [System.Serializable]
    public class PowerCard : Card
    {
        #region Properties

        /// <summary>
        /// Reference to the spirit to which this card is assigned so that tracking of a spirit's cards can be tracked
        /// </summary>
        public Spirit OwnerSpirit { get; private set; } // Can be null if the card is being used generically

        /// <summary>
        /// The power on the card so the power can easily be found from the card
        /// </summary>
        public Power Power { get; private set; }

        /// <summary>
        /// Getter for the power card definition
        /// </summary>
        public PowerCardDefinition PowerCardDefinition { get { return BaseDefinition as PowerCardDefinition; } }

        public override string Title { get { return PowerCardDefinition.Title; } }
        public int EnergyCost { get { return PowerCardDefinition.EnergyCost; } }
        public IEnumerable<ElementType> ElementTypes { get { return PowerCardDefinition.ElementTypes; } }
        public string ArtistName { get { return PowerCardDefinition.ArtistName; } }

        #endregion

        public PowerCard(PowerCardDefinition definition, Spirit ownerSpirit = null)
            : base(false)
        {
            SetDefinition(definition);
            SetOwnerSpirit(ownerSpirit);
        }

        /// <summary>
        /// base.Deserialize runs first, and SetDefinition then rebinds both the card and its Power.
        /// </summary>
        protected override void Deserialize()
        {
            base.Deserialize();
            SetDefinition(DefinitionCache.FindDefinitionByIdentifier<PowerCardDefinition>(Identifier));
        }

        /// <summary>
        /// Reusing the existing Power keeps its identity when the definition is reset, such as
        /// after deserialization. A new Power is built only the first time.
        /// </summary>
        public override void SetDefinition(BaseDefinition definition)
        {
            base.SetDefinition(definition);
            if (Power == null)
            {
                Power = new Power(PowerCardDefinition.PowerDefinition, this);
            }
            else
            {
                Power.SetDefinition(PowerCardDefinition.PowerDefinition);
            }
        }

        public void SetOwnerSpirit(Spirit spirit)
        {
            OwnerSpirit = spirit;
        }
    }
}
