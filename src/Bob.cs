/*
 * Bobs the object along local Y on a sine wave around a rest position, which OnEnable captures and
 * OverridePosition can replace, and spins it by axisSpeed degrees per second of Unity frame time.
 */
using UnityEngine;

public class Bob : MonoBehaviour 
{
	public float BobSpeed = 3.0f;
	public float BobScale = 0.2f;

	public Vector3 axisSpeed;
	
	private float m_bobAngle = 0.0f;

	private Vector3 m_originalPosition;

	public void OverridePosition(Vector3 pos)
	{
		m_originalPosition = pos;
	}

	void OnEnable() 
	{
		m_originalPosition = transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () 
	{
		UpdateMovement();		
	}
	
	private void UpdateMovement()
	{		
		m_bobAngle += GameTime.Instance.DeltaTime() * BobSpeed;
		
		// A single subtraction keeps the angle near 0–2π; with BobSpeed 3 one full bob takes about
		// 2.1 seconds, swinging between -BobScale and +BobScale.
		if(m_bobAngle > Mathf.PI * 2.0f)
		{
			m_bobAngle -= Mathf.PI * 2.0f;
		}
		
		float bopOffset = Mathf.Sin(m_bobAngle) * BobScale;
		
		transform.localPosition = new Vector3(m_originalPosition.x, m_originalPosition.y + bopOffset, m_originalPosition.z);

		transform.Rotate(axisSpeed * Time.deltaTime);
	}
}
