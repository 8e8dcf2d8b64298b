/*
 * Shows an FTUE tooltip text and arrow; it removes both when FTUE is 0 or the game is in the
 * frontend, and fades the whole tooltip out just before the race starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolTips : MonoBehaviour 
{
	[SerializeField]
	private Text TextMesh;
	[SerializeField]
	private MeshRenderer Arrow;

	const float FadeSpeed = 2.0f;

	private float m_currentAlpha = 1.0f;

	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
		if (ProfileManager.Instance.FTUE ==  0 ||
			(GameEntry.Instance && GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend)) 
        {
            // Both must still be set, so the removal happens once; the early return keeps the fade
            // below from touching the nulled references.
            if (TextMesh && Arrow)
            {
                Destroy(TextMesh.gameObject);
                TextMesh = null;
                Destroy(Arrow.gameObject);
                Arrow = null;
            }

			return;
		}

		if(Gameplay.Instance && Gameplay.Instance.PreRaceStartTimer() < 1.0f)
		{
			// At 2 alpha per second the fade from 1 takes half a second, after which the whole
			// object is destroyed.
			m_currentAlpha -= FadeSpeed * GameTime.Instance.DeltaTime();

			if(m_currentAlpha <= 0.0f)
			{
				Destroy(gameObject);
				return;
			}

			TextMesh.color = new Color(TextMesh.color.r, TextMesh.color.g, TextMesh.color.b, m_currentAlpha);
			
			Color col = TextMesh.GetComponent<Outline>().effectColor;
			col.a = m_currentAlpha*0.25f;

			TextMesh.GetComponent<Outline>().effectColor = col;
			
			Color arrowCol = Arrow.material.GetColor("_Color");
			Arrow.material.SetColor("_Color", new Color(arrowCol.r, arrowCol.g, arrowCol.b, m_currentAlpha));
		}
	}
}
