using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Handelabra
{
    /// <summary>
    /// Persistent navigation stack of the menu screens, addressed by name. The root is the scene
    /// that called SetRootViewController. A pushed name becomes the top of the stack; a
    /// ViewController registered under that name is shown, otherwise the scene of that name is
    /// loaded. Instance is only set once a menu has set its root, so it tells whether the game was
    /// launched through the menu.
    /// </summary>
    public class MenuController : MonoBehaviour
    {
        public static MenuController Instance { get; private set; }

        /// <summary>
        /// Screen names from the root (index 0) to the top.
        /// </summary>
        private static List<string> _stack = new List<string>();

        /// <summary>
        /// The modal screen shown over the top of the stack, or null.
        /// </summary>
        private static string _modal;

        private static Dictionary<string, ViewController> _viewControllers = new Dictionary<string, ViewController>();

        /// <summary>
        /// Objects that handle the back button themselves, in the order they registered; the last
        /// one that is still active gets it.
        /// </summary>
        private static List<Behaviour> _backButtonListeners = new List<Behaviour>();

        /// <summary>
        /// The name of the screen on top, the modal included.
        /// </summary>
        public static string TopViewControllerName
        {
            get
            {
                return _modal ?? _stack.LastOrDefault();
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            // Back goes to the previous screen unless an active listener handles it itself.
            if (IsBackButtonPressed() && GetTopBackButtonListener() == null)
            {
                GoBack();
            }
        }

        /// <summary>
        /// Makes the active scene the root of the stack and drops every screen above it.
        /// </summary>
        public static void SetRootViewController()
        {
            if (Instance == null)
            {
                Instance = new GameObject("MenuController").AddComponent<MenuController>();
                DontDestroyOnLoad(Instance.gameObject);
            }

            _stack.Clear();
            _modal = null;
            _stack.Add(SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Shows the screen of that name on top of the current one.
        /// </summary>
        public static void PushViewController(string name)
        {
            Debug.Log("PushViewController: " + name);
            HideModal();
            string previous = _stack.LastOrDefault();
            _stack.Add(name);
            ShowViewController(name, previous, false);
        }

        /// <summary>
        /// Shows the screen of that name over the top of the stack without hiding it.
        /// </summary>
        public static void PresentModalViewController(string name)
        {
            Debug.Log("PresentModalViewController: " + name);
            HideModal();
            _modal = name;
            ShowViewController(name, null, true);
        }

        /// <summary>
        /// Removes every screen above the root and shows the root again.
        /// </summary>
        public static void PopToRootViewController()
        {
            Debug.Log("PopToRootViewController");
            HideModal();
            if (_stack.Count > 0)
            {
                string top = _stack[_stack.Count - 1];
                _stack.RemoveRange(1, _stack.Count - 1);
                ShowViewController(_stack[0], top, false);
            }
        }

        /// <summary>
        /// Dismisses the modal screen, or else removes the top screen and shows the one below it.
        /// The root is never removed.
        /// </summary>
        private static void GoBack()
        {
            if (_modal != null)
            {
                HideModal();
            }
            else if (_stack.Count > 1)
            {
                string top = _stack[_stack.Count - 1];
                _stack.RemoveAt(_stack.Count - 1);
                ShowViewController(_stack[_stack.Count - 1], top, false);
            }
        }

        /// <summary>
        /// Lets a screen show itself when its name is pushed; screens register under their
        /// object's name when enabled.
        /// </summary>
        public static void RegisterViewController(string name, ViewController viewController)
        {
            _viewControllers[name] = viewController;
        }

        public static void RegisterForBackButton(Behaviour listener)
        {
            _backButtonListeners.Remove(listener);
            _backButtonListeners.Add(listener);
        }

        public static void UnregisterForBackButton(Behaviour listener)
        {
            _backButtonListeners.Remove(listener);
        }

        /// <summary>
        /// True when the back button was pressed this frame and the listener is the last
        /// registered one that is still active.
        /// </summary>
        public static bool ShouldGoBack(Behaviour listener)
        {
            return IsBackButtonPressed() && GetTopBackButtonListener() == listener;
        }

        private static bool IsBackButtonPressed()
        {
            // The Android back button arrives as Escape.
            return Input.GetKeyDown(KeyCode.Escape);
        }

        private static Behaviour GetTopBackButtonListener()
        {
            // Destroyed listeners compare equal to null and are dropped.
            _backButtonListeners.RemoveAll(l => l == null);
            return _backButtonListeners.LastOrDefault(l => l.isActiveAndEnabled);
        }

        private static ViewController FindViewController(string name)
        {
            ViewController viewController;
            if (name != null && _viewControllers.TryGetValue(name, out viewController) && viewController != null)
            {
                return viewController;
            }
            return null;
        }

        /// <summary>
        /// A modal screen without a registered ViewController is loaded over the current scene.
        /// </summary>
        private static void ShowViewController(string name, string previous, bool isModal)
        {
            ViewController viewController = FindViewController(name);
            if (viewController != null)
            {
                ViewController previousViewController = FindViewController(previous);
                if (previousViewController != null && previousViewController != viewController)
                {
                    previousViewController.gameObject.SetActive(false);
                }
                viewController.gameObject.SetActive(true);
            }
            else if (isModal)
            {
                SceneManager.LoadScene(name, LoadSceneMode.Additive);
            }
            else
            {
                SceneManager.LoadScene(name);
            }
        }

        private static void HideModal()
        {
            if (_modal != null)
            {
                ViewController modal = FindViewController(_modal);
                if (modal != null)
                {
                    modal.gameObject.SetActive(false);
                }
                _modal = null;
            }
        }
    }
}
