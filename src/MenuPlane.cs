/*
 * A menu panel that animates its scale. ShrinkDown eases the scale toward zero and deactivates the
 * panel once x falls to 0.02. GrowUp activates the panel and eases the scale toward one, snapping
 * to exactly one once x reaches 0.99. The public fields are references for other code to use.
 */
using UnityEngine;

public class MenuPlane : MonoBehaviour {

	public TextMesh[] MenuText;
	public float MaxScrollLimit = 0.45f;
	
	public FEMSlider[] SliderObject;

	public float SliderExtents = 0.45f;
	
	public GameObject LockedQuad;
	public GameObject ScrollBar;
	public GameObject[] Arrows;
	
	public TextMesh[] ExtraText;
	
	public enum TransitionState	{
		None,
		Shrink,
		Grow
	};
	
	private TransitionState m_state = TransitionState.None;
	
	public TransitionState GetState(){
		return m_state;
	}
	
	[SerializeField] private float TransitionSpeed = 12.0f;
	
	/// <summary>
	/// Repeated calls while already shrinking leave the transition running.
	/// </summary>
	public void ShrinkDown(){
		if( m_state != TransitionState.Shrink ){
			m_state = TransitionState.Shrink;
		}
	}
	
	public void GrowUp(){
		if( m_state != TransitionState.Grow ){
			gameObject.SetActive(true);
			m_state = TransitionState.Grow;
		}
	}
	
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if( gameObject.activeSelf == false ){
			return;
		}
		
		switch(m_state){
			case TransitionState.Shrink:
				
				// With TransitionSpeed 12 at 60 fps, each frame closes 20% of the remaining gap.
				transform.localScale = Vector3.Lerp( transform.localScale, Vector3.zero, TransitionSpeed * Time.deltaTime );
				if( transform.localScale.x <= 0.02f ){
					gameObject.SetActive(false);
					m_state = TransitionState.None;
				}
				break;
			
			case TransitionState.Grow:
				transform.localScale = Vector3.Lerp( transform.localScale, Vector3.one, TransitionSpeed * Time.deltaTime );
				if( transform.localScale.x >= 0.99f ){
					transform.localScale = new Vector3(1,1,1);
					m_state = TransitionState.None;
				}
				break;
		
		}
	}
}
