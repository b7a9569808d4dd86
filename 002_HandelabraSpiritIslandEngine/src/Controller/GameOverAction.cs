/*
 * Ends the game with a given EndingResult. DoAction stores that result on the game model, and the
 * class classifies it as victory or defeat and turns it into a banner line for display.
 */
using System;
using System.Linq;
using Handelabra;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class GameOverAction : GameAction
    {
        public EndingResult EndingResult { get; private set; }

        /// <summary>
        /// No coroutine work is needed: the whole change is the single call in DoAction.
        /// </summary>
        public override bool ShouldUseCoroutines { get { return false; } }

        /// <summary>
        /// Classified by the enum value's name: any name containing "Win" is a victory, such as
        /// WinScenario, while LoseScenario or any other name is a defeat.
        /// </summary>
        public bool IsVictory { get { return EndingResult.ToString().Contains("Win"); } }
        /// <summary>
        /// Always the complement of IsVictory, so each result is exactly one of the two.
        /// </summary>
        public bool IsDefeat { get { return !IsVictory; } }

        public GameOverAction(GameController gameController, BaseController source, EndingResult endingResult) : base(gameController, source)
        {
            EndingResult = endingResult;
        }

        public override void DoAction()
        {
            Game.SetGameOverEndingResult(EndingResult);
        }

        public override string ToFriendlyString(bool past)
        {
            string resultDesc = "";
            // Each listed result gets its own sentence. The past flag is ignored, and values not
            // listed here fall to the default text.
            switch (EndingResult)
            {
                case EndingResult.WinInvadersDestroyed:
                    resultDesc = "The Spirits have rid the island of invaders!";
                    break;
                case EndingResult.WinTerrorVictory:
                    resultDesc = "The Spirits have scared off all the invaders!";
                    break;
                case EndingResult.LoseSpiritDestroyed:
                    resultDesc = "The Spirits have lost their physical connection to the island.";
                    break;
                case EndingResult.LoseTimeRunsOut:
                    resultDesc = "The Island is overrun with Invaders; the Spirits cannot stop them.";
                    break;
                case EndingResult.LoseTooMuchBlight:
                    resultDesc = "The Island has been blighted beyond recovery.";
                    break;
                case EndingResult.WinSacrificeVictory:
                    resultDesc = "The Spirits sacrifice themselves and ultimately save the island.";
                    break;
                case EndingResult.LoseAdversary:
                    resultDesc = "The Spirits have lost to their adversaries.";
                    break;
                case EndingResult.LoseScenario:
                    resultDesc = "The Spirits have lost to the scenario.";
                    break;
                case EndingResult.WinScenario:
                    resultDesc = "The Spirits have won the scenario!";
                    break;
                default:
                    resultDesc = "The game has ended with an unknown EndingResult...";
                    break;
            }
            // The result sentence is wrapped in equals-sign banners, for example "===== GAME OVER:
            // The Spirits have won the scenario! =====".
            return $"===== GAME OVER: {resultDesc} =====";
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: EndingResult={EndingResult}]";
        }
    }
}
