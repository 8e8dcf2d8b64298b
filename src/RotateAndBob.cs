/*
 * Bobs the object on a sine wave around a stored base position and spins it about Y at 40 degrees
 * per game-time second.
 */
using UnityEngine;

public class RotateAndBob : MonoBehaviour
{
	private const float RotationSpeed = 40f;
	private const float BobSpeed = 3f;
	private const float BobScale = 0.2f;
	private float m_bobAngle = 0.0f;
	private Vector3 m_originalPosition;

	public void OverridePosition(Vector3 pos)
	{
		m_originalPosition = pos;
	}
	
	private void OnEnable()
	{
		m_originalPosition = transform.localPosition;
	}

	private void Update()
	{
		UpdateMovement();
	}

	private void UpdateMovement()
	{
		m_bobAngle += (GameTime.Instance.DeltaTime() * BobSpeed);
		// Wrapping keeps the angle small; the bob spans ±0.2 units with a period of about 2.1
		// seconds.
		if (m_bobAngle > (2 * Mathf.PI))
		{
			m_bobAngle -= (2 * Mathf.PI);	
		}
		float offset = (Mathf.Sin(m_bobAngle) * BobScale);

		transform.localPosition = new Vector3(m_originalPosition.x, m_originalPosition.y + offset, m_originalPosition.z);

		transform.Rotate(new Vector3(0f, RotationSpeed, 0f) * GameTime.Instance.DeltaTime());
	}
}
