/*
 * A trigger on a kart that shoves other karts away. Start finds the KartController above this
 * zone, and on trigger entry a collider on one of three layers is resolved to its KartController
 * and given an impulse pointing away from the owner.
 */
using UnityEngine;


public class KartBufferZone : MonoBehaviour
{
	// Use this for initialization
	void Start () 
    {
        Transform target = transform;
        while (target && target.gameObject.GetComponent<KartController>() == null)
        {
            target = target.parent;
        }

        if (target)
        {
            m_player = target.GetComponent<KartController>();
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    void OnTriggerEnter(Collider col)
    {
        CollisionDetected(col);
    }

    void CollisionDetected(Collider col)
    {
        var layerMask = col.gameObject.layer;
        // Layers 8, 11 and 16 form the mask; a collider on layer 11 gives 1 << 11 = 2048, which
        // overlaps it and passes, while any other layer returns early.
        var karts = (1 << 11);
        var player = (1 << 8);
        var localPlayer = (1 << 16);
        int hitLayers = player | karts | localPlayer;
        if ((hitLayers & (1 << layerMask)) == 0)
        {
            return;
        }

        Transform target = col.transform;

        while (target && target.gameObject.GetComponent<KartController>() == null)
        {
            target = target.parent;
        }

        if (target)
        {
            PushAway(target.GetComponent<KartController>());
        }
    }

    [SerializeField]
    private float MinSpeedToHit = 20.0f;
    [SerializeField]
    private float MaxSpeedToHit = 50.0f;
    [SerializeField]
    private float NormalisedImpulseScale = 50.0f;
    [SerializeField]
    private float VelocityKillScale = 0.5f;
    /// <summary>
    /// Set in Start; PushAway aims from this kart's position, so the zone needs a KartController
    /// above it.
    /// </summary>
    private KartController m_player;

    private void PushAway(KartController kart)
    {
        kart.rigidbody.velocity *= VelocityKillScale;

        
        float hitSpeed = kart.CurrentSpeed;
        // With the defaults, a kart reporting speed 10 is raised to 20 and gets an impulse of 20 *
        // 50 = 1000, while one at 80 is capped at 50 for 2500.
        hitSpeed = Mathf.Clamp(hitSpeed, MinSpeedToHit, MaxSpeedToHit);

        // The direction points from this zone's own kart towards the hit kart.
        Vector3 direction = (kart.transform.position - m_player.transform.position).normalized;

        kart.rigidbody.AddForce(direction * (hitSpeed * NormalisedImpulseScale), ForceMode.Impulse);
    }
}
