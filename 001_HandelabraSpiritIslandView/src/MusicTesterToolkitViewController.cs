/*
 * Test panel for the music system. StartMusic sets a fixed support spirit, picks the lead spirit
 * from the River and Earth toggles, then asks MusicSwitchPoints to update. StopMusic fades out
 * both music and effects. The two toggle handlers make the toggles behave as a pair: switching one
 * on switches the other off and picks the lead spirit again.
 */
using Handelabra.SpiritIsland.Engine;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class MusicTesterToolkitViewController : MonoBehaviour
    {
        public MusicSwitchPoints MusicSwitchPoints;

        public Button StartButton;

        public Toggle RiverToggle;

        public Toggle EarthToggle;

        public InputField IdentifierField;
 
        public const float FadeInDuration = 0.1f;

        public const float FadeOutDuration = 0.1f;

        void Start()
        {

        }

        void Clear()
        {

        }

        public void StartMusic()
        {
            // Both support and lead are set before UpdateMusic runs, so the update sees both.
            MusicSwitchPoints.SetSupportSpirit("Support-RiverSurgesInSunlight");
            SetNextLeadSpirit();
            MusicSwitchPoints.UpdateMusic();
        }

        public void StopMusic()
        {
            Debug.Log("STOP MUSIC");
            AudioHelper.FadeOutMusicAndEffects();
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// The Earth spirit is picked only when EarthToggle is on; otherwise the River spirit is
        /// used, even when neither toggle is on.
        /// </summary>
        void SetNextLeadSpirit()
        {
            string defaultIdentifier = "RiverSurgesInSunlight";
            if (EarthToggle.isOn)
            {
                defaultIdentifier = "VitalStrengthOfTheEarth";
            }

            MusicSwitchPoints.SetLeadSpirit(defaultIdentifier);
        }

        public void UpdateSpirit()
        {

        }

        /// <summary>
        /// A false value does nothing, so switching a toggle off never changes the lead spirit.
        /// </summary>
        public void SetRiverToggle(bool isActive)
        {
            if (isActive == true)
            {
                EarthToggle.isOn = false;
                SetNextLeadSpirit();
            }
        }

        public void SetEarthToggle(bool isActive)
        {
            if (isActive == true)
            {
                RiverToggle.isOn = false;
                SetNextLeadSpirit();
            }
        }
    }
}
