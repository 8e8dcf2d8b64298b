using UnityEngine;
using System.Collections;

public class SkidTrail : MonoBehaviour 
{

	[SerializeField]
	private float persistTime;
	[SerializeField]
	private float fadeDuration;

	private float startAlpha;

	private IEnumerator m_updateRoutine;

	void OnEnable()
	{
		m_updateRoutine = UpdateSkid();
		StartCoroutine(m_updateRoutine);
	}

	void OnDisable()
	{
		if(m_updateRoutine != null)
		{
			StopCoroutine(m_updateRoutine);
			m_updateRoutine = null;
		}
	}

	/// <summary>
	/// This loops through wait, persist and fade, then returns the object to the pool. Disabling
	/// the object stops the loop, and enabling it restarts from the beginning.
	/// </summary>
	IEnumerator UpdateSkid()
	{
		while(true)
		{
			//pause for a second, let the skidmark get completely set in place...
			yield return new WaitForSeconds(1.0f);

			// The colour is captured after the one second settle, so the fade always starts from
			// that colour.
			Color startCol = renderer.material.color;
			//let the skidmarks live
			yield return new WaitForSeconds(persistTime);

			//start to fade out over fadeDuration
			float time = Time.time;
			while(Time.time < time + fadeDuration)
			{
				float t = Mathf.InverseLerp(time, time + fadeDuration, Time.time);

				renderer.material.color = startCol * new Color(1, 1, 1, 1 - t);

				yield return null;
			}
			PlayerManager.Instance.FreeSkid(gameObject);
		}
	}
}
