using UnityEngine;

public class FixedFontSize : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Runs every frame, so any other change to size or style is overwritten at once.
		GetComponent<UnityEngine.UI.Text>().fontSize = 0;
		GetComponent<UnityEngine.UI.Text>().fontStyle = FontStyle.Normal;
	}
}
