/*
 * Static wrappers around the ClockStone AudioController: each entry point first makes sure a
 * controller instance exists, loading it from the "AudioController" resource and keeping it across
 * scene loads, and category volumes come from saved preferences.
 */
using ClockStone;
using UnityEngine;


public class AudioHelper
{
    protected static void CreateAudioControllerIfNecessary()
    {
        if (!SingletonMonoBehaviour<global::AudioController>.DoesInstanceExist())
        {
            Debug.Log("Creating audio controller..");
            // Kept across scene loads, so later calls find this instance and skip creation.
            GameObject.DontDestroyOnLoad(GameObject.Instantiate(Resources.Load("AudioController")));

            // These calls re-enter CreateAudioControllerIfNecessary, which now finds the instance
            // and returns.
            UpdateMusicVolumeFromPrefs();
            UpdateEffectsVolumeFromPrefs();
        }
    }

    public static void UpdateMusicVolumeFromPrefs()
    {
        UpdateVolumeFromPrefs("Music", "MusicVolume", 0.8f);
    }

    public static void UpdateEffectsVolumeFromPrefs()
    {
        UpdateVolumeFromPrefs("Effects", "EffectsVolume", 1.0f);
        // Looping effects read the same preference key, so one saved value sets both categories.
        UpdateVolumeFromPrefs("LoopingEffects", "EffectsVolume", 1.0f);
    }

    protected static void UpdateVolumeFromPrefs(string category, string prefsKey, float defaultValue)
    {
        CreateAudioControllerIfNecessary();
        var volume = PlayerPrefsX.GetFloat(prefsKey, defaultValue);
        AudioController.SetCategoryVolume(category, volume);
    }

    public static void FadeOutMusicAndEffects()
    {
        CreateAudioControllerIfNecessary();
        AudioController.StopAll(2);
    }
}
