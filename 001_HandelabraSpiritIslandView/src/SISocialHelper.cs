/*
 * Turns games and engine actions into platform achievements and counters, building on the
 * SocialHelper base for authentication, stat storage and hashset progress. Engine actions are
 * passed one at a time to the Check methods, which add to running stats such as damage, fear,
 * blight and energy. RecordEndGame and RecordAbandonedGame tally wins and losses when a game ends.
 * Every public entry point except CheckForDisabledProgression, the menu hook and the two Has
 * lookups first goes through ShouldSkipAchievementsAndStats. That check rejects games saved before
 * achievement support and, by default, reduced-difficulty games. Power and threshold progress are
 * stored in hashsets under keys that the Has methods rebuild to read them back.
 */
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
	internal class SISocialHelper : SocialHelper
	{
		public const string Achievement_FinishTutorial = "FinishTutorial";
		public const string Achievement_WinBasic = "WinBasic";
		public const string Achievement_WinStandard = "WinStandard";
		public const string Achievement_DisableProgression = "DisableProgression";
		public const string Achievement_WinCoreSpirits = "WinCoreSpirits";
		public const string Achievement_WinCoreAdversaries = "WinCoreAdversaries";
		public const string Achievement_WinCoreAdversariesMax = "WinCoreAdversariesMax";
		public const string Achievement_WinCoreScenarios = "WinCoreScenarios";
		public const string Achievement_WinThematic = "WinThematic";
		public const string Achievement_WinTerrorI = "WinTerrorI";
		public const string Achievement_WinTerrorVictory = "WinTerrorVictory";
		public const string Achievement_WinSacrifice = "WinSacrifice";
		public const string Achievement_WinLowDifficulty = "WinLowDifficulty";
		public const string Achievement_WinMediumDifficulty = "WinMediumDifficulty";
		public const string Achievement_WinHighDifficulty = "WinHighDifficulty";
		public const string Achievement_WinSuperDifficulty = "WinSuperDifficulty";
		public const string Achievement_UseAllPowers = "UseAllPowers";
		public const string Achievement_ReachAllThresholds = "ReachAllThresholds";
		public const string Achievement_MainMenuNoText = "MainMenuNoText";
		/// <summary>
		/// Passed as both numeric arguments when a main menu button is reported.
		/// </summary>
		public const int MainMenuButtonCount = 7;

		/// <summary>
		/// Maps each fixed running-stat key to its display title. The Wins_, Losses_ and
		/// per-element keys are built at runtime and have no entry. The constants can be referenced
		/// here before their declarations because they are const.
		/// </summary>
		public static Dictionary<string, string> StatTitles = new Dictionary<string, string>
		{
			{ Stat_FearGenerated, "Fear Generated" },
			{ Stat_DamageTakenLand, "Damage Taken by Lands" },
			{ Stat_DamageTakenDahan, "Damage Taken by Dahan" },
            { Stat_DamageTakenInvaders, "Damage Taken by Invaders" },
            { Stat_InvadersDestroyed, "Invaders Destroyed" },
			{ Stat_PowersUsed, "Powers Used" },
			{ Stat_BlightAdded, "Blight Added" },
			{ Stat_BlightRemoved, "Blight Removed" },
			{ Stat_EnergyGained, "Energy Gained" },
		};

		/// <summary>
		/// Joined to a spirit, adversary or scenario identifier, so the identifier Abc gives the
		/// stat key Wins_Abc.
		/// </summary>
		public const string Stat_Wins_Prefix = "Wins_";
		public const string Stat_Losses_Prefix = "Losses_";
		public const string Stat_FearGenerated = "FearGenerated";
		public const string Stat_DamageTakenLand = "DamageTakenLand";
		public const string Stat_DamageTakenDahan = "DamageTakenDahan";
        public const string Stat_DamageTakenInvaders = "DamageTakenInvaders";
        public const string Stat_InvadersDestroyed = "InvadersDestroyed";
        public const string Stat_PowersUsed = "PowersUsed";
		public const string Stat_BlightAdded = "BlightAdded";
		public const string Stat_BlightRemoved = "BlightRemoved";
		public const string Stat_EnergyGained = "EnergyGained";
		/// <summary>
		/// Appended to an element's enum name to form a per-element stat key, so an element named
		/// Foo gives FooElementGained.
		/// </summary>
		public const string Stat_ElementGained_Suffix = "ElementGained";

		/// <summary>
		/// Games whose SavedAchievementSupportVersion is below this value are left out of all
		/// tracking.
		/// </summary>
		public const int InitialAchievementSupportVersion = 1;

		/// <summary>
		/// Either argument may be supplied: a live controller during play, or a loaded Game model
		/// for saved data. It returns true, meaning skip, when neither is given, when the given one
		/// predates InitialAchievementSupportVersion, or when skipIfReducedDifficulty is set and
		/// that game uses reduced difficulty.
		/// </summary>
		private static bool ShouldSkipAchievementsAndStats(GameController gameController = null, Game game = null, bool skipIfReducedDifficulty = true)
		{
            if (gameController == null && game == null)
            {
                return true;
            }

			// We can use the gameController if it's running right now, or the model if it's data loaded before
			if ((gameController != null && gameController.Game.SavedAchievementSupportVersion < SISocialHelper.InitialAchievementSupportVersion) || (game != null && game.SavedAchievementSupportVersion < SISocialHelper.InitialAchievementSupportVersion))
            {
                Debug.LogWarning("Game version is too old for stats and achievements.");
                return true;
            }

			if (skipIfReducedDifficulty)
			{
				if ((gameController != null && gameController.UsingReducedDifficulty) || (game != null && game.UsingReducedDifficulty))
				{
					return true;
				}
			}

			return false;
        }

		/// <summary>
		/// Passes false for skipIfReducedDifficulty so that reduced-difficulty wins can still earn
		/// WinBasic and WinStandard; everything else below checks UsingReducedDifficulty itself.
		/// Achievements and stats are first collected into lists and sent afterwards.
		/// </summary>
		public static void RecordEndGame(GameController game, bool isTutorialEnabled)
		{
			// _initialized comes from the SocialHelper base; nothing is recorded until it is set.
			if (!_initialized)
			{
				Debug.LogError("SocialHelper.RecordEndGame called before initialization!");
				return;
			}

			if (SISocialHelper.ShouldSkipAchievementsAndStats(game, null, false))
            {
				return;
            }

			Debug.Log("RecordEndGame: " + game.EndingResult);

			List<string> achievementsToAward = new List<string>();
			List<string> statsToIncrement = new List<string>();

			// If the game is not over, both lists stay empty and only SaveStats runs.
			if (game.IsGameOver)
			{
				if (game.EndingResult == EndingResult.WinTerrorVictory ||
					game.EndingResult == EndingResult.WinInvadersDestroyed ||
					game.EndingResult == EndingResult.WinScenario ||
					game.EndingResult == EndingResult.WinSacrificeVictory)
				{
					// winning the game achievements
					if (!isTutorialEnabled)
					{
						achievementsToAward.Add(Achievement_WinBasic);
					}

					// Standard play needs an adversary and a real blight card, not the
					// "Blight" placeholder.
					if (game.AdversaryController != null && game.BlightCardController.Identifier != "Blight")
					{
						achievementsToAward.Add(Achievement_WinStandard);
					}

					if (!game.UsingReducedDifficulty)
					{
						// At most one of these three end-type achievements is added per game.
						// WinTerrorI also needs the invaders destroyed while still at terror level
						// 1.
						if (game.EndingResult == EndingResult.WinTerrorVictory)
						{
							achievementsToAward.Add(Achievement_WinTerrorVictory);
						}
						else if (game.EndingResult == EndingResult.WinSacrificeVictory)
						{
							achievementsToAward.Add(Achievement_WinSacrifice);
						}
						else if (game.EndingResult == EndingResult.WinInvadersDestroyed && game.TerrorLevel == 1)
						{
							achievementsToAward.Add(Achievement_WinTerrorI);
						}

						if (game.IslandBoardControllers.Values.Any(b => b.IsThematic))
						{
							achievementsToAward.Add(Achievement_WinThematic);
						}

						// The difficulty tiers nest. A rating of 7 adds WinLowDifficulty and
						// WinMediumDifficulty, and a rating of 17 or more adds all four.
						if (game.GetDifficultyRating() >= 4)
						{
							achievementsToAward.Add(Achievement_WinLowDifficulty);

							if (game.GetDifficultyRating() >= 6)
							{
								achievementsToAward.Add(Achievement_WinMediumDifficulty);

								if (game.GetDifficultyRating() >= 8)
								{
									achievementsToAward.Add(Achievement_WinHighDifficulty);

									if (game.GetDifficultyRating() >= 17)
									{
										achievementsToAward.Add(Achievement_WinSuperDifficulty);
									}
								}
							}
						}

						// report core game wins
						foreach (SpiritController spirit in game.SpiritControllers)
						{
							// Only core-game spirits count toward WinCoreSpirits, but every spirit
							// gets its win stat.
							if (GameConstants.CoreGameSpiritIdentifiers.Contains(spirit.Identifier))
							{
								SocialHelper.ReportHashsetProgress(Achievement_WinCoreSpirits, spirit.Identifier, 8, 2);
							}

							// Record the win as a stat for this spirit
							string win = Stat_Wins_Prefix + spirit.Identifier;
							statsToIncrement.Add(win);
						}

						// report core game adversary wins
						string adversary = game.AdversaryController?.Identifier;
						if (adversary != null)
						{
							if (GameConstants.CoreGameAdversaryIdentifiers.Contains(adversary))
							{
								SocialHelper.ReportHashsetProgress(Achievement_WinCoreAdversaries, adversary, 3, 1);

								// WinCoreAdversariesMax additionally requires the adversary to be
								// at GameConstants.MaxAdversaryLevel.
								if (game.AdversaryController.Level == GameConstants.MaxAdversaryLevel)
								{
									SocialHelper.ReportHashsetProgress(Achievement_WinCoreAdversariesMax, adversary, 3, 1);
								}
							}

							string win = Stat_Wins_Prefix + adversary;
							statsToIncrement.Add(win);
						}

						// report core game scenario wins
						string scenario = game.ScenarioController?.Identifier;
						if (scenario != null)
						{
							if (GameConstants.CoreGameScenarioIdentifiers.Contains(scenario))
							{
								SocialHelper.ReportHashsetProgress(Achievement_WinCoreScenarios, scenario, 4, 1);
							}

							string win = Stat_Wins_Prefix + scenario;
							statsToIncrement.Add(win);
						}
					}
				}
				else if (!game.UsingReducedDifficulty)
				{
					foreach (SpiritController spirit in game.SpiritControllers)
					{
						// Record the loss as a stat for this spirit
						string loss = Stat_Losses_Prefix + spirit.Identifier;
						statsToIncrement.Add(loss);
					}

					string adversary = game.AdversaryController?.Identifier;
					if (adversary != null)
					{
						// Record the loss as a stat too
						string loss = Stat_Losses_Prefix + adversary;
						statsToIncrement.Add(loss);
					}

					string scenario = game.ScenarioController?.Identifier;
					if (scenario != null)
					{
						// Record the loss as a stat too
						string loss = Stat_Losses_Prefix + scenario;
						statsToIncrement.Add(loss);
					}
				}
			}

			// Achievements are sent only when authenticated. The stats below are incremented
			// either way, and the hashset progress above was already reported without this check.
			if (SocialHelper.IsAuthenticated())
			{
				foreach (string achievement in achievementsToAward)
				{
					SocialHelper.AwardAchievement(achievement);
				}
			}

			foreach (string statTitle in statsToIncrement)
			{
				SocialHelper.IncrementStat(statTitle, 1);
			}

			// The Check methods in this class never call SaveStats themselves.
			SocialHelper.SaveStats();
		}

		/// <summary>
		/// Takes a spirit list rather than an action and runs no skip check. A spirit is reported
		/// only if it is in AvailableProgressionSpirits and has power progression turned off, keyed
		/// by its identifier.
		/// </summary>
		public static void CheckForDisabledProgression(IEnumerable<SpiritController> spirits)
		{
			foreach (SpiritController spirit in spirits.Where(s => GameConstants.AvailableProgressionSpirits.Contains(s.Identifier) && !s.SpiritUsesPowerProgression))
			{
				SocialHelper.ReportHashsetProgress(SISocialHelper.Achievement_DisableProgression, spirit.Identifier, 4, 1);
			}
		}

		/// <summary>
		/// Only successful actions add to the stats.
		/// </summary>
		public static void CheckDealDamageAction(DealDamageAction action)
		{
			if (ShouldSkipAchievementsAndStats(action.GameController))
			{
				return;
			}

			if (action.IsSuccessful)
			{
				if (action.DamageTargets.Any(dt => dt.IsLand))
				{
					// Land damage comes from the action's own total rather than from the
					// distribution.
					SocialHelper.IncrementStat(SISocialHelper.Stat_DamageTakenLand, action.GetAmountOfDamageDealtToLand());
				}

				if (action.DamageTargets.Any(dt => dt.IsIslandPiece && (dt as IslandPieceController).IsDahan))
				{
					// Dahan damage sums the distribution entries whose target is a Dahan piece.
					// With 2 and 1 on two Dahan and 3 on an invader, this adds 3.
					IEnumerable<DamageTargetController> dahanDamaged = action.DamageTargets.Where(dt => dt.IsIslandPiece && (dt as IslandPieceController).IsDahan);
					int dahanDamage = action.DamageDistribution.Where(kvp => dahanDamaged.Contains(kvp.Key)).Sum(kvp => kvp.Value);
					SocialHelper.IncrementStat(SISocialHelper.Stat_DamageTakenDahan, dahanDamage);
                }
				if (action.DamageTargets.Any(dt => dt.IsIslandPiece && (dt as IslandPieceController).IsInvader))
				{
					// The same sum restricted to invader pieces; in the example above it adds 3.
					IEnumerable<DamageTargetController> dahanDamaged = action.DamageTargets.Where(dt => dt.IsIslandPiece && (dt as IslandPieceController).IsInvader);
					int invaderDamage = action.DamageDistribution.Where(kvp => dahanDamaged.Contains(kvp.Key)).Sum(kvp => kvp.Value);
					SocialHelper.IncrementStat(SISocialHelper.Stat_DamageTakenInvaders, invaderDamage);
				}
			}
		}

		public static void CheckAdjustFearGeneratedAction(AdjustFearGeneratedAction action)
		{
			if (ShouldSkipAchievementsAndStats(action.GameController))
			{
				return;
			}

			// Zero or negative fear adjustments are ignored, so the counter only grows.
			if (action.IsSuccessful && action.AmountOfFearBeingGenerated > 0)
			{
				SocialHelper.IncrementStat(SISocialHelper.Stat_FearGenerated, action.AmountOfFearBeingGenerated);
			}
		}

		public static void CheckDestroyPiecesAction(DestroyPiecesAction action)
		{
			if (ShouldSkipAchievementsAndStats(action.GameController))
			{
				return;
			}
			if (action.IsSuccessful)
			{
				if (action.PiecesBeingDestroyed.Any(p => p.IsInvader))
				{
					// Adds one per destroyed invader piece.
					IEnumerable<PieceController> invadersDestroyed = action.PiecesBeingDestroyed.Where(p => p.IsInvader);
                    SocialHelper.IncrementStat(SISocialHelper.Stat_InvadersDestroyed, invadersDestroyed.Count());
				}
			}
		}

		public static void CheckUsePowerAction(UsePowerAction action)
		{
			if (ShouldSkipAchievementsAndStats(action.GameController))
			{
				return;
			}

			if (action.IsSuccessful)
			{
				SocialHelper.IncrementStat(SISocialHelper.Stat_PowersUsed, 1);
				// Progress is keyed by power identifier, which HasPowerBeenUsed later looks up.
				SocialHelper.ReportHashsetProgress(SISocialHelper.Achievement_UseAllPowers, action.PowerToUse.Identifier, 102, 17);
			}
		}

		public static void CheckAddBlightAction(AddBlightAction action)
		{
			if (ShouldSkipAchievementsAndStats(action.GameController))
			{
				return;
			}

			if (action.IsSuccessful)
			{
				SocialHelper.IncrementStat(SISocialHelper.Stat_BlightAdded, action.AmountOfBlight);
			}
		}

		public static void CheckRemoveBlightAction(RemoveBlightAction action)
		{
			if (ShouldSkipAchievementsAndStats(action.GameController))
			{
				return;
			}
			if (action.IsSuccessful)
			{
				SocialHelper.IncrementStat(SISocialHelper.Stat_BlightRemoved, action.AmountOfBlight);
			}
		}

		public static void CheckGainEnergyAction(GainEnergyAction action)
		{
			if (ShouldSkipAchievementsAndStats(action.GameController))
			{
				return;
			}
			if (action.IsSuccessful)
			{
				SocialHelper.IncrementStat(SISocialHelper.Stat_EnergyGained, action.AmountOfEnergy);
			}
		}

		public static void CheckChangeStateAction(ChangeStateAction action)
		{
			if (ShouldSkipAchievementsAndStats(action.GameController))
			{
				return;
			}

			// When leaving setup, check for met thresholds
			if (action.IsSuccessful)
			{
				// Leaving PlayerSetup is when elements gained during setup get their threshold
				// check, because CheckGainElementsAction defers the check during that state.
				if (action.FromStateController != null && action.FromStateController.IsStateType(StateType.PlayerSetup))
				{
                    foreach (SpiritController spirit in action.GameController.SpiritControllers)
                    {
                        CheckForMetElementalThresholds(action.GameController, spirit);
                    }
                }
			}
		}

		public static void CheckGainElementsAction(GainElementsAction action)
		{
			if (ShouldSkipAchievementsAndStats(action.GameController))
			{
				return;
			}
			if (action.IsSuccessful)
			{
				foreach (ElementType elementToGain in action.ElementsToGain)
				{
					// Each gained element adds 1 to its own stat, so gaining the same element
					// twice adds 2.
					SocialHelper.IncrementStat(elementToGain + Stat_ElementGained_Suffix, 1);
				}

				// During setup thresholds are checked once setup is left
				if (!action.IsCurrentState(StateType.PlayerSetup))
				{
					CheckForMetElementalThresholds(action.GameController, action.SpiritGainingElements);
				}
			}
		}

		/// <summary>
		/// Checks the spirit's in-play card powers plus its innate powers. Union drops duplicates,
		/// so a power found in both is checked once.
		/// </summary>
		private static void CheckForMetElementalThresholds(GameController gameController, SpiritController spirit)
		{
			List<PowerController> innate = spirit.InnatePowerControllers;
			foreach (PowerController power in spirit.PlayArea.PowerCardControllers.Select(pc => pc.PowerController).Union(innate).ToList())
			{
				// The loop counts over all options, null ones included, so i stays equal to each
				// option's position. HasThresholdBeenReached rebuilds that position with IndexOf.
				for (int i = 0; i < power.PowerElementOptions.Count(); i++)
				{
					PowerElementOption option = power.PowerElementOptions.ElementAt(i);
					if (option != null && gameController.DoesSpiritMeetThreshold(spirit, option, null))
					{
						// Concatenates identifier and index, so option 2 of power Abc gives Abc2.
						string powerOptionKey = power.Identifier + i;
						SocialHelper.ReportHashsetProgress(SISocialHelper.Achievement_ReachAllThresholds, powerOptionKey, 64, 16);
					}
				}
			}
		}

		/// <summary>
		/// Works from the saved Game model rather than a controller and uses the default skip
		/// check, so reduced-difficulty games record nothing. Each spirit, the adversary and the
		/// scenario get one loss.
		/// </summary>
		public static void RecordAbandonedGame(Game game)
		{
			if (ShouldSkipAchievementsAndStats(null, game))
			{
				return;
			}

			foreach (Spirit spirit in game.Spirits)
			{
				SocialHelper.IncrementStat(Stat_Losses_Prefix + spirit.Identifier, 1);
			}

			string adversary = game.Adversary?.Identifier;
			if (adversary != null)
			{
				SocialHelper.IncrementStat(Stat_Losses_Prefix + adversary, 1);
			}

			string scenario = game.Scenario?.Identifier;
			if (scenario != null)
			{
				SocialHelper.IncrementStat(Stat_Losses_Prefix + scenario, 1);
			}
		}

		public static void RecordMainMenuButtonClicked(MainMenuButton button)
		{
			// The button title is the hashset entry.
			SocialHelper.ReportHashsetProgress(SISocialHelper.Achievement_MainMenuNoText, button.Title, SISocialHelper.MainMenuButtonCount, SISocialHelper.MainMenuButtonCount);
		}

		public static bool HasPowerBeenUsed(PowerController power)
		{
			string identifier = power.Identifier;
			string progressKey = SISocialHelper.Achievement_UseAllPowers;
			// Reads the same hashset that CheckUsePowerAction fills.
			return progressKey != null && SocialHelper.GetProgressHashset(progressKey).Contains(identifier);
		}

		public static bool HasThresholdBeenReached(PowerController power, PowerElementOption option)
		{
			// Rebuilds the key that CheckForMetElementalThresholds stores, identifier plus option
			// position, so both depend on the same option ordering.
			string identifier = power.Identifier + power.PowerElementOptions.IndexOf(option);
			string progressKey = SISocialHelper.Achievement_ReachAllThresholds;
			return progressKey != null && SocialHelper.GetProgressHashset(progressKey).Contains(identifier);
		}
	}
}
