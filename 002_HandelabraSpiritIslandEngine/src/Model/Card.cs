/*
 * Base for card models. It records which Location holds the card and whether it is flipped.
 * Location.AddCard and RemoveCard call SetOwnerLocation so the card and its location agree.
 */
using System;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public abstract class Card : BaseModel
    {
        public Location OwnerLocation { get; private set; }
        public bool IsFlipped { get; private set; }
        /// <summary>
        /// These are runtime type tests, so a subclass of FearCard or TerrorLevelCard also counts.
        /// </summary>
        public bool IsFearCard => this is FearCard;
        public bool IsTerrorLevelCard => this is TerrorLevelCard;

        public Card(bool isFaceUp)
        {
			IsFlipped = isFaceUp;
        }

        public void SetOwnerLocation(Location location)
        {
            OwnerLocation = location;
        }

        public void SetFlipped(bool flipped)
        {
            IsFlipped = flipped;
		}
    }
}
