using UnityEngine;

public class LandTest : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>
	/// Needs a Collider on this object; logs its name with this object as context.
	/// </summary>
	private void OnMouseDown()
	{
		Debug.Log( "OnMouseDown: " + this.name, this );
	}
}
