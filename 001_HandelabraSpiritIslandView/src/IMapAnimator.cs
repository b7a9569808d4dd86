using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Moves the view of the island map: the 3D camera (IslandCamera) or the 2D scroll view
    /// (IslandScrollRect). The IEnumerator methods are coroutines that end when the move is done.
    /// </summary>
    public interface IMapAnimator
    {
        /// <summary>
        /// Panels that, while shown, stop the player from moving the map.
        /// </summary>
        void SetBlockingPanels(IEnumerable<BlockingPanel> panels);

        /// <summary>
        /// While animating, the player cannot move the map.
        /// </summary>
        void SetAnimating(bool animating);

        IEnumerator ZoomToLandView(LandView landView);

        IEnumerator ZoomToObject(Transform target, bool follow);

        void EnableFollowing(bool isEnabled);

        /// <summary>
        /// Returns to the starting view; force does so even when already there.
        /// </summary>
        IEnumerator ResetCamera(bool force);
    }
}
