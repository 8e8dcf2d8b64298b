using UnityEngine;

/// <summary>
/// Tints whatever this object collides with green on contact and gray on separation; objects
/// without a renderer are left as they are.
/// </summary>
public class WeaponController : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Merge.Singleton<Merge.MSDK>.Instance.InitControllers();
	}

    void OnCollisionEnter(Collision collision)
    {
        // Touching the material property instances a per-object material.
        if (collision.gameObject.renderer)
        {
            collision.gameObject.renderer.material.color = Color.green;
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.renderer)
        {
            collision.gameObject.renderer.material.color = Color.gray;
        }
    }

}
