/*
 * Records the lands the invaders are to act on. The list reference is stored as given, not copied,
 * so later changes to the caller's list show through LandsToActUpon.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class InvaderStateJournalEntry : JournalEntry
    {
        public List<Land> LandsToActUpon { get; private set; }

        public InvaderStateJournalEntry(Game game, List<Land> landsToActUpon) : base(game)
        {
            this.LandsToActUpon = landsToActUpon;
        }
    }
}
