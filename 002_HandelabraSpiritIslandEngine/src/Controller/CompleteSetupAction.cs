/*
 * Ends game setup by flagging every growth option in each spirit's growth groups as used this
 * turn, then records a setup entry in the journal and stores the returned index on the action.
 */
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class CompleteSetupAction : GameAction
    {
        public override bool ShouldUseCoroutines => false;

        public CompleteSetupAction(GameController gameController, BaseController source) : base(gameController, source)
        {
        }

        public override void DoAction()
        {
			foreach (var c in SpiritControllers)
			{
				foreach (var gg in c.GrowthGroupControllers)
				{
					foreach (var go in gg.GrowthOptionControllers)
					{
						go.GrowthOption.SetUsedThisTurn(true);
					}
				}
			}

			JournalIndex = Journal.RecordGameSetupJournalEntry();
        }

        /// <summary>
        /// The text is the same whether pastTense is true or false.
        /// </summary>
        public override string ToFriendlyString(bool pastTense = true)
        {
            return "Setup is complete.";
        }
    }
}
