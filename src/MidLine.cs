/*
 * Draws a red marker in the editor at this object: three copies stacked one unit apart in height,
 * each a 40-unit line across local X with a 5-unit arrow along local Z, all turned by the object's
 * rotation.
 */
using UnityEngine;

public class MidLine : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        float currentY = 0;
        for (int i = 0; i < 3; i++)
        {
            DrawLine(transform.position + new Vector3(-20, currentY, 0), transform.position + new Vector3(20, currentY, 0));
            DrawLine(transform.position + new Vector3(0, currentY, 0), transform.position + new Vector3(0, currentY, 5));
            DrawLine(transform.position + new Vector3(0, currentY, 5), transform.position + new Vector3(1, currentY, 4));
            DrawLine(transform.position + new Vector3(0, currentY, 5), transform.position + new Vector3(-1, currentY, 4));
            currentY += 1;
        }
    }

    private void DrawLine(Vector3 vec1, Vector3 vec2)
    {
        // Each end is rotated about the object's position, so the marker follows its orientation;
        // scale is not applied.
        vec1 -= transform.position;
        vec1 = transform.rotation * vec1;
        vec1 += transform.position;

        vec2 -= transform.position;
        vec2 = transform.rotation * vec2;
        vec2 += transform.position;

        Gizmos.DrawLine(vec1, vec2);
    }
}
