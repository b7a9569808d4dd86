using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// A scroll view whose content can also be zoomed, by scaling the content.
    /// </summary>
    public class ZoomableScrollRect : ScrollRect
    {
        public float Zoom { get; private set; } = 1f;

        public void SetZoomImmediate(float zoom)
        {
            Zoom = zoom;
            content.localScale = new Vector3(zoom, zoom, 1f);
        }
    }
}
