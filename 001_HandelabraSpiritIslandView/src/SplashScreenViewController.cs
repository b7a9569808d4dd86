/*
 * Runs once at startup. It logs system information and stops there if Unity's genuine check fails,
 * which leaves the splash scene on screen. Otherwise it starts analytics, tags crash reports with
 * build details, reapplies any saved screen resolution, migrates an old preference and then loads
 * the "MainMenu" scene.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class SplashScreenViewController : MonoBehaviour
    {
        public Camera Camera;
        public Canvas Canvas;
        public Image BlockingImage;
        public float FadeDuration;

        public GameObject LicenseErrorPanel;
        public TextMeshProUGUI LicenseErrorLabel;
        public GameObject LicenseRetryButton;
        public TextMeshProUGUI LicenseStoreButtonLabel;
        public GameObject VersionLabel;

        public TextAsset ServiceBinder;

        private string _initialScene;
        private string _storeURL;

        private void Start()
        {
            Debug.Log("System Information: " + System.Environment.NewLine + BuildInfo.GetSystemInformationText(false));

            if (Application.genuineCheckAvailable && !Application.genuine)
            {
                Debug.LogError("Genuine check failed");
                // tampered
                return;
            }

            _initialScene = "MainMenu";
            AnalyticsHelper.Initialize(true);

            AnalyticsHelper.LogStartupEvent(BuildInfo.Platform, BuildInfo.Store, BuildInfo.IsProduction, BuildInfo.IsBeta);

            CrashReportHandler.SetUserMetadata("hgiPlatform", BuildInfo.Platform);
            CrashReportHandler.SetUserMetadata("hgiStore", BuildInfo.Store);
            CrashReportHandler.SetUserMetadata("hgiBuildType", BuildInfo.BuildType);

            if (PlayerPrefs.HasKey("ScreenResolutionWidth") && PlayerPrefs.HasKey("ScreenResolutionHeight"))
            {
                // Reads the same width and height keys the options screen saves, keeping the
                // current fullscreen state.
                Screen.SetResolution(PlayerPrefs.GetInt("ScreenResolutionWidth"), PlayerPrefs.GetInt("ScreenResolutionHeight"), Screen.fullScreen);
            }

            // remove "Use Blight Card" preference in favor of "No Blight Card" to unify with other game setup options
            if (PlayerPrefsX.HasKey("UseBlightCard"))
            {
                // The old value is inverted into the new key, e.g. UseBlightCard true becomes
                // NoBlightCard false. Deleting the old key means later launches skip this block.
                PlayerPrefsX.SetBool("NoBlightCard", !PlayerPrefsX.GetBool("UseBlightCard"));
                PlayerPrefsX.DeleteKey("UseBlightCard");
            }

            StartCoroutine(LoadInitialScene());
        }

        private IEnumerator LoadInitialScene()
        {
            // Waits one frame, so the scene load happens after Start has returned.
            yield return null;

            SceneManager.LoadScene(_initialScene);
        }

        /// <summary>
        /// Prepares the error panel for a corrupted install: it hides the retry button, shows the
        /// version, and sets the store button and the address that VisitStoreLink opens.
        /// </summary>
        private void ShowGenuineError()
        {
            LicenseErrorPanel.SetActive(true);
            LicenseRetryButton.SetActive(false);
            VersionLabel.SetActive(true);
            LicenseErrorLabel.text = "The game cannot start because it may be corrupted. Please download it again ";
            LicenseErrorLabel.text += "via a link from our website.";
            LicenseStoreButtonLabel.text = "Website";
            _storeURL = "http://game-website.example";
        }

        public void RetryLicenseCheck()
        {
        }

        public void VisitStoreLink()
        {
            // Opens whatever _storeURL holds, and ShowGenuineError is the only method that sets
            // it.
            Application.OpenURL(_storeURL);
        }
    }
}
