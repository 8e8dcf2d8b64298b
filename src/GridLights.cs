using UnityEngine;

public class GridLights : MonoBehaviour
{
	public enum LightColour
	{
		Red,
		Amber,
		Green,
	};

	[SerializeField] private GameObject[] LightsOn = new GameObject[3];

	// Use this for initialization
	void Start ()
	{
		// Assumes exactly three lights are assigned; all start switched off.
		for( int i = 0; i < 3; ++i )
		{
			LightsOn[i].gameObject.SetActive(false);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{	
	}

	public void EnableLight(LightColour lightCol, bool enable)
	{
		// The LightColour value indexes LightsOn, so the array order must be Red, Amber, Green.
		LightsOn[(int)lightCol].gameObject.SetActive(enable);
	}
}
