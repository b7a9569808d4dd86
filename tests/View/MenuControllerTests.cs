using Handelabra;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Handelabra.SpiritIsland.Tests.View
{
    /// <summary>
    /// The menu's stack of screens, shown by name, and the back button.
    /// </summary>
    [Collection("View")]
    public class MenuControllerTests
    {
        /// <summary>A menu screen; it also notes when the back button was meant for it.</summary>
        private class Screen : ViewController
        {
            public bool WentBack;

            private void Update()
            {
                WentBack |= MenuController.ShouldGoBack(this);
            }
        }

        private static Screen NewScreen(string name, bool active)
        {
            Screen screen = new GameObject(name).AddComponent<Screen>();
            screen.gameObject.SetActive(active);
            return screen;
        }

        private static void PressBack()
        {
            Input.StandInPressKey(KeyCode.Escape);
            StandInPlayerLoop.Tick();
        }

        /// <summary>
        /// Pushing shows the named screen over the previous one, back pops it unless a screen
        /// registered for the back button takes it, and popping to the root shows the root.
        /// </summary>
        [Fact]
        public void PushPopAndBack()
        {
            Screen root = NewScreen(SceneManager.GetActiveScene().name, true);
            Screen newGame = NewScreen("NewGame", false);
            Screen credits = NewScreen("Credits", false);
            MenuController.SetRootViewController();

            MenuController.PushViewController("NewGame");
            MenuController.PushViewController("Credits");
            Assert.Equal("Credits", MenuController.TopViewControllerName);
            Assert.False(root.gameObject.activeSelf || newGame.gameObject.activeSelf);

            PressBack();
            Assert.Equal("NewGame", MenuController.TopViewControllerName);
            Assert.True(newGame.gameObject.activeSelf);
            Assert.False(credits.gameObject.activeSelf);

            MenuController.RegisterForBackButton(newGame);
            PressBack();
            Assert.True(newGame.WentBack);
            Assert.Equal("NewGame", MenuController.TopViewControllerName);
            MenuController.UnregisterForBackButton(newGame);

            MenuController.PopToRootViewController();
            Assert.Equal(root.name, MenuController.TopViewControllerName);
            Assert.True(root.gameObject.activeSelf);
            Assert.False(newGame.gameObject.activeSelf);
        }
    }
}
