using UnityEngine;

/// <summary>
/// Passes trigger contacts on the stinger to its parent weapon; stay and exit events also hit, so a
/// racer touching it is hit every frame.
/// </summary>
public class StingerCollision : MonoBehaviour 
{
	[SerializeField]
	private StingerWeapon ParentWeapon;
	[SerializeField]
	private UnityEngine.AudioSource StingerPop;
	[SerializeField]
	private UnityEngine.AudioClip[] StingerPopSFX;



	// Use this for initialization
	void Start () 
	{}
	
	// Update is called once per frame
	void Update () 
	{}

	void OnTriggerEnter(Collider collider)
	{
		DetectedCollision(collider.gameObject);
		// A pop plays on every trigger enter, even for layers that are not hit.
		StingerPop.clip = StingerPopSFX[UnityEngine.Random.Range(0, StingerPopSFX.Length)];
		StingerPop.Play();

	}

	void OnTriggerStay(Collider collider)
	{
		DetectedCollision(collider.gameObject);
	}
	
	void OnTriggerExit(Collider collider)
	{
		DetectedCollision(collider.gameObject);
	}

	void DetectedCollision(GameObject obj)
	{
		if(obj.layer == 11 || 
		   obj.layer == 8 ||
		   obj.layer == 16 ||
		   obj.layer == 17)
		{
			Transform player = obj.transform;
			// Finds the Player above the hit collider; on a root with no Player, Hit receives
			// null and does nothing.
			while(player.parent && !player.GetComponent<Player>())
			{
				player = player.parent;
			}

			ParentWeapon.Hit(player.GetComponent<Player>());
		}
	}
}
