/*
 * Toggles a damaged marker and passes a camera to an optional billboard so the indicator can be
 * turned toward it.
 */
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class ExtraHealthIndicator : MonoBehaviour
    {
        public GameObject DamagedIndicator;
        public CameraFacingBillboard CameraFacingBillboard;

        public void ShowDamaged(bool damaged)
        {
            DamagedIndicator.SetActive(damaged);
        }

        public void FaceCamera(Camera camera)
        {
            if (CameraFacingBillboard != null)
            {
                CameraFacingBillboard.Camera = camera;
            }
        }
    }
}
