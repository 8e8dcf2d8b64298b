using UnityEngine;

public class FlagWave : MonoBehaviour {

	Material m_newMat;

	// Use this for initialization
	void Start () {
		// A per-object material copy lets each flag wave at its own speed; it goes with the flag.
		m_newMat =  Instantiate(gameObject.renderer.sharedMaterial) as Material;
		if (m_newMat)
		{
			gameObject.renderer.material = m_newMat;
			float waveSpeed = gameObject.renderer.material.GetFloat("_WaveSpeed");
			// Offsets the shader's wave speed by up to ±10 so flags do not move in sync.
			gameObject.renderer.material.SetFloat("_WaveSpeed", waveSpeed + Random.Range(-10.0f, 10.0f));
		}

	}
	
	void OnDestroy () {
		Destroy(m_newMat);
	}

	// Update is called once per frame
	void Update () {
	
	}
}
