/*
 * Covers the screen with a black texture on every OnGUI pass and fades its alpha by one unit per
 * second, toward 0 after FadeIn or toward 1 after FadeOut. It starts fully black.
 */
using UnityEngine;

public class MergeFade : MonoBehaviour {
	float curAlpha = 1.0f;  // 1 = black, 0 = visible
	
	/// <summary>
	/// -1 means fading in, 1 fading out and 0 idle; Update sets it back to 0 once alpha passes its
	/// limit and is clamped.
	/// </summary>
	int fadeDirection;
	public Texture2D blackTexture;
	
	void Start () {
		//just create a 1x1 black texture
		blackTexture = new Texture2D(1, 1);
		
		blackTexture.SetPixel(0, 0, new Color(0.0f, 0.0f, 0.0f, 1.0f));
        blackTexture.Apply();
	}
	
	void OnGUI () {
		GUI.color = new Color(1.0f, 1.0f, 1.0f, curAlpha);
		GUI.DrawTexture( new Rect(0, 0, Screen.width, Screen.height), blackTexture );	
	}
	
	void Update () {
		if ( fadeDirection == -1 && curAlpha > 0.0f ) {
			curAlpha -= Time.deltaTime;
			
			if ( curAlpha < 0.0f ) {
				curAlpha = 0.0f;
				fadeDirection = 0;
			}
		}
		
		if ( fadeDirection == 1 && curAlpha < 1.0f ) {
			curAlpha += Time.deltaTime;
			
			if ( curAlpha > 1.0f ) {
				curAlpha = 1.0f;
				fadeDirection = 0;
			}
		}
	}
	
	// FUNCTIONS --------------------------------------------------
	public void FadeIn () {
		fadeDirection = -1;
	}
	
	public void FadeOut () {
		fadeDirection = 1;
	}
}
