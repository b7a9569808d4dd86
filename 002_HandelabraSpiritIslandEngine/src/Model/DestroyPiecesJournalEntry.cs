/*
 * Records one destroy event: the model that caused it, and each destroyed piece paired with the
 * location it was in. ToString lists those pairs on one line.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public  class DestroyPiecesJournalEntry : JournalEntry
    {
        public BaseModel SourceModel;
        private List<Tuple<Piece, Location>> _destroys;
        public IEnumerable<Tuple<Piece, Location>> Destroys { get { return this._destroys; } }

        public DestroyPiecesJournalEntry(Game game, BaseModel sourceModel, IEnumerable<Tuple<Piece, Location>> destroys) : base(game)
        {
            this.SourceModel = sourceModel;
            this._destroys = new List<Tuple<Piece, Location>>();
            // AddRange enumerates destroys once into a new list. A lazy query is therefore
            // evaluated here, and later changes to the caller's collection do not alter the entry.
            this._destroys.AddRange(destroys);
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: {nameof(Destroys)}={this.Destroys.ToCommaList()}]";
        }
    }
}
