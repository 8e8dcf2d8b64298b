/*
 * Holds a reference to a slider level object and has no behaviour.
 */
using UnityEngine;

public class FEMSlider : MonoBehaviour {
	
	public GameObject SliderLevel;

	void Start () {
	
	}
	
	void Update () {

	}
}
