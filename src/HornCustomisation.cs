/*
 * Holds an inspector-set list of horns, each with a sound, a name and a flag for whether the
 * player can use it.
 */
using UnityEngine;

public class HornCustomisation : MonoBehaviour {
	
	[System.Serializable]
	public struct HornData 
	{
		public AudioClip HornSFX;
		public string HornName;
		public bool AvailableToPlayer;
	};

	[SerializeField] public HornData[] HornDataDescription;

	void Start () {
	
	}
	
	void Update () {
	
	}
}
