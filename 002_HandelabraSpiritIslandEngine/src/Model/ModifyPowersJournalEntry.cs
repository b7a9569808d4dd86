/*
 * Records a change made to one or more powers: the model causing it, the affected powers, whether
 * they were reset, an optional speed value, and an optional spirit whose rule drove it. Only the
 * constructor fills the power list, and ToString gives a one-line text summary of all five.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public class ModifyPowersJournalEntry : JournalEntry
    {
        public BaseModel ModifySource;
        public IEnumerable<Power> PowersModified { get { return this._powersModified; } }
        private List<Power> _powersModified;
        public bool ResetPower;
        /// <summary>
        /// Stays null when the constructor's default is used, which means no speed value was
        /// recorded for this change.
        /// </summary>
        public bool? ModifiedSpeed;
        public Spirit ModifyingSpiritRule;

        public ModifyPowersJournalEntry(Game game, BaseModel modifySource, List<Power> powersModified, bool resetPower = false, bool? modifiedSpeed = default(bool?), Spirit modifyingSpiritRule = null) : base(game)
        {
            this.ModifySource = modifySource;
            this.ResetPower = resetPower;
            this.ModifiedSpeed = modifiedSpeed;
            this.ModifyingSpiritRule = modifyingSpiritRule;
            this._powersModified = new List<Power>();
            // A null or empty argument leaves an empty list rather than null. PowersModified and
            // ToString can therefore enumerate it without a null check.
            if (powersModified != null && powersModified.Any())
                this._powersModified.AddRange(powersModified);
        }

        public override string ToString()
        {
            return $"ModifyPowersJournalEntry: ModifySource:{this.ModifySource?.Title} ResetPower: {this.ResetPower} ModifiedSpeed: {this.ModifiedSpeed} ModifyingSpiritRule: {this.ModifyingSpiritRule?.Title} ModifiedPowers: {PowersModified.ToCommaList()}";
        }
    }
}
