/*
 * Records a rule action by its RuleActionType and the model that triggered it. The setters are
 * protected, so only this class or a derived one can change them. ToString reports the action type
 * only, not the source.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public  class RuleActionJournalEntry : JournalEntry
    {
        public RuleActionType RuleActionType { get; protected set; }
        public BaseModel Source { get; protected set; }

        public RuleActionJournalEntry(Game game, RuleActionType ruleActionType, BaseModel source) : base(game)
        {
            this.RuleActionType = ruleActionType;
            this.Source = source;
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: {nameof(RuleActionType)}={this.RuleActionType}]";
        }
    }
}
