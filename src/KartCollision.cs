/*
 * Applies vertical forces to two karts while their triggers overlap: 100 downward on first contact
 * and 100 upward on every physics step the contact lasts. Each side is found by walking up to a
 * Player, from this object and from the other collider.
 */
using UnityEngine;

public class KartCollision : MonoBehaviour 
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
        Transform player1 = transform;
        Transform player2 = col.transform;

        while (player1 != null && player1.gameObject.GetComponent<Player>() == null)
        {
            player1 = player1.parent;
        }

        while (player2 != null && player2.gameObject.GetComponent<Player>() == null)
        {
            player2 = player2.parent;
        }

        // Only contact between two karts is handled; a wall or other collider has no Player.
        if (player1 == null || player2 == null)
        {
            return;
        }

        // AddForce with no mode gives a continuous force for one physics step, so this downward
        // push acts once per entry.
        player1.gameObject.GetComponent<Player>().rigidbody.AddForce(-Vector3.up * 100.0f);
        player2.gameObject.GetComponent<Player>().rigidbody.AddForce(-Vector3.up * 100.0f);
    }

    void OnTriggerStay(Collider col)
    {
        Transform player1 = transform;
        Transform player2 = col.transform;

        while (player1 != null && player1.gameObject.GetComponent<Player>() == null)
        {
            player1 = player1.parent;
        }

        while (player2 != null && player2.gameObject.GetComponent<Player>() == null)
        {
            player2 = player2.parent;
        }

        if (player1 == null || player2 == null)
        {
            return;
        }

        // Runs on every step the triggers stay overlapped, so the upward force keeps acting as
        // long as the karts touch.
        player1.gameObject.GetComponent<Player>().rigidbody.AddForce(Vector3.up * 100.0f);
        player2.gameObject.GetComponent<Player>().rigidbody.AddForce(Vector3.up * 100.0f);
    }
}
