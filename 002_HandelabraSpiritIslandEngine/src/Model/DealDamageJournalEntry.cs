using System;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model
{
    /// <summary>
    /// Sources and targets are kept by identifier; the distribution maps a target identifier to
    /// the damage it took.
    /// </summary>
    [Serializable]
    public class DealDamageJournalEntry : JournalEntry
    {
        public BaseModel Source { get; private set; }
        private List<string> _damageSourceIdentifiers;
        public IEnumerable<string> DamageSourceIdentifiers { get { return _damageSourceIdentifiers; } }
        private List<string> _damageTargetIdentifiers;
        public IEnumerable<string> DamageTargetIdentifiers { get { return _damageTargetIdentifiers; } }
        public Dictionary<string, int> DamageDistribution { get; private set; }
        private List<Land> _lands;
        public IEnumerable<Land> Lands { get { return _lands; } }
        public bool SetDamageInstead { get; private set; }

        /// <summary>
        /// The sequences are copied, so a null sequence throws. The distribution is copied as
        /// well; null gives an empty one.
        /// </summary>
        public DealDamageJournalEntry(Game game, BaseModel source, IEnumerable<string> damageSources, IEnumerable<string> damageTargets, Dictionary<string, int> damageDistribution, IEnumerable<Land> lands, bool setDamageInstead) : base(game)
        {
            Source = source;
            _damageSourceIdentifiers = new List<string>(damageSources);
            _damageTargetIdentifiers = new List<string>(damageTargets);
            DamageDistribution = damageDistribution != null ? new Dictionary<string, int>(damageDistribution) : new Dictionary<string, int>();
            _lands = new List<Land>(lands);
            SetDamageInstead = setDamageInstead;
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: Source={Source?.Identifier}, DamageSourceIdentifiers={DamageSourceIdentifiers.ToCommaList()}, DamageTargetIdentifiers={DamageTargetIdentifiers.ToCommaList()}, SetDamageInstead={SetDamageInstead}]";
        }
    }
}
