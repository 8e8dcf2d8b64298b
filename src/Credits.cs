/*
 * Loads credit entries from the "Credits" XML text resource and plays them as an endless upward
 * scroll of cloned TextMesh templates. Start parents the credits camera to this object's parent,
 * loads the list, and spawns the first entry. Each frame, Update moves every live line up and
 * destroys any line that passes the top extent. Whenever the newest line has risen one line
 * spacing above the spawn height, Update calls CreateText for the next entry. CreateText picks a
 * template from which fields the entry has, and wraps back to the first entry after the last.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class Credits : MonoBehaviour {
	/// <summary>
	/// Templates cloned by CreateText. Each needs a child at index 0 with its own TextMesh, because
	/// CreateText copies the clone's text into that child.
	/// </summary>
	[SerializeField]
	TextMesh Title0;
	[SerializeField]
	TextMesh Title1;
	[SerializeField]
	TextMesh Title2;
	[SerializeField]
	TextMesh Title2_Name1;
	[SerializeField]
	TextMesh Title2_Name2;

	/// <summary>
	/// Upward speed in local units per second. With the defaults, lines rise 0.08 in 0.4 seconds,
	/// so a new entry spawns about every 0.4 seconds.
	/// </summary>
	[SerializeField]
	float ScrollSpeed = 0.2f;
	[SerializeField]
	float TextLineSpace = 0.08f;

	int m_textIndex = 0;		// next credit entry to create
	
	/// <summary>
	/// Live clones in creation order, so the last element is always the newest and lowest line,
	/// which Update checks before spawning more.
	/// </summary>
	List<TextMesh> m_textList = new List<TextMesh>();
	
	/// <summary>
	/// A field stays null when its XML attribute is absent, and CreateText uses those nulls to
	/// choose the layout.
	/// </summary>
	public struct CreditData
	{
		public string title0;
		public string title1;
		public string title2;
		public string name;
	};
	List<CreditData> m_creditList = new List<CreditData>();
	
	/// <summary>
	/// True until the credit list wraps for the first time. While true, lines spawn at -0.2 instead
	/// of m_extents.x, so the first screen fills sooner.
	/// </summary>
	bool m_firstTextEntry = true;
	
	/// <summary>
	/// x is the spawn height after the first pass, and y is the height above which lines are
	/// destroyed.
	/// </summary>
	[SerializeField]
	Vector2 m_extents = new Vector2(-0.5f, 0.5f);
	
	// Use this for initialization
	void Start () {
		// Unlike OnEnable and ResetCamera, this does not check CameraManager.Instance for null.
		GameCamera cam = CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Credits);
		cam.transform.parent = transform.parent.transform;
		cam.transform.localPosition = new Vector3(0, 0, -1);

		// The list must load first: CreateText returns early on an empty list. Update spawns only
		// while m_textList has lines, so if this first call creates nothing, no credits ever
		// appear.
		LoadCreditsXML();
		CreateText();
	}
	
	public void ResetCamera()
	{
		if (CameraManager.Instance != null)
		{
			GameCamera cam = CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Credits);
			cam.transform.parent = transform.parent.transform;
			cam.transform.localPosition = new Vector3(0, 0, -1);
		}
	}
	
	void OnEnable()
	{
		if (CameraManager.Instance != null)
		{
			GameCamera cam = CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Credits);
			cam.transform.parent = transform.parent.transform;
			cam.transform.localPosition = new Vector3(0, 0, -1);
		}
	}
	
	void LoadCreditsXML()
	{
		// A missing resource leaves m_creditList empty, so no credits are shown.
		TextAsset textAsset = (TextAsset) Resources.Load("Credits");
		if (textAsset == null)
		{
			return;
		}
			
		XmlDocument xmlDoc = new XmlDocument(); // xmlDoc is the new xml document.
        xmlDoc.LoadXml(textAsset.text); // load the file.
		
		// Expects a root element named Credits. Each child node becomes one entry, and its Title0,
		// Title1, Title2 and Name attributes are read by name.
		XmlNodeList xmlNodeList = xmlDoc.SelectNodes("Credits");
		xmlNodeList = xmlNodeList[0].ChildNodes;
		for (int nodeIndex = 0; nodeIndex < xmlNodeList.Count; nodeIndex++)
		{
			CreditData enviroData = new CreditData();
			
			if (xmlNodeList[nodeIndex].Attributes["Title0"] != null)
				enviroData.title0 = xmlNodeList[nodeIndex].Attributes["Title0"].Value;
			if (xmlNodeList[nodeIndex].Attributes["Title1"] != null)
				enviroData.title1 = xmlNodeList[nodeIndex].Attributes["Title1"].Value;
			if (xmlNodeList[nodeIndex].Attributes["Title2"] != null)
				enviroData.title2 = xmlNodeList[nodeIndex].Attributes["Title2"].Value;
			if (xmlNodeList[nodeIndex].Attributes["Name"] != null)
				enviroData.name = xmlNodeList[nodeIndex].Attributes["Name"].Value;
			
			m_creditList.Add(enviroData);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		for (int i = 0; i < m_textList.Count; i++)
		{
			float newYPos = m_textList[i].transform.localPosition.y;
			
			newYPos += ScrollSpeed * Time.deltaTime;
			
			// If past the top of the screen - remove text
			if (newYPos > m_extents.y)
			{
				TextMesh mesh = m_textList[i];
				m_textList.RemoveAt(i);
				Object.Destroy(mesh.gameObject);
			}
			// update position 
			else
			{
				m_textList[i].transform.localPosition = new Vector3(m_textList[i].transform.localPosition.x, newYPos, m_textList[i].transform.localPosition.z);
			}
		}
		
		if (m_textList.Count > 0)
		{
			// With the defaults, the first pass spawns when the newest line passes -0.12, and
			// later passes spawn when it passes -0.42.
			float lowestExtent = m_firstTextEntry ? -0.2f : m_extents.x;
			// Two-line entries place both clones at the same height, so checking only the last
			// element is enough.
			if (m_textList[m_textList.Count - 1].transform.localPosition.y > lowestExtent + TextLineSpace)
			{
				CreateText();
			}
		}
	}
	
	void CreateText()
	{
		// No credit entries, no lines.
		if (m_creditList.Count == 0)
		{
			return;
		}
		
		// Wrapping makes the credits loop endlessly, and every later pass spawns at the bottom
		// extent.
		if (m_textIndex >= m_creditList.Count)
		{
			m_textIndex = 0;
			m_firstTextEntry = false;
		}
		
		float yPos = m_firstTextEntry ? -0.2f : m_extents.x;
		// An entry with title1 uses the Title1 template. Otherwise title0 uses Title0. With
		// neither, title2 goes alone on Title2 if there is no name, or on Title2_Name1 beside the
		// name on Title2_Name2.
		if (m_creditList[m_textIndex].title1 == null)
		{
			if (m_creditList[m_textIndex].title0 != null)
			{
				TextMesh text = UnityEngine.Object.Instantiate(Title0) as TextMesh;
				text.text = m_creditList[m_textIndex].title0;
				m_textList.Add(text);
				text.transform.parent = transform;
				text.transform.localPosition = new Vector3(0, yPos, -0.1f);
				text.transform.localRotation = Quaternion.identity;
				text.gameObject.SetActive(true);
				text.transform.GetChild(0).GetComponent<TextMesh>().text = text.text;
			}
			else if (m_creditList[m_textIndex].name == null)
			{
				TextMesh text = UnityEngine.Object.Instantiate(Title2) as TextMesh;
				text.text = m_creditList[m_textIndex].title2;
				m_textList.Add(text);
				text.transform.parent = transform;
				text.transform.localPosition = new Vector3(0, yPos, -0.1f);
				text.transform.localRotation = Quaternion.identity;
				text.gameObject.SetActive(true);
				text.transform.GetChild(0).GetComponent<TextMesh>().text = text.text;
			}
			else
			{
				TextMesh text = UnityEngine.Object.Instantiate(Title2_Name1) as TextMesh;
				text.text = m_creditList[m_textIndex].title2;
				m_textList.Add(text);
				text.transform.parent = transform;
				// The two halves sit at x -0.01 and 0.01 on the same line.
				text.transform.localPosition = new Vector3(-0.01f, yPos, -0.1f);
				text.transform.localRotation = Quaternion.identity;
				text.gameObject.SetActive(true);
				text.transform.GetChild(0).GetComponent<TextMesh>().text = text.text;
				
				TextMesh text2 = UnityEngine.Object.Instantiate(Title2_Name2) as TextMesh;
				text2.text = m_creditList[m_textIndex].name;
				m_textList.Add(text2);
				text2.transform.parent = transform;
				text2.transform.localPosition = new Vector3(0.01f, yPos, -0.1f);
				text2.transform.localRotation = Quaternion.identity;
				text2.gameObject.SetActive(true);
				text2.transform.GetChild(0).GetComponent<TextMesh>().text = text2.text;
			}
		}
		else
		{
			TextMesh text = UnityEngine.Object.Instantiate(Title1) as TextMesh;
			text.text = m_creditList[m_textIndex].title1;
			m_textList.Add(text);
			text.transform.parent = transform;
			text.transform.localPosition = new Vector3(0, yPos, -0.1f);
			text.transform.localRotation = Quaternion.identity;
			text.gameObject.SetActive(true);
			text.transform.GetChild(0).GetComponent<TextMesh>().text = text.text;
		}
		
		// Advances once per entry, even when the entry produced two clones.
		m_textIndex++;
	}
}
