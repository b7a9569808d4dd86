/*
 * Plays and stops sound effects through the shared AudioController, with optional random skipping
 * and a guard against overlapping copies, and picks the explore sound for a land's type.
 */
using ClockStone;
using UnityEngine;


public class EffectsHelper : AudioHelper
{
	public static AudioObject PlayEffect(string effectID, bool allowSimultaneous = true, float volume = 1.0f, float delay = 0.0f, float randomChance = 1.0f)
	{
		CreateAudioControllerIfNecessary();

		// Random.value lies in [0, 1], so the default chance 1.0 always passes, while 0.25 plays
		// about one call in four.
		if (Random.value <= randomChance)
		{
			if(allowSimultaneous || !AudioController.IsPlaying(effectID))
			{
				return AudioController.Play(effectID, volume, delay);
			}
		}

		// Null means nothing was started, either because of the random check or because the effect
		// was already playing.
		return null;
	}

	public static void StopEffect(string effectID, float fadeOutLength = 0.0f)
	{
		CreateAudioControllerIfNecessary();

		AudioController.Stop(effectID, fadeOutLength);
	}

	public static void StopLoopingEffects()
	{
		AudioController.StopCategory("LoopingEffects", 1.0f);
	}

	public static string GetExploreEffectForLand(Handelabra.SpiritIsland.Engine.Controller.LandController land)
	{
		switch (land.LandType)
		{
			// Jungle is also the fallback for any land type not listed.
			default:
				return "Explore-Jungle";
			case Handelabra.SpiritIsland.Engine.LandType.Wetland:
				return "Explore-Wetland";
			case Handelabra.SpiritIsland.Engine.LandType.Ocean:
				return "Explore-Ocean";
			case Handelabra.SpiritIsland.Engine.LandType.Mountain:
				return "Explore-Mountain";
			case Handelabra.SpiritIsland.Engine.LandType.Sands:
				return "Explore-Sands";
		}
	}
}
