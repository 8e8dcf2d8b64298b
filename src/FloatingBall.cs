/*
 * Floats the object on a sine bob along local Y around a rest position taken in OnEnable or set by
 * OverridePosition, and turns it about Y at RotationSpeed degrees per second, both timed by
 * GameTime.
 */
using UnityEngine;

public class FloatingBall : MonoBehaviour 
{
	public float RotationSpeed = 40.0f;
	public float BobSpeed = 3.0f;
	public float BobScale = 0.2f;
	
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
		
		if(m_bobAngle > Mathf.PI * 2.0f)
		{
			m_bobAngle -= Mathf.PI * 2.0f;
		}
		
		float bopOffset = Mathf.Sin(m_bobAngle) * BobScale;
		
		transform.localPosition = new Vector3(m_originalPosition.x, m_originalPosition.y + bopOffset, m_originalPosition.z);
		// With RotationSpeed 40, one full turn takes 9 seconds.
		transform.Rotate(new Vector3(0.0f, RotationSpeed, 0.0f)*GameTime.Instance.DeltaTime());
	}
}
