/*
 * Holds one tutorial step's entry requirements, read from a JSON object, and tests them against
 * the live game. The constructor sets only the properties whose keys are present, and leaves the
 * rest null so that IsApplicable skips them. IsApplicable starts from whether the initial flag
 * matches the caller's first argument. It then ANDs in each configured check against the first
 * spirit controller and against island-wide counts. The checks never short-circuit, so every
 * configured comparison runs and logs even after an earlier one has failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
	public class TutorialCondition
	{
		/// <summary>
		/// Stays false when the "initial" key is absent, so such a condition only passes when
		/// IsApplicable is called with first set to false.
		/// </summary>
		public bool IsInitial { get; private set; }

		public int? Energy { get; private set; }
		public int? HandCount { get; private set; }
		public int? PlayedCount { get; private set; }
		public int? PresenceOnIsland { get; private set; }
		public int? DahanOnIsland { get; private set; }
		public int? BlightOnIsland { get; private set; }
		public int? InvadersOnIsland { get; private set; }
		public string Activation { get; private set; }
		public string NoActivation { get; private set; }
		public IEnumerable<string> PowersUsed { get; private set; }

		public Dictionary<ElementType, int> Elements { get; private set; }

		public int? FearGenerated { get; private set; }
		public int? DefenseOnIsland { get; private set; }

		public string UsedInterface { get; private set; }

		/// <summary>
		/// Each key is read only if present; every numeric value is cast to int, so a fractional
		/// JSON number such as 2.7 becomes 2.
		/// </summary>
		public TutorialCondition(JSONObject jsonObject)
		{
			if (jsonObject.ContainsKey("initial"))
			{
				IsInitial = jsonObject.GetBoolean("initial");
			}

			if (jsonObject.ContainsKey("energy"))
			{
				Energy = (int)jsonObject.GetNumber("energy");
			}
			if (jsonObject.ContainsKey("handCount"))
			{
				HandCount = (int)jsonObject.GetNumber("handCount");
			}
			if (jsonObject.ContainsKey("playedCount"))
			{
				PlayedCount = (int)jsonObject.GetNumber("playedCount");
			}
			if (jsonObject.ContainsKey("presenceOnIsland"))
			{
				PresenceOnIsland = (int)jsonObject.GetNumber("presenceOnIsland");
			}
			if (jsonObject.ContainsKey("dahanOnIsland"))
			{
				DahanOnIsland = (int)jsonObject.GetNumber("dahanOnIsland");
			}
			if (jsonObject.ContainsKey("blightOnIsland"))
			{
				BlightOnIsland = (int)jsonObject.GetNumber("blightOnIsland");
			}
			if (jsonObject.ContainsKey("invadersOnIsland"))
			{
				InvadersOnIsland = (int)jsonObject.GetNumber("invadersOnIsland");
			}
			if (jsonObject.ContainsKey("activation"))
			{
				Activation = jsonObject.GetString("activation");
			}
			if (jsonObject.ContainsKey("noActivation"))
			{
				NoActivation = jsonObject.GetString("noActivation");
			}

			if (jsonObject.ContainsKey("powersUsed"))
			{
				JSONArray strings = jsonObject.GetArray("powersUsed");
				// Materialized into a list once, so IsApplicable can enumerate it on every call
				// without going back to the JSON array.
				PowersUsed = strings
					.Select(a => a.Str)
					.ToList();
			}

			if (jsonObject.ContainsKey("elements"))
			{
				JSONObject elements = jsonObject.GetObject("elements");
				Elements = new Dictionary<ElementType, int>();
				foreach(var pair in elements)
				{
					// Enum.Parse is case-sensitive and throws if the JSON key does not name an
					// ElementType member.
					var element = (ElementType)Enum.Parse(typeof(ElementType), pair.Key);
					Elements[element] = (int)pair.Value.Number;
				}
			}

			if (jsonObject.ContainsKey("fearGenerated"))
			{
				FearGenerated = (int)jsonObject.GetNumber("fearGenerated");
			}
			if (jsonObject.ContainsKey("defenseOnIsland"))
			{
				DefenseOnIsland = (int)jsonObject.GetNumber("defenseOnIsland");
			}

			if (jsonObject.ContainsKey("usedInterface"))
			{
				UsedInterface = jsonObject.GetString("usedInterface");
			}
		}

		/// <summary>
		/// Returns true only if the initial flag matches first and every configured requirement
		/// equals the current game value exactly. For example, IsInitial false with first true
		/// yields false whatever the other checks give.
		/// </summary>
		public bool IsApplicable(GameController gc, bool first)
		{
			bool result = first == IsInitial;
			if (gc != null)
			{
				// This is very tied to the demo, even pressuring us to use the first spirit.
				SpiritController sc = gc.SpiritControllers.First();

				// If it contains any energy check then enforce it.
				if (Energy.HasValue)
				{
					result &= sc.Energy == Energy.Value;
				}
				if (HandCount.HasValue)
				{
					result &= sc.Hand.NumberOfCards == HandCount.Value;
				}
				if (PlayedCount.HasValue)
				{
					result &= sc.PlayArea.NumberOfCards == PlayedCount.Value;
				}
				if (PresenceOnIsland.HasValue)
				{
					result &= sc.PresenceOnIsland.Count() == PresenceOnIsland.Value;
				}

				if (DahanOnIsland.HasValue)
				{
					// Counts Dahan pieces across the whole island, not per land, so the required
					// value is a global total.
					int amountOfDahan = gc.PieceControllers.Where(p => p.IsOnIsland && p.IsDahan).Count();
					result &= amountOfDahan == DahanOnIsland.Value;
				}
				if (BlightOnIsland.HasValue)
				{
					int amountOfBlight = gc.PieceControllers.Where(p => p.IsOnIsland && p.IsBlight).Count();
					result &= amountOfBlight == BlightOnIsland.Value;
				}
				if (InvadersOnIsland.HasValue)
				{
					int amountOfInvaders = gc.PieceControllers.Where(p => p.IsOnIsland && p.IsInvader).Count();
					result &= amountOfInvaders == InvadersOnIsland.Value;
                    Debug.Log($"Amount of invaders on island: wanted={InvadersOnIsland} actual={amountOfInvaders}");
				}

				if (!string.IsNullOrEmpty(Activation))
				{
					// This is a substring match: an Activation of "Grow" is satisfied by any
					// identifier containing "Grow". Activations with a null Identifier never
					// match.
					bool hasActivation = gc.Activations.Any(a => a.Identifier?.Contains(Activation) == true);
					result &= hasActivation;
					Debug.Log($"Has activation: wanted={Activation} actual={gc.Activations.Select(a => a.Identifier).ToRecursiveString(", ")}");
				}
				if (!string.IsNullOrEmpty(NoActivation))
				{
					// Passes only if no current activation identifier contains the NoActivation
					// text.
					bool lacksActivation = !gc.Activations.Any(a => a.Identifier?.Contains(NoActivation) == true);
					result &= lacksActivation;
					Debug.Log($"No activation: wanted={NoActivation} actual={gc.Activations.Select(a => a.Identifier).ToRecursiveString(", ")}");
				}

				if (PowersUsed != null && PowersUsed.Any())
				{
					foreach(string power in PowersUsed)
					{
						// A power name that cannot be resolved is only logged; it neither passes
						// nor fails the condition.
						var pc = gc.FindPowerController(power);
						if (pc != null)
						{
							// The null second argument is passed as-is to the turn check.
							bool powerUsed = gc.HasPowerBeenUsedThisTurn(pc, null);
							result &= powerUsed;
							Debug.Log($"Power used: wanted={power} actual={powerUsed}");
						}
						else
						{
							Debug.LogWarning("Power not found: " + power);
						}
					}
				}

				if (Elements != null)
				{
					foreach(var pair in Elements)
					{
						int wantedValue = pair.Value;
						// Only the elements listed in the JSON are compared; any other element the
						// spirit holds is not checked.
						int actualValue = sc.Elements[pair.Key];

						result &= wantedValue == actualValue;
					}
				}

				if (FearGenerated.HasValue)
				{
					result &= gc.FearGenerated == FearGenerated.Value;
				}

				if (DefenseOnIsland.HasValue)
				{
					// Sums DefenseValue over every land of every island board, so the target is an
					// island-wide total.
					int defense = gc.IslandBoardControllers.Values.SelectMany(i => i.LandControllers)
														.Sum(l => l.DefenseValue);
					result &= defense == DefenseOnIsland.Value;
					Debug.Log($"Amount of defense on island: wanted={DefenseOnIsland} actual={defense}");
				}
			}
			else
			{
				// Without a game controller, only the initial-flag match and the interface check
				// can affect the result.
				Debug.LogWarning("IsApplicable game controller is null");
			}

			if (!string.IsNullOrEmpty(UsedInterface))
			{
				// This is an assignment, not an AND, so when usedInterface is set, the result is
				// decided by the interface check alone and every earlier check is discarded.
				result = TutorialManager.HasInterfaceBeenUsed(UsedInterface);
			}

            Debug.Log("IsApplicable result: " + result);
			return result;
		}
	}
}
