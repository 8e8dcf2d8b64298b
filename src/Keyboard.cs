/*
 * Drives an on-screen keyboard for typing a name of up to eight characters into a TextMesh, with
 * keys picked by gaze. Each frame, a ray from the current camera toward the menu hint object
 * selects a key on the Keyboard layer. A highlighter eases toward that key and the key's label
 * flashes. Button A types the key and Button X deletes. Key labels come from two tables indexed by
 * row and by child position, and CAPS switches between them.
 */
using UnityEngine;

public class Keyboard : MonoBehaviour
{
	/// <summary>
	/// Compared against a squared distance, so the highlighter snaps once it is within about 0.063
	/// units.
	/// </summary>
	private const float SnapDistance = 0.004f;
	private const float HighlighterSpeed = 6.0f;
	[SerializeField]private GameObject[] Row;
	[SerializeField]private GameObject KeyHighlighter;

	/// <summary>
	/// Indexed by Row index and child position, so there can be at most five rows of thirteen keys;
	/// empty entries fill unused slots.
	/// </summary>
	private string[,] m_rowLower = {{"1","2","3","4","5","6","7","8","9","0","-","=","`"},
									{"q","w","e","r","t","y","u","i","o","p","[","]","\\"},
									{"a","s","d","f","g","h","j","k","l",";","'",string.Empty, string.Empty},
									{"z","x","c","v","b","n","m",",",".","/","CAPS",string.Empty, string.Empty},
									{"Space","<Bksp",string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty}};
									
	private string[,] m_rowUpper = {{"1","2","3","4","5","6","7","8","9","0","-","=","`"},
									{"Q","W","E","R","T","Y","U","I","O","P","[","]","\\"},
									{"A","S","D","F","G","H","J","K","L",";","'",string.Empty, string.Empty},
									{"Z","X","C","V","B","N","M",",",".","/","CAPS",string.Empty, string.Empty},
									{"Space","<Bksp",string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty}};
	
	private Vector3 m_currentHighlightPosition;
	private TextMesh m_strToChange;
	private float m_flashTime;
	private float FlashTimeSpeed = 0.5f;
	private GameObject m_lastKey;
	private GameObject m_prevKey;
	private bool m_isLowerCase = true;
	private Ray m_keyboardRay;

	/// <summary>
	/// Sets the TextMesh being edited; this must be called before typing, since key input writes to
	/// it.
	/// </summary>
	public void EnableKeyboard(ref TextMesh textToChange,bool enable)
	{
		gameObject.SetActive(enable);

		foreach(GameObject row in Row)
		{
			row.SetActive(enable);
		}
		m_strToChange = textToChange;
	}
	
	private void Start () 
	{
		SetupKeyboard(true);

	}

	private void Update()
	{
		UpdateHeadTracking();
		UpdateKeyHighlighter();
		UpdateKeyboardMovement();
		FlashKey();
		CheckForKeyInput();
	}

	private void UpdateHeadTracking()
	{
		// The previous key is kept so FlashKey can make its label visible again when the gaze
		// moves away.
		m_prevKey = m_lastKey;

		RaycastHit hit;
		
		Vector3 cameraToFrontendMenu = (FEMManager.Instance.MenuHintObject.transform.position - CameraManager.Instance.GetCurrentCamera().transform.position).normalized;
 
		m_keyboardRay = new Ray(CameraManager.Instance.GetCurrentCamera().transform.position,cameraToFrontendMenu);

		if(Physics.Raycast(m_keyboardRay ,out hit,Mathf.Infinity,LayerMask.GetMask("Keyboard")))
		{
			GameObject parent = hit.collider.gameObject;
			// The key's label is the first child of the hit collider. If the ray misses, the last
			// key stays selected.
			m_lastKey = parent.transform.GetChild(0).gameObject;
			m_currentHighlightPosition = parent.gameObject.transform.position;

			// Pulls the highlight 0.04 units toward the camera so it sits in front of the key.
			m_currentHighlightPosition -= cameraToFrontendMenu * 0.04f;
		}
	}

	private void UpdateKeyHighlighter()
	{
		Vector3 pos = KeyHighlighter.transform.position;
		// Eases about 10% of the way per frame at 60 fps.
		pos = Vector3.Lerp(pos,m_currentHighlightPosition,HighlighterSpeed * Time.deltaTime);

		if((pos - m_currentHighlightPosition).sqrMagnitude < SnapDistance)
		{
			pos = m_currentHighlightPosition;
		}

		KeyHighlighter.transform.position = pos;
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawRay(m_keyboardRay);
	}

	private void UpdateKeyboardMovement()
	{
		if(InputRemapper.Instance.GetButtonDown("Button X"))
		{
			SelectDeleteKey();
		}
	}

	/// <summary>
	/// Restores the label of a key the gaze has left, then toggles the current label on or off
	/// every half second.
	/// </summary>
	private void FlashKey()
	{
		if(m_prevKey && m_prevKey != m_lastKey)
		{
			m_prevKey.SetActive(true);
			m_prevKey = null;
		}

		m_flashTime += Time.deltaTime;

		if(m_flashTime > FlashTimeSpeed)
		{
			if(m_lastKey != null)
			{
				m_lastKey.SetActive(!m_lastKey.activeInHierarchy);
			}

			m_flashTime = 0.0f;
		}
	}

	private void CheckForKeyInput()
	{
		if(m_lastKey == null)
			return;

		if(InputRemapper.Instance.GetButtonDown("Button A"))
		{
			string buttonText = m_lastKey.GetComponent<TextMesh>().text;

			if(buttonText == "CAPS")
			{
				FEMManager.Instance.PlayAudio(FEMManager.FEMAudioClip.OptionSelect);
				SetupKeyboard(!m_isLowerCase);
				return;
			}
			else if(buttonText == "<Bksp") 
			{
				SelectDeleteKey();
				return;
			}

			// The first typed character sets the entered-name flag in player 0's data.
			ProfileManager.PlayerData data = ProfileManager.Instance.GetPlayerData(0);
			if(data.m_enteredName == 0)
			{
				data.m_enteredName = 1;
				ProfileManager.Instance.SetPlayerData(0,ref data);
			}
				
			FEMManager.Instance.PlayAudio(FEMManager.FEMAudioClip.OptionSelect);
			// Characters past eight are dropped, though the select sound still plays.
			if(m_strToChange.text.Length < 8)
			{
				if(buttonText == "Space")
				{
					buttonText = " ";
				}
				m_strToChange.text += buttonText;
			}
		}
	}

	/// <summary>
	/// Does nothing unless a key is under the gaze. While the entered-name flag is still zero, the
	/// whole text is cleared; after that, one character is removed at a time.
	/// </summary>
	private void SelectDeleteKey()
	{
		if(m_lastKey == null)
			return;

		if(m_strToChange.text.Length > 0)
		{
			FEMManager.Instance.PlayAudio(FEMManager.FEMAudioClip.MenuBack);

			if(ProfileManager.Instance.GetPlayerData(0).m_enteredName == 0)
			{
				m_strToChange.text = string.Empty;
			}
			else
			{
				m_strToChange.text = m_strToChange.text.Remove(m_strToChange.text.Length - 1);
			}
		}
	}

	/// <summary>
	/// Rewrites every key label from the chosen table and sends the highlighter back to the first
	/// row.
	/// </summary>
	private void SetupKeyboard(bool lowerCase)
	{
		m_isLowerCase = lowerCase;

		if(lowerCase)
		{
			for(int i = 0; i < Row.Length; ++ i)
			{
				for(int k = 0; k < Row[i].transform.childCount; ++ k)
				{
					GameObject child = Row[i].transform.GetChild(k).gameObject;
					child.transform.GetChild(0).gameObject.GetComponent<TextMesh>().text = m_rowLower[i,k];
				}
			}
		}
		else
		{
			for(int i = 0; i < Row.Length; ++ i)
			{
				for(int k = 0; k < Row[i].transform.childCount; ++ k)
				{
					GameObject child = Row[i].transform.GetChild(k).gameObject;
					child.transform.GetChild(0).gameObject.GetComponent<TextMesh>().text = m_rowUpper[i,k];
				}
			}
		}

		m_currentHighlightPosition = Row[0].transform.gameObject.transform.position;
	}
}
