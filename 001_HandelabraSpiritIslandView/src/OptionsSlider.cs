/*
 * Keeps a slider in step with a saved float preference. Each change is saved, can optionally be
 * pushed to the music and effects volumes, and shows or hides a hint when the slider reaches its
 * maximum.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    [RequireComponent(typeof(Slider))]
    public class OptionsSlider : MonoBehaviour
    {
        public string PlayerPrefsKey;
        public float DefaultValue;

        public Slider Slider;

        public bool UpdateVolume;

        public GameObject MaxHint;

        public string ReleaseEffectID;

        private void OnEnable()
        {
            Slider.value = PlayerPrefsX.GetFloat(PlayerPrefsKey, DefaultValue);

            Slider.onValueChanged.AddListener(OnSliderChange);

            UpdateHints();
        }

        public void OnSliderChange(float value)
        {
            PlayerPrefsX.SetFloat(PlayerPrefsKey, value);
            PlayerPrefsX.Save();

            if (UpdateVolume)
            {
                AudioHelper.UpdateMusicVolumeFromPrefs();
                AudioHelper.UpdateEffectsVolumeFromPrefs();
            }

            UpdateHints();

            // Each change cancels the pending effect and schedules it again 0.3 s later, so a drag
            // plays the effect once, 0.3 s after the slider stops moving.
            if (!string.IsNullOrEmpty(ReleaseEffectID))
            {
                CancelInvoke("PlayReleaseEffect");
                Invoke("PlayReleaseEffect", 0.3f);
            }
        }

        private void PlayReleaseEffect()
        {
            EffectsHelper.PlayEffect(ReleaseEffectID);
        }

        private void UpdateHints()
        {
            if(MaxHint != null)
            {
                // The hint is shown only while the slider sits at or beyond maxValue.
                MaxHint.SetActive(Slider.value >= Slider.maxValue);
            }
        }
    }
}
