/*
 * Pulses the brightness of matching materials on HighlightedObject and its children. The base
 * colour is multiplied by a factor between 1 and MaxBrightness, following the absolute sine of a
 * phase advanced by Speed.
 */
using UnityEngine;

public class Highlight : MonoBehaviour 
{
	[SerializeField]private float Speed = 1.0f;
	[SerializeField]private GameObject HighlightedObject;
	[SerializeField]private Material HighlightMaterial;
	[SerializeField]private float MaxBrightness = 1.8f;
	private Color m_defaultColour;
	private float m_angle;

	private void Start ()
	{
		m_defaultColour = HighlightMaterial.color;
		// A random starting phase keeps several highlights from pulsing in step.
		m_angle = Random.Range(0,2.0f * Mathf.PI);
	}
	
	private void Update () 
	{
		m_angle += GameTime.Instance.DeltaTime() * Speed;

		if(m_angle > 2.0f * Mathf.PI)
		{
			m_angle -= 2.0f * Mathf.PI;
		}

		// Children are gathered again every frame, so objects added later are picked up.
		Transform[] transforms = HighlightedObject.GetComponentsInChildren<Transform>();
		foreach(Transform t in transforms)
		{
			if(t.renderer != null)
			{
				for(int i = 0; i < t.renderer.materials.Length; i++)
				{
					if(t.renderer.materials[i].name.Contains(HighlightMaterial.name))
					{
						// For example, MaxBrightness 1.8 and a sine of 0.5 give 1 + 0.5·0.8 = 1.4
						// times the base colour.
						t.renderer.materials[i].color = m_defaultColour * (1.0f + Mathf.Abs(Mathf.Sin(m_angle) * (MaxBrightness - 1.0f)));
					}
				}
			}
		}
	}
}
