/*
 * Keeps a gaze cursor in front of the current camera, facing the camera. A ray on the MenuHint
 * layer, up to 1000 units, sets the cursor's distance; with no hit, ZOffset is used. The distance
 * is eased toward that target each frame. Scale grows with distance, except over the collider
 * named "Quad-Tablet", where the cursor is highlighted and held at a small fixed scale.
 */
using UnityEngine;

public class MenuHint : MonoBehaviour {
	
	[SerializeField]private Color HighlightColour = Color.green;
	[SerializeField]private Color NonHighlightColour = Color.white;
	[SerializeField]private MeshRenderer SaveSpinner;
	[SerializeField]private float ScaleFactor = 140.0f;
	[SerializeField]private float MinZ = 6.0f;
	[SerializeField]private float MinScale = 0.03f;

	private float m_currentZ;
	[SerializeField]private float ZOffset = 2.0f;
	private bool m_hintOverride = false;

	public void SetHighlight(bool set)
	{
		if(set)
		{
			renderer.material.color = HighlightColour;
		}
		else
		{
			renderer.material.color = NonHighlightColour;
		}
	}

	public void Saving(bool enable)
	{
		SaveSpinner.gameObject.SetActive(enable);
	}

	private void Start()
	{
		m_currentZ = ZOffset;
	}
	
	private void Update ()
	{
		Transform camTransform = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform;
		float offset = ZOffset;

		RaycastHit hit;

		Ray ray = new Ray(camTransform.position,camTransform.forward);

		m_hintOverride = false;
		if(Physics.Raycast(ray,out hit, 1000.0f, LayerMask.GetMask("MenuHint")))
		{
			offset = (hit.point - camTransform.position).magnitude;

			if(hit.collider.gameObject.name == "Quad-Tablet")
			{
				m_hintOverride = true;
			}
		}
		// The factor 20·dt closes about a third of the gap per frame at 60 fps.
		m_currentZ = Mathf.Lerp(m_currentZ, offset,20.0f * GameTime.Instance.DeltaTime());

		transform.position = camTransform.position;
		transform.position += camTransform.forward * m_currentZ;

		transform.LookAt(camTransform.position);

		// For example, a local z of 20 with MinZ 6, ScaleFactor 140 and MinScale 0.03 gives 14/140
		// + 0.03 = 0.13.
		float scale = ((transform.localPosition.z - MinZ) / ScaleFactor) + MinScale;

		if(m_hintOverride)
		{
			SetHighlight(true);
			scale = 0.008f;
		}

		// Distances close enough to make the formula negative are clamped to zero scale.
		if(scale < 0.0f)
		{
			scale = 0.0f;
		}

		transform.localScale = new Vector3(scale,scale,scale);

	}
}
