using UnityEngine;

/// <summary>
/// Barrel prop with no behaviour; both callbacks are empty.
/// </summary>
public class ToxicBarrel : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
