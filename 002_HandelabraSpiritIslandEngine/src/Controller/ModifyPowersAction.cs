/*
 * Changes powers in one of two modes and records the change in the journal. In reset mode, each
 * power's speed goes back to its definition's speed and its spirit-rule and repeat lists are
 * cleared. Otherwise the optional speed is set and the optional spirit is added to each power's
 * spirit-rule list. The powers are copied into a list at construction, so later changes to the
 * passed sequence do not change what gets modified.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ModifyPowersAction : GameAction
    {
        private List<PowerController> _powersToModify;
        public IEnumerable<PowerController> PowersToModify { get { return _powersToModify; } }


        public bool ResetPower { get; private set; }
        /// <summary>
        /// True means Fast and false means Slow, as ToFriendlyString reads it; null leaves the
        /// speed unchanged.
        /// </summary>
        public bool? PowerSpeed { get; private set; }
        public SpiritController ModifyBySpiritRule { get; private set; }

        public override bool ShouldUseCoroutines
        {
            get
            {
                return false;
            }
        }

        public ModifyPowersAction(GameController gameController, BaseController source, IEnumerable<PowerController> powersToModify, bool resetPower, bool? powerSpeed = null, SpiritController modifyBySpiritRule = null)
            : base(gameController, source)
        {
            _powersToModify = powersToModify.ToList();
            ResetPower = resetPower;
            PowerSpeed = powerSpeed;
            ModifyBySpiritRule = modifyBySpiritRule;
        }

        public override void DoAction()
        {
            // Reset takes precedence: when ResetPower is true, PowerSpeed and ModifyBySpiritRule
            // are ignored here, although they are still written to the journal.
            if (ResetPower)
            {
                // reset power properties
                foreach (PowerController power in PowersToModify)
                {
                    power.Power.SetPowerSpeed(power.Power.PowerDefinition.Speed);
                    power.Power.ClearSpiritRuleList();
                    power.Power.ClearRepeatList();
                }
            }
            else
            {
                foreach (PowerController power in PowersToModify)
                {
                    if (PowerSpeed.HasValue)
                    {
                        power.Power.SetPowerSpeed(PowerSpeed.Value);
                    }

                    // A null spirit skips this step, so an action with neither a speed nor a
                    // spirit changes nothing but is still journaled.
                    if (ModifyBySpiritRule != null)
                    {
                        power.Power.AddToSpiritRuleList(ModifyBySpiritRule.Spirit);
                    }
                }
            }

            // Recorded after the powers are changed, in both modes, with the same inputs the
            // action was built with.
            JournalIndex = Journal.RecordModifyPowersJournalEntry(SourceModel, PowersToModify?.Select(p => p.Power).ToList(), ResetPower, PowerSpeed, ModifyBySpiritRule?.Spirit);
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: PowersToModify=[{PowersToModify?.Select(p => p.Identifier).ToCommaList()}] ResetPower={ResetPower} PowerSpeed={PowerSpeed}]";
        }

        public override string ToFriendlyString(bool past)
        {
            if (ResetPower)
            {
                return $"Resetting {PowersToModify.Select(p => p.Identifier).ToCommaList()}";
            }
            else
            {
                string speedString = "";
                if (PowerSpeed.HasValue)
                {
                    var speed = PowerSpeed.Value ? "Fast" : "Slow";
                    // Without a speed the text ends after the power list, as when only a spirit
                    // rule is added.
                    speedString = $"to be a {speed} power";
                }
                return $"{SourceString} modifies {PowersToModify.Select(p => p.Identifier).ToCommaList()} {speedString}";
            }
        }
    }
}
