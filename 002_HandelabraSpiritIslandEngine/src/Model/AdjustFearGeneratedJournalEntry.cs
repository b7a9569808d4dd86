using System;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class AdjustFearGeneratedJournalEntry : JournalEntry
    {
        public BaseModel Source { get; private set; }
        public int AmountOfFearGenerated { get; private set; }
        /// <summary>
        /// The land the fear was generated in; null when no land was involved.
        /// </summary>
        public Land TargetLand { get; private set; }
        private List<Piece> _destroyedPieces;
        public IEnumerable<Piece> DestroyedPieces { get { return _destroyedPieces; } }

        /// <summary>
        /// A null sequence of destroyed pieces gives an empty list.
        /// </summary>
        public AdjustFearGeneratedJournalEntry(Game game, BaseModel source, int amountOfFearGenerated, Land land, IEnumerable<Piece> destroyedPieces) : base(game)
        {
            Source = source;
            AmountOfFearGenerated = amountOfFearGenerated;
            TargetLand = land;
            _destroyedPieces = new List<Piece>();
            if (destroyedPieces != null)
            {
                _destroyedPieces.AddRange(destroyedPieces);
            }
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: Source={Source?.Identifier}, AmountOfFearGenerated={AmountOfFearGenerated}, TargetLand={TargetLand?.Identifier}]";
        }
    }
}
