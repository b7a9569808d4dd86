/*
 * Controls music in the AudioController's Music category in two ways: EnsureMusicIsPlaying
 * switches a single track, while the stem methods treat several clips playing together as layers.
 * Each stem change builds the wanted set of clip IDs from what is playing now and hands it to
 * EnsureStemsPlaying. That method fades out clips that aren't wanted, leaves wanted ones running,
 * and starts the rest at a playing clip's time so the layers stay aligned.
 */
using UnityEngine;
using ClockStone;
using Handelabra;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;

public class MusicHelper : AudioHelper
{
	/// <summary>
	/// Check whether the given music is playing and optionally can switch to it in sync if it's out of sync.
	/// </summary>
	public static bool EnsureMusicIsPlaying(string musicID, bool switchAtSameTimeIndex = false, string playAfter = null)
	{
		CreateAudioControllerIfNecessary();

		var allGood = true;

		var currentMusic = AudioController.GetCurrentMusic();
		var musicPitch = 1.0f;
		var fadeOutTime = 0.0f;
		var timeIndex = 0.0f;
		var shouldPlayMusic = true;

		if (currentMusic != null)
		{
			// The same ID is left running rather than restarted; only a queued playAfter can still
			// be added below.
			if (currentMusic.audioID == musicID)
			{
				Debug.Log("Music " + musicID + " is already playing");
				shouldPlayMusic = false;
			}
			else
			{
				if (switchAtSameTimeIndex)
				{
					timeIndex = currentMusic.audioTime;
				}
				else
				{
					AudioController.StopCategory("Music", 2.0f);
					fadeOutTime = 2.0f;
				}
			}
		}
		else
		{
			Debug.Log("No music was playing!");
		}

		if (shouldPlayMusic)
		{
			Debug.Log("Playing music " + musicID);
			currentMusic = AudioController.PlayMusic(musicID, musicPitch, fadeOutTime, timeIndex);

			if (currentMusic == null)
			{
				allGood = false;
			}
		}

		// Runs whether the music was just started or was already playing.
		if (currentMusic != null && playAfter != null)
		{
			AudioController.PlayAfter(playAfter, currentMusic, 0.19);
		}

		// False only when PlayMusic returned null for a new track.
		return allGood;
	}

	public static bool IsPlayingMusic()
	{
		var currentMusic = AudioController.GetPlayingAudioObjectsInCategory("Music");

		if (currentMusic.Any()) { return true; }

		return false;
	}

	public static float? GetAudioTime()
	{
		var currentStems = AudioController.GetPlayingAudioObjectsInCategory("Music");

		if (currentStems.Any())
		{
			return currentStems.First().audioTime;
		}

		return null;
	}

	public static bool SwapStems(Func<string, bool> oldStemCriteria, IEnumerable<string> newStems)
	{
		var currentStems = AudioController.GetPlayingAudioObjectsInCategory("Music").Select(a => a.audioID).ToList();

		var stemsToRemove = currentStems.Where(oldStemCriteria).ToList();
		foreach (var stemToRemove in stemsToRemove)
		{
			currentStems.Remove(stemToRemove);
		}

		currentStems.AddRange(newStems);

		// The list is the complete wanted set, so EnsureStemsPlaying fades out every playing stem
		// that matched the criteria.
		return EnsureStemsPlaying(currentStems);
	}

	public static bool SwapStems(Func<string, bool> oldStemCriteria, string newStem)
	{
		return SwapStems(oldStemCriteria, newStem.ToEnumerable());
	}

	public static bool StartStem(string stem)
	{
		// get currently playing stems
		var currentStems = AudioController.GetPlayingAudioObjectsInCategory("Music").Select(a => a.audioID).ToList();

		// add the new stem
		if(!currentStems.Contains(stem))
		{
			currentStems.Add(stem);
		}

		return EnsureStemsPlaying(currentStems);
	}

	public static bool StopStems(Func<string, bool> stemCriteria)
	{
		// Passes only the stems that don't match, so EnsureStemsPlaying fades out the matching
		// ones.
		return EnsureStemsPlaying(AudioController.GetPlayingAudioObjectsInCategory("Music").Select(a => a.audioID).Where(s => !stemCriteria(s)).ToList(), 0.0f);
	}

	public static bool EnsureStemsPlaying(IEnumerable<string> stemIdentifiers, float start = 0.0f)
	{
		CreateAudioControllerIfNecessary();

		var allGood = true;

		var musicPitch = 1.0f;
		var timeIndex = 0.0f;
		// New stems fade in over one second only when other music is already playing; over silence
		// they start at full volume at once.
		var fadeInTime = IsPlayingMusic() ? 1.0f : 0.0f;

		var currentStems = AudioController.GetPlayingAudioObjectsInCategory("Music");
		var stemsToPlay = stemIdentifiers.Where(s => s != null && s != "").ToList();

		if (currentStems.Any())
		{
			foreach (var currentStem in currentStems.Where(o => !stemIdentifiers.Contains(o.audioID)))
			{
				currentStem.FadeOut(1.0f);
			}

			// Stems that are already playing are dropped from the start list, so they keep running
			// instead of restarting.
			foreach (var stem in stemIdentifiers)
			{
				if(currentStems.Any(o => o.audioID == stem))
				{
					stemsToPlay.Remove(stem);
				}
			}
		}

		var sequenceMusic = currentStems.Where(o => o.IsPlaying());
		if (sequenceMusic.Any())
		{
			// Overrides the start argument, so while anything is playing, new stems begin at that
			// clip's time and stay in sync with it.
			start = sequenceMusic.First().audioTime;
		}

		foreach (var stem in stemsToPlay)
		{
			var currentMusic = AudioController.Play(stem, musicPitch, timeIndex, start);
			if (currentMusic != null)
			{
				currentMusic.FadeIn(fadeInTime);
			}
			else
			{
				Debug.LogWarning("Could not play audio: " + stem);
				// A failed stem is logged and reported through the result, and the remaining stems
				// are still started.
				allGood = false;
			}
		}

		return allGood;
	}

	/// <summary>
	/// Coroutine that must be run with StartCoroutine. It halves the Music volume for duckTime
	/// seconds (for example 0.8 becomes 0.4) and then sets back the value it read at the start.
	/// </summary>
	public static IEnumerator DuckMusic(float duckTime)
	{
		var volume = AudioController.GetCategoryVolume("Music");
		var duckedVolume = 0.5f * volume;

		AudioController.SetCategoryVolume("Music", duckedVolume);

		yield return new WaitForSeconds(duckTime);

		AudioController.SetCategoryVolume("Music", volume);
	}

	public static bool IsSequence(AudioObject audio)
	{
		var itemMode = audio.audioItem.SubItemPickMode;
		return itemMode == AudioPickSubItemMode.Sequence || itemMode == AudioPickSubItemMode.SequenceWithRandomStart || itemMode == AudioPickSubItemMode.StartLoopSequenceWithFirst;
	}
}
