/*
 * Forwards trigger entry and exit to the Player that owns the touching collider, found by walking
 * up the hierarchy, passing true or false and this zone's position; a collider with no Player
 * above it is ignored.
 */
using UnityEngine;

public class HeadlightDetection : MonoBehaviour
{
	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    void OnTriggerEnter(Collider col)
    {
        SetInHeadlightZone(col, true);
    }

    void OnTriggerExit(Collider col)
    {
        SetInHeadlightZone(col, false);
    }

    void SetInHeadlightZone(Collider col, bool entered)
    {
        Transform target = col.transform;

        while (target != null && target.gameObject.GetComponent<Player>() == null)
        {
            target = target.parent;
        }

        if (target)
        {
            target.GetComponent<Player>().InHeadlightZone(entered, gameObject.transform.position);
        }
    }
}
