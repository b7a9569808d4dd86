// Stand-in for the ClockStone Audio Toolkit (namespace ClockStone, plus its global AudioController).
// No audio data exists headless, so nothing plays: Play calls answer null, as the toolkit does for an
// unknown audio ID; category volumes are kept.
using System.Collections.Generic;
using ClockStone;
using UnityEngine;

namespace ClockStone
{
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (!_instance)
                {
                    _instance = Object.FindObjectOfType<T>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The stand-in needs no prefab: when none exists an instance is made on a DontDestroyOnLoad
        /// GameObject, so the answer is always true.
        /// </summary>
        public static bool DoesInstanceExist()
        {
            if (!Instance)
            {
                var go = new GameObject(typeof(T).Name);
                Object.DontDestroyOnLoad(go);
                _instance = go.AddComponent<T>();
            }
            return Instance;
        }
    }

    public enum AudioPickSubItemMode
    {
        RandomNotSameTwice,
        Sequence,
        SequenceWithRandomStart,
        StartLoopSequenceWithFirst
    }

    public class AudioItem
    {
        public AudioPickSubItemMode SubItemPickMode = AudioPickSubItemMode.RandomNotSameTwice;
    }

    public class AudioObject : MonoBehaviour
    {
        public string audioID { get; internal set; }
        public AudioItem audioItem { get; internal set; }
        public float audioTime { get; set; }

        /// <summary>
        /// Empty in this stub, as is FadeOut below, while in the toolkit both change the audio's
        /// volume over the given time.
        /// </summary>
        public void FadeIn(float fadeInTime)
        {
        }

        public void FadeOut(float fadeOutLength)
        {
        }

        public bool IsPlaying()
        {
            // Always false in this stub, unlike the toolkit, where it reports whether the audio
            // object is still sounding.
            return false;
        }
    }
}

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    private static readonly Dictionary<string, float> _categoryVolumes = new Dictionary<string, float>();

    public static AudioObject Play(string audioID, float volume = 1f, float delay = 0f, float startTime = 0f)
    {
        return null;
    }

    public static AudioObject PlayMusic(string audioID, float volume = 1f, float delay = 0f, float startTime = 0f)
    {
        return null;
    }

    public static AudioObject PlayAfter(string audioID, AudioObject playingAudio, double deltaTime = 0, float volume = 1f, float startTime = 0f)
    {
        return null;
    }

    public static bool Stop(string audioID, float fadeOutLength)
    {
        return false;
    }

    public static void StopAll(float fadeOutLength)
    {
    }

    public static void StopCategory(string categoryName, float fadeOutLength = 0f)
    {
    }

    public static bool IsPlaying(string audioID)
    {
        return false;
    }

    public static AudioObject GetCurrentMusic()
    {
        return null;
    }

    public static List<AudioObject> GetPlayingAudioObjectsInCategory(string categoryName, bool includePausedAudio = false)
    {
        return new List<AudioObject>();
    }

    public static float GetCategoryVolume(string name)
    {
        return _categoryVolumes.TryGetValue(name, out var v) ? v : 1f;
    }

    public static void SetCategoryVolume(string name, float volume)
    {
        _categoryVolumes[name] = volume;
    }
}
