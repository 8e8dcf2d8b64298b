using UnityEngine;

public class Balloon : MonoBehaviour
{
	/// <summary>
	/// Static, so only the first balloon to wake randomises.
	/// </summary>
	static bool RandomisedUVs = false;

	void Awake()
	{
		if (!RandomisedUVs)
		{
			// Offset 0 or 0.5 on each axis picks one of four texture quarters; sharedMaterial
			// changes it for every balloon.
			GetComponent<MeshRenderer>().sharedMaterial.SetTextureOffset("_MainTex", new Vector2 (Random.Range (0f, 1f) < 0.5f ? 0f : 0.5f, Random.Range (0f, 1f) < 0.5f ? 0f : 0.5f));
			RandomisedUVs = true;
		}
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
