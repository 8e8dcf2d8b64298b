/*
 * Reads and writes a list of environments kept as XML: an EnvList root with Env children that
 * carry Index and Name attributes. The static ParseEnvs loads the "Environments" resource into a
 * caller's list. CreateEnvironmentsForEditor adds a blank-named entry for each track environment
 * not already listed, and CreateEnvironmentList writes the list back to the resource file. At
 * runtime, ParseEnvironments fills the instance list, which GetEnvByIndex and GetTotalEnvironments
 * read by list position.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;


public class EnvList : MonoBehaviour {
	
	public struct EnvData
	{
		/// <summary>
		/// EnvIndex is a string key, matched against TrackData.Env.
		/// </summary>
		public string EnvIndex; 		
		public string EnvName;
	};
	
	/// <summary>
	/// ParseEnvs appends without clearing, so each call to ParseEnvironments adds another copy of
	/// the whole file.
	/// </summary>
	private List<EnvData> m_environmentList = new List<EnvData>();
	
	void Start () {
	
	}
	
	void Update () {
	
	}
	
	// CALLED FROM EDITOR
	public static void CreateEnvironmentsForEditor(ref List<TrackList.TrackData> tracks, ref List<EnvList.EnvData> enviroList )
	{
		// The parsed entries are appended to whatever the list already holds. An added entry is
		// found by later tracks, so repeated Env values produce only one new entry.
		ParseEnvs(ref enviroList);
		for (int i = 0; i < tracks.Count; i++)
		{
			bool foundEnv = false;
			for (int j = 0; j < enviroList.Count; j++)
			{
				if (enviroList[j].EnvIndex == tracks[i].Env)
				{
					foundEnv = true;
					break;
				}
			}
			
			if (foundEnv == false)
			{
				EnvList.EnvData data = new EnvList.EnvData();
				// EnvName is left unset for a new environment.
				data.EnvIndex = tracks[i].Env;
				enviroList.Add(data);
			}
		}
	}
	
	// CALLED FROM EDITOR
	public static void CreateEnvironmentList(ref List<EnvList.EnvData> enviroList)
	{
		// FileMode.Create overwrites any existing file. The path is relative to the process
		// working directory.
		System.IO.FileStream fs = new System.IO.FileStream("Assets\\Game\\Resources\\Environments.xml", System.IO.FileMode.Create);
		System.Xml.XmlTextWriter textWriter = new System.Xml.XmlTextWriter(fs, System.Text.Encoding.UTF8);
		textWriter.Formatting = System.Xml.Formatting.Indented;
		textWriter.Indentation = 4;
		
		textWriter.WriteStartDocument();
		
		textWriter.WriteStartElement("EnvList");
		
		foreach (EnvData env in enviroList)
		{
			textWriter.WriteStartElement("Env");
			textWriter.WriteAttributeString("Index", env.EnvIndex);
			textWriter.WriteAttributeString("Name", env.EnvName);
			textWriter.WriteEndElement();
		}
		
		textWriter.WriteEndElement();
			
		// Flushing before closing the stream makes sure the buffered XML reaches the file.
		textWriter.Flush();
		fs.Close();
	}
	
	public void ParseEnvironments()
	{
		ParseEnvs(ref m_environmentList);
	}
	
	public static void ParseEnvs(ref List<EnvList.EnvData> enviroList)
	{
		string fileName = "Environments";
		TextAsset textAsset = (TextAsset) Resources.Load(fileName);
		if (textAsset == null)
		{
			return;
		}
		
		XmlDocument xmlDoc = new XmlDocument(); // xmlDoc is the new xml document.
        xmlDoc.LoadXml(textAsset.text); // load the file.
		
		XmlNodeList xmlNodeList = xmlDoc.SelectNodes("EnvList");
		xmlNodeList = xmlNodeList[0].ChildNodes;
		for (int nodeIndex = 0; nodeIndex < xmlNodeList.Count; nodeIndex++)
		{
			EnvData enviroData = new EnvData();
			// Every child node must have both Index and Name attributes.
			enviroData.EnvIndex = xmlNodeList[nodeIndex].Attributes["Index"].Value;
			enviroData.EnvName = xmlNodeList[nodeIndex].Attributes["Name"].Value;
			
			enviroList.Add(enviroData);
		}
	}
	
	/// <summary>
	/// index is a list position from 0 to GetTotalEnvironments() - 1, not an EnvIndex value.
	/// </summary>
	public EnvData GetEnvByIndex(int index)
	{
		return m_environmentList[index];
	}
	
	public int GetTotalEnvironments()
	{
		return m_environmentList.Count;
	}
}
