/*
 * Records in the game journal that a spirit gained elements, with the source model, the spirit and
 * the element list given to the constructor; the private setters mean only the constructor sets
 * them.
 */
using System;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class GainElementsJournalEntry : JournalEntry
    {
        public BaseModel Source { get; private set; }
        public Spirit SpiritGainingElements { get; private set; }
        /// <summary>
        /// One entry per element gained, so an element gained twice appears twice.
        /// </summary>
        public List<ElementType> Elements { get; private set; }

        public GainElementsJournalEntry(Game game, BaseModel source, Spirit spirit, List<ElementType> elements) : base(game)
        {
            Source = source;
            SpiritGainingElements = spirit;
            // The list reference is stored as passed, so later changes the caller makes to that
            // list show in this entry.
            Elements = elements;
        }

        public override string ToString()
        {
            // The source and the spirit are read through ?. so a null one prints as an empty
            // identifier.
            return $"[{GetType().Name}: Source={Source?.Identifier}, SpiritGainingElements={SpiritGainingElements?.Identifier}, Elements={Elements.ToCommaList()}]";
        }
    }
}
