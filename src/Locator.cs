/*
 * Draws an editor gizmo that marks this object's position and facing: two wire spheres of radius
 * 0.5 and 1, and an arrow one unit up that points five units along the local forward axis.
 */
using UnityEngine;

public class Locator : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnDrawGizmos(){ 
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere (this.transform.position, 0.5f);
		Gizmos.DrawWireSphere (this.transform.position, 1.0f);
		DrawLine (this.transform.position + new Vector3(0, 1, 0), this.transform.position + new Vector3(0, 1, 5));
		DrawLine (this.transform.position +  new Vector3(0, 1, 5), this.transform.position + new Vector3(1, 1, 4));
		DrawLine (this.transform.position +  new Vector3(0, 1, 5), this.transform.position + new Vector3(-1, 1, 4));
	}
	
	/// <summary>
	/// Rotates both points about the object's position by its rotation, so the arrow turns with the
	/// object; scale is not applied.
	/// </summary>
	void DrawLine(Vector3 vec1, Vector3 vec2){
		vec1 -= this.transform.position;
		vec1 = this.transform.rotation * vec1;
		vec1 += this.transform.position;
		vec2 -= this.transform.position;
		vec2 = this.transform.rotation * vec2;
		vec2 += this.transform.position;
		Gizmos.DrawLine(vec1, vec2);
	}
}
