using UnityEngine;

public class DriftZone : MonoBehaviour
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
		SetInDriftZone( col, true );
	}
	void OnTriggerExit(Collider col)
	{
		SetInDriftZone( col, false );
	}
	
	void SetInDriftZone( Collider col, bool set )
	{
		// Colliders may sit on child objects, so the search walks up to the kart that owns the
		// control.
		Transform objParent = col.transform;
		while( objParent != null )
		{
			if( objParent.gameObject.GetComponent<KartUserControl>() != null )
				break;
			
			objParent = objParent.parent;
		}
		
		// Colliders not under a kart are ignored.
		if( objParent )
		{
			// Get player control, and toggle drift state
			objParent.gameObject.GetComponent<KartUserControl>().EnableDrift( set );
		}
	}
}
