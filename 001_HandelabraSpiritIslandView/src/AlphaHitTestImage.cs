/*
 * Makes the attached Image ignore clicks on pixels whose alpha falls below MinimumThreshold.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof( Image ) )]
public class AlphaHitTestImage : MonoBehaviour {
	public float MinimumThreshold = 0.1f;

	private void Awake()
	{
		base.GetComponent<Image>().alphaHitTestMinimumThreshold = MinimumThreshold;
	}
}
