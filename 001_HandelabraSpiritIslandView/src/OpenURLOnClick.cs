using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Attach to GameObject to make it open a webpage when it's clicked/tapped.
/// </summary>
public class OpenURLOnClick : MonoBehaviour, IPointerDownHandler {
	public string URL;

	void Start()
	{
		Button button = GetComponent<Button>();
		// A Button is added when none is present, so the click listener always has an onClick
		// event to join.
		if (button == null) {
			button = gameObject.AddComponent<Button>();
		}
		button.onClick.AddListener( OpenURL );
	}

	public void OpenURL()
	{
		Application.OpenURL( this.URL );
	}

	/// <summary>
	/// Unused
	/// </summary>
	/// <param name="eventData"></param>
	public void OnPointerDown( PointerEventData eventData )
	{
	}

}
