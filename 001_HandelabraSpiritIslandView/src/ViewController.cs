using UnityEngine;

namespace Handelabra
{
    /// <summary>
    /// Base of the menu screens. A screen registers with MenuController under its object's name
    /// when enabled, so pushing that name shows it.
    /// </summary>
    public abstract class ViewController : MonoBehaviour
    {
        /// <summary>
        /// The screen's top bar; may be null on screens without one.
        /// </summary>
        public NavigationBar NavigationBar;

        protected virtual void OnEnable()
        {
            MenuController.RegisterViewController(name, this);
        }
    }
}
