using UnityEngine;
using UnityEngine.UI;

public class SceneLoadTimer : MonoBehaviour {

	// UI proxy to count down.
	public Text timerTxt;				
	
	// The duration of countdown in secs.
	public int totalTime = 5;		
	
	// The level to load after the timer finishes.
	public string levelToLoad = string.Empty;		

	// Use this for initialization
	void Start  () {
		// First Tick after 1 s, then once a second.
		InvokeRepeating("Tick",1,1);
	}
	
	// Called every second until Time is 0.
	void Tick() {
		totalTime-- ;
		// With totalTime 5 the text shows 4..0 and the level loads on the sixth tick; it keeps
		// reloading every second until the scene changes.
		if (totalTime < 0) {
			Application.LoadLevel(levelToLoad);
		} else {
			timerTxt.text = totalTime.ToString();
		}
	}
}
