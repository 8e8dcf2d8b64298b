using UnityEngine;

/// <summary>
/// Tints whatever this object collides with green on contact and gray on separation.
/// </summary>
public class WeaponController : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Merge.Singleton<Merge.MSDK>.Instance.InitControllers();
	}

    void OnCollisionEnter(Collision collision)
    {
        // Touching the material property instances a per-object material.
        collision.gameObject.renderer.material.color = Color.green;
    }

    void OnCollisionExit(Collision collision)
    {
        collision.gameObject.renderer.material.color = Color.gray;
    }

}
