using DG.Tweening;
using UnityEngine;

public class PromoVideoAnimator : MonoBehaviour
{
	public MeshRenderer WoodMeshRenderer;
	public float WoodFadeDelay;
	public float WoodFadeDuration;
	public DG.Tweening.Ease WoodFadeEase;

	// Start is called before the first frame update
	void Start()
	{
		// Reading .material gives this renderer its own material copy, so the shared material
		// keeps its alpha.
		WoodMeshRenderer.material.DOFade( 0.0f, WoodFadeDuration ).SetDelay( WoodFadeDelay ).SetEase( WoodFadeEase );
	}

	// Update is called once per frame
	void Update()
	{
		
	}
}
