/*
 * Each frame, after other updates have moved the camera, turns this object to face the same way as
 * the assigned camera, falling back to the main camera.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
	public Camera Camera;

	private void Start()
	{
		if (Camera == null)
			Camera = Camera.main;
	}

	void LateUpdate()
	{
		transform.LookAt(transform.position + Camera.transform.rotation * Vector3.forward,
			Camera.transform.rotation * Vector3.up);
	}
}
