using System;
using System.Linq;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
	/// <summary>
	/// Chooses which music stems play for the current game phase and, at each switch point in the
	/// track, which spirit's lead plays. Times in SwitchPoints are seconds of audio time.
	/// </summary>
	public class MusicSwitchPoints : MonoBehaviour
	{
		public int StartMusicAtSwitchPoint;

		public float[] SwitchPoints;
		public float NextSwitchPoint;
		public int SwitchPointIndex;

		// Used to make sure NextSwitchPoint is updated when the music time is lower than it should be (this indicates a loop happened).
		private float _previousTime = 0;

		private IEnumerable<string> _spiritIdentifiers;

		public string Lead;
		public string Support;
		public string BedInvaders;
		public string BedIsland;

		public bool UseSwitchPoints;
		public SwitchPolicy LeadSwitchPolicy;
		
		public bool PlayLead;
		public bool PlaySupport;
		public bool PlayInvaders;
		public bool PlayIsland;
		
		public string CurrentLeadSpirit;
		public string CurrentSupportSpirit;
		private List<SpiritActivity> SpiritActivity;

		public MusicConfiguration Configuration = MusicConfiguration.Other;


		private System.Random _random;


		public TextMeshProUGUI DebugText;
		public bool ShowDebug = false;


		void Start()
		{
			SwitchPointIndex = 0;
			// With an empty SwitchPoints array this is 0, which Update treats as a point that
			// triggers at once but never switches the lead.
			NextSwitchPoint = SwitchPoints.FirstOrDefault();


			SpiritActivity = new List<SpiritActivity>();

			// Used in case of something going wrong with music playback.
			Lead = "Lead-Spirits";
			Support = "Support-Spirits";
			BedInvaders = "Bed-Invaders";
			BedIsland = "Bed-Island";
			PlayIsland = true;
			
			_random = new System.Random();
		}

		void Update()
		{
			// SpiritActivity is null until Start runs; SetSpirits must also have been called
			// before a switch, since _spiritIdentifiers is used unchecked below.
			if(UseSwitchPoints && LeadSwitchPolicy != SwitchPolicy.NeverSwitch && MusicHelper.IsPlayingMusic() && SpiritActivity != null)
			{
				var audioTime = MusicHelper.GetAudioTime();

				// Skip the switch logic if we don't have an audio time (can happen during the first frame, as the audio hasn't started yet).
				if (audioTime.HasValue)
				{
					// Audio time going backwards means the track looped, so the switch points
					// start over from the first one.
					if (audioTime.Value < _previousTime)
					{
						SwitchPointIndex = 0;
						NextSwitchPoint = SwitchPoints.FirstOrDefault();
					}

					// Fires one second early, so a switch due at 30.0 triggers once the audio
					// reaches 29.0. A value of -1 means every point in this pass has been used.
					if (NextSwitchPoint >= 0 && audioTime.Value >= NextSwitchPoint - 1)
					{
						// A switch point at 0 only advances the index. In spirit phase the lead
						// follows activity instead, through UpdateMusic.
						if (NextSwitchPoint > 0 && Configuration != MusicConfiguration.SpiritPhase)
						{
							string switchToSpirit = CurrentLeadSpirit;

							if (LeadSwitchPolicy == SwitchPolicy.AlwaysSwitch)
							{
								// Switch to the next spirit automatically.
								int currentIndex = _spiritIdentifiers.IndexOf(CurrentLeadSpirit).Value;
								// Wraps round, so with three spirits the lead after index 2 goes
								// back to index 0.
								int nextIndex = (currentIndex + 1) % _spiritIdentifiers.Count();
								switchToSpirit = _spiritIdentifiers.ElementAt(nextIndex);
							}
							else if (LeadSwitchPolicy == SwitchPolicy.SpiritActivity && SpiritActivity.Any())
							{
								// Pick the spirit with the most island effects.
								switchToSpirit = GetMostActiveSpirit();
							}
							
							CurrentLeadSpirit = switchToSpirit;
							SetLeadSpirit(switchToSpirit);
							UpdateMusic();
						}

						// Now we need to go to the next switch point.
						SwitchPointIndex++;
						if (SwitchPointIndex < SwitchPoints.Count())
						{
							NextSwitchPoint = SwitchPoints[SwitchPointIndex];
						}
						else
						{
							// After the last switch point nothing more triggers until a loop
							// resets the index, and the support spirit moves on once per pass.
							NextSwitchPoint = -1;
							// Automatically change support to the next spirit.
							int currentIndex = _spiritIdentifiers.IndexOf(CurrentSupportSpirit).Value;
							int nextIndex = (currentIndex + 1) % _spiritIdentifiers.Count();
							string switchToSpirit = _spiritIdentifiers.ElementAt(nextIndex);
							SetSupportSpirit(switchToSpirit);
						}
					}

					// Stored only when a time is available, so a frame without audio time cannot
					// look like a loop.
					_previousTime = (float)audioTime;
				}
			}

			if (ShowDebug)
			{
				string text = "";
				// ShowDebug before Start has run would find SpiritActivity still null.
				foreach (var activity in SpiritActivity)
				{
					text += string.Format("{0}: {1}\n", activity.spiritIdentifier, activity.activityLevel);
				}
				DebugText.text = text;
			}

			if (ShowDebug != DebugText.gameObject.activeSelf)
			{
				DebugText.gameObject.SetActive(ShowDebug);
			}
		}

		/// <summary>
		/// Gives every spirit an activity level of zero. The first spirit becomes the lead and the
		/// last the support, so with one spirit it is both. An empty sequence throws at First().
		/// </summary>
		public void SetSpirits(IEnumerable<string> spiritIdentifiers)
		{
			SpiritActivity = new List<SpiritActivity>();
			_spiritIdentifiers = spiritIdentifiers;
			
			// Count and ElementAt enumerate the sequence again on every pass, so a lazy sequence
			// is evaluated more than once.
			for (int i = 0; i < spiritIdentifiers.Count(); i++)
			{
				var identifier = spiritIdentifiers.ElementAt(i);
				SpiritActivity.Add(new SpiritActivity(identifier));
			}

			// Configure the initial spirit manually.
			SetLeadSpirit(_spiritIdentifiers.First());

			SetSupportSpirit(_spiritIdentifiers.Last());
		}

		public void SetLeadSpirit(string spiritIdentifier)
		{
			// Null clears the lead, and UpdateMusic then leaves the lead stem out.
			if (spiritIdentifier != null)
			{
				CurrentLeadSpirit = spiritIdentifier;
				var identifier = "Lead-" + spiritIdentifier;
				Lead = GetTemporaryLeadReplacements(identifier);
			}
			else
			{
				Lead = null;
			}
		}

		/// <summary>
		/// Falls back to the shared support cue when this spirit has no cue of its own.
		/// </summary>
		public void SetSupportSpirit(string spiritIdentifier)
		{
			CurrentSupportSpirit = spiritIdentifier;
			var identifier = "Support-" + spiritIdentifier;
			Support = GetTemporarySupportReplacements(identifier);
		}


		/// <summary>
		/// Returns a different lead cue if the specified spirit doesn't
		/// have its own lead cue.
		/// </summary>
		/// <param name="supportIdentifier"></param>
		/// <returns></returns>
		private string GetTemporaryLeadReplacements(string supportIdentifier)
		{
			// Return the normally expected music identifier if this particular
			// spirit has been composed.
			if (GameConstants.MusicLeadIdentifiers.Contains(supportIdentifier))
			{
				return supportIdentifier;
			}
			
			// If there is no music, return a safe default.
			return "Lead-Spirits";
		}


		/// <summary>
		/// Returns a different support cue if the specified spirit doesn't
		/// have its own support cue.
		/// </summary>
		/// <param name="supportIdentifier"></param>
		/// <returns></returns>
		private string GetTemporarySupportReplacements(string supportIdentifier)
		{
			// Return the normally expected music identifier if this particular
			// spirit has been composed.
			if (GameConstants.MusicSupportIdentifiers.Contains(supportIdentifier))
			{
				return supportIdentifier;
			}

			// If there is no music, return a safe default.
			return "Support-Spirits";
		}

		public void HandleActivations(IEnumerable<Activation> activations)
		{
			foreach(var activation in activations)
			{
				HandleActivation(activation);
			}
		}

		public void HandleActivation(Activation activation)
		{
			var activityValue = GetActivationSpiritActivityValue(activation);
			if (activityValue > 0)
			{
				// Every non-null decision maker gets the full amount, so a shared activation
				// counts once for each spirit.
				IncreaseSpiritActivity(activation.DecisionMakers.Where((m) => m != null).Select((m) => m.Identifier), activityValue);
			}
		}

		public void HandleDeactivation(Activation activation)
		{
			var activityValue = GetActivationSpiritActivityValue(activation);
			if (activityValue > 0)
			{
				DecreaseSpiritActivity(activation.DecisionMakers.Where((m) => m != null).Select((m) => m.Identifier), activityValue);
			}
		}

		/// <summary>
		/// Assigns a number to the affect an activation has on spirit activity
		/// levels. This may be a "multiplier" in the future, or there might
		/// be a different way to assign a number.
		/// </summary>
		/// <param name="activation"></param>
		/// <returns></returns>
		private int GetActivationSpiritActivityValue(Activation activation)
		{
			// This logic essentially completely ignores activations that don't affect the island, and sets each exclusive or inclusive island activation at "100" or "1"
			int value = 0;
			
			if (activation.DoesAffectIsland)
			{
				// An exclusive island effect weighs 100 times an inclusive one, so one exclusive
				// activation outranks 99 inclusive ones.
				value = activation.IsExclusive ? 100 : 1;
			}

			return value;
		}

		private void IncreaseSpiritActivity(string spiritIdentifier, int amount)
		{
			if (SpiritActivity.Any() && amount > 0)
			{
				// Throws if the identifier was not passed to SetSpirits.
				SpiritActivity.Where((a) => a.spiritIdentifier == spiritIdentifier).First().AdjustActivityLevel(amount);
				
				if (Configuration == MusicConfiguration.SpiritPhase)
				{
					UpdateMusic();
				}
			}
		}

		/// <summary>
		/// Updates the lead spirit music to whatever spirit has the most
		/// activity. Doesn't do anything if music is not in spirit phase.
		/// </summary>
		private void UpdateLeadIfInSpiritPhase()
		{
			if (Configuration == MusicConfiguration.SpiritPhase)
			{
				var mostActiveSpirit = GetMostActiveSpirit();
				// With no activity at all there is no lead spirit, so only the support and bed
				// play.
				if (GetSpiritActivityLevel(mostActiveSpirit) == 0)
				{
					mostActiveSpirit = null;
				}
				
				SetLeadSpirit(mostActiveSpirit);
			}
		}

		public string GetMostActiveSpirit()
		{
			// Throws when SpiritActivity is empty, so the check below never sees an empty list.
			var maxActivity = SpiritActivity.OrderByDescending((a) => a.activityLevel).Select((a) => a.activityLevel).First();

			var mostActiveSpirits = SpiritActivity.Where((a) => a.activityLevel == maxActivity);
			
			// It shouldn't happen normally, but return the original if there's
			// an issue enumerating the spirit activities.
			if (!mostActiveSpirits.Any())
			{
				return CurrentLeadSpirit;
			}
			
			// Ties are broken at random, so equal spirits can swap the lead on each update.
			return mostActiveSpirits.TakeRandom(1, _random).First().spiritIdentifier;
		}

		public int GetSpiritActivityLevel(string spiritIdentifier)
		{
			var activity = SpiritActivity.Where((a) => a.spiritIdentifier == spiritIdentifier).FirstOrDefault();
			if (activity != null)
			{
				return activity.activityLevel;
			}

			return 0;
		}

		private void IncreaseSpiritActivity(IEnumerable<string> spiritIdentifiers, int amount)
		{
			foreach(var identifier in spiritIdentifiers)
			{
				IncreaseSpiritActivity(identifier, amount);
			}
		}

		private void DecreaseSpiritActivity(string spiritIdentifier, int amount)
		{
			if (SpiritActivity.Any() && amount > 0)
			{
				// Subtracts the same amount the matching activation added, so a deactivation
				// undoes its activation.
				SpiritActivity.Where((a) => a.spiritIdentifier == spiritIdentifier).First().AdjustActivityLevel(-amount);
				
				if (Configuration == MusicConfiguration.SpiritPhase)
				{
					UpdateMusic();
				}
			}
		}

		public void DecreaseSpiritActivity(IEnumerable<string> spiritIdentifiers, int amount)
		{
			foreach(var identifier in spiritIdentifiers)
			{
				DecreaseSpiritActivity(identifier, amount);
			}
		}

		public void ResetSpiritActivity()
		{
			if (SpiritActivity.Any())
			{
				// Adjusting by the negative of the current level sets each spirit back to zero.
				foreach(string spiritIdentifier in SpiritActivity.Select((a) => a.spiritIdentifier))
				{
					var activity = SpiritActivity.Where((a) => a.spiritIdentifier == spiritIdentifier).First();
					activity.AdjustActivityLevel(-activity.activityLevel);
				}
				
				UpdateLeadIfInSpiritPhase();
			}

			if (ShowDebug)
			{
				DebugText.text = "";
			}
		}


        /// <summary>
        /// The order of the checks sets the priority: game over, then invader states, then spirit
        /// phase, and everything else counts as spirits acting. A null controller is treated like
        /// game over.
        /// </summary>
        public void ConfigureForState(StateController stateController)
        {
            if (stateController != null)
            {
                if (stateController.StateType == StateType.None)
                {
                    ConfigureForOtherSituation();
                }
                else if (stateController.IsInvaderState)
                {
                    ConfigureForInvaders();
                }
                else if (stateController.PhaseType == Engine.PhaseType.Spirit)
                {
                    ConfigureForSpiritPhase();
                }
                else
                {
                    ConfigureForSpiritsActing();
                }
            }
            else
            {
                ConfigureForOtherSituation();
            }
        }

		public void ConfigureForTutorial()
		{
			if (Configuration != MusicConfiguration.Tutorial)
			{
				Configuration = MusicConfiguration.Tutorial;

				PlayLead = false;
				PlaySupport = false;
				PlayInvaders = false;
				PlayIsland = true;

				UpdateMusic();
			}
		}

		public void ConfigureForSpiritPhase()
		{
			if (Configuration != MusicConfiguration.SpiritPhase)
			{
				Configuration = MusicConfiguration.SpiritPhase;

				PlayLead = true;
				PlaySupport = true;
				PlayInvaders = false;
				PlayIsland = true;

				UpdateMusic();
			}
		}

		public void ConfigureForSpiritsActing()
		{
			if (Configuration != MusicConfiguration.SpiritsActing)
			{
				Configuration = MusicConfiguration.SpiritsActing;

				PlayLead = true;
				PlaySupport = true;
				PlayInvaders = false;
				PlayIsland = true;

				// Applies the lead cue again for the current spirit, since spirit phase may have
				// set the lead to another spirit or to null.
				SetLeadSpirit(CurrentLeadSpirit);

				UpdateMusic();
			}
		}

		public void ConfigureForInvaders()
		{
			if (Configuration != MusicConfiguration.Invaders)
			{
				Configuration = MusicConfiguration.Invaders;

				PlayLead = false;
				PlaySupport = false;
				PlayInvaders = true;
				PlayIsland = true;

				UpdateMusic();
			}
		}

		public void ConfigureForOtherSituation()
		{
			if (Configuration != MusicConfiguration.Other)
			{
				Configuration = MusicConfiguration.Other;

				PlayLead = false;
				PlaySupport = false;
				PlayInvaders = false;
				PlayIsland = true;

				UpdateMusic();
			}
		}

		public void UpdateMusic()
		{
			
			var stemCues = new List<string>();

			// Must come before the cue list is built, so that in spirit phase Lead already names
			// the most active spirit.
			UpdateLeadIfInSpiritPhase();

			if (Lead != null && PlayLead)
			{
				stemCues.Add(Lead);
			}

			if (Support != null && PlaySupport)
			{
				stemCues.Add(Support);
			}

			if (BedInvaders != null && PlayInvaders)
			{
				stemCues.Add(BedInvaders);
			}

			if (BedIsland != null && PlayIsland)
			{
				stemCues.Add(BedIsland);
			}

			float time = 0;
			// Music that is not yet playing starts at the chosen switch point; if it is already
			// playing, time stays 0.
			if (!MusicHelper.IsPlayingMusic())
			{
				// Throws if StartMusicAtSwitchPoint is outside SwitchPoints.
				time = SwitchPoints.ElementAt(StartMusicAtSwitchPoint);
				SwitchPointIndex = StartMusicAtSwitchPoint;
			}

			MusicHelper.EnsureStemsPlaying(stemCues, time);
		}

		public void ConfigureForGameOver(GameOverAction gameOver)
		{
			if (Configuration != MusicConfiguration.GameOver)
			{
				Configuration = MusicConfiguration.GameOver;

				PlayLead = false;
				PlaySupport = false;
				PlayInvaders = false;
				PlayIsland = false;

				// Stops the switch logic in Update, so no stems are switched over the game-over
				// cue.
				UseSwitchPoints = false;

				UpdateMusic();

				MusicHelper.EnsureMusicIsPlaying(gameOver.IsVictory ? "EndGame-Victory" : "EndGame-Defeat", false, null);
			}
		}



		public enum MusicConfiguration
		{
			Other,
			Invaders,
			SpiritPhase,
			SpiritsActing,
			GameOver,
			Tutorial,
		}

		// Determines how lead spirit music is switched based on music time.
		public enum SwitchPolicy
		{
			AlwaysSwitch,
			SpiritActivity,
			NeverSwitch,
		}
	}
}
