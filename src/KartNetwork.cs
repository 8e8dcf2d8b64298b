using UnityEngine;

/// <summary>
/// This class is a WIP class. The idea is it handles the kart responses to networking updates. It's
/// currently unused.
/// </summary>
public class KartNetwork : MonoBehaviour {	
    /// <summary>
    /// Serialized references only; nothing in this class reads them yet.
    /// </summary>
    [SerializeField] private KartWheel[] wheels;

    private Vector3 m_previousDirection;

	// Use this for initialization
	void Start () {
      
	}

	// Update is called once per frame
	void Update () {
	}
}
