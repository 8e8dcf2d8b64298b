/*
 * Teleports the weapon's own player when a collider belonging to that player enters this trigger
 * and the weapon allows a teleport.
 */
using UnityEngine;
using UnityEngine.UI;

public class PortalCollision : MonoBehaviour
{
    [SerializeField]
    PortalWeapon WeaponParent;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider col)
    {
        if (!(WeaponParent.TeleportAvailable()))
            return;

        Transform currentParent = col.transform;

        // Walks up from the hit collider's transform to the nearest ancestor with a Player, so
        // child colliders count; null if none.
        while (currentParent != null && currentParent.gameObject.GetComponent<Player>() == null)
        {
            currentParent = currentParent.parent;
        }


        // Other players entering are ignored.
        if (currentParent && currentParent.gameObject.GetComponent<Player>() == WeaponParent.GetParent())
        {
            WeaponParent.TeleportPlayer();
        }

    }
}
