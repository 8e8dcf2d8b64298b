/*
 * Opens and closes a message board by animating its canvas's vertical scale. ShowBoard sets the
 * text and grows the scale from 0, HideBoard shrinks it, and Update moves it 2 units per second,
 * so each takes half a second; a fully closed board deactivates its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitingForPlayersBoard : MonoBehaviour 
{
    [SerializeField] GameObject Canvas;
    [SerializeField] Text DisplayText;

    string textToDisplay = string.Empty;

    private const float ShowTime = 2.0f;

    private bool m_showing;
    private float m_currentScale;

    public void ShowBoard()
    {
        // Calling again while already showing changes neither the text nor the growth.
        if (!m_showing)
        {
            SetupText();
            
            m_showing = true;
            m_currentScale = 0;
        }
    }

    public void HideBoard()
    {
        m_showing = false;
    }

    private void SetupText()
    {
        // With FTUE at 1, the text follows the practice stage; any other stage keeps the text set
        // before.
        if (ProfileManager.Instance.FTUE == 1)
        {
            if (FTUE.Instance.State == FTUE.FTUEState.Practice1)
            {
                textToDisplay = "Complete 1 lap";
            }
            else if (FTUE.Instance.State == FTUE.FTUEState.Practice2)
            {
                textToDisplay = "Race with others";
            }
            else if (FTUE.Instance.State == FTUE.FTUEState.Practice3)
            {
                textToDisplay = "Hit the balloons";
            }
            else if (FTUE.Instance.State == FTUE.FTUEState.Practice4)
            {
                textToDisplay = "Race and fire!";
            }
        }
        else
        {
            textToDisplay = "Waiting For Players..";
        }

        DisplayText.text = textToDisplay;
    }

	void Start () 
    {
	
	}
	
	void Update () 
    {
	    if (m_showing)
	    {
	        if (m_currentScale < 1.0f)
	        {
                m_currentScale += 2.0f * GameTime.Instance.DeltaTime();
	            if (m_currentScale >= 1)
	            {
	                m_currentScale = 1.0f;
	            }
	        }
	    }
	    else
	    {
	        // A board hidden at scale 0 stays active, and ShowBoard does not reactivate one this
	        // branch has turned off.
	        if (m_currentScale > 0)
	        {
                m_currentScale -= 2.0f * GameTime.Instance.DeltaTime();
	            if (m_currentScale <= 0)
	            {
	                gameObject.SetActive(false);
	            }
	        }
	    }

        Canvas.transform.localScale = new Vector3(1,m_currentScale,1);
	}
}
