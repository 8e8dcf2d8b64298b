/*
 * Loads track definitions from a Tracks XML resource into TrackData values. It also offers editor
 * helpers that add scene files found on disk and write the list back out as XML. ParseTracks fills
 * a list and registers trophy tracks with the championship mode. CreateTracksForEditor combines
 * that parse with a folder scan, and CreateTrackList writes a list in the attribute layout
 * ParseTracks reads. The instance methods look tracks up in the parsed list by name, scene,
 * environment or index.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.IO;

public class TrackList : MonoBehaviour {

    /// <summary>
    /// Filled only by ParseTracksIntoTracklist; lookups that fall back to element 0 throw if the
    /// list is empty.
    /// </summary>
    private List<TrackData> m_trackDataList = new List<TrackData>();
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// A value type, so the lookups below return copies, and changing a returned track does not
    /// change the list.
    /// </summary>
    public struct TrackData
    {
        public string Name;
        public string Env;
        public string Scene;
        public bool DebugTrack;
        public bool EnableHeadlights;
        /// <summary>
        /// Together with TrophyIndex, places the track in the championship mode when both are given
        /// and the grouping is non-zero.
        /// </summary>
        public int TrophyGrouping;
        public int TrophyIndex;
        public bool BombTrack;
        public int AISpeedIncrease;
    }

    /// <summary>
    /// Starts from the XML tracks, then scans filePath followed by \Env1, \Env2 and so on, stopping
    /// at the first missing folder. Example: a file Env2\Beach.unity with no XML entry whose Scene
    /// is Beach adds a track with Name and Scene Beach and Env Env2.
    /// </summary>
    public static void CreateTracksForEditor(string filePath, ref List<TrackData> tracks)
    {
        //Stores the track data
        bool morePaths = false;
        int folderPathIndex = 1;

        ParseTracks(ref tracks);

        do
        {
            string folderPath = "\\Env" + folderPathIndex;
            morePaths = Directory.Exists(filePath + folderPath);

            if (morePaths)
            {
                DirectoryInfo dir = new DirectoryInfo(filePath + folderPath);
                FileInfo[] info = dir.GetFiles();

                if (info.Length > 0)
                {
                    foreach (FileInfo f in info)
                    {
                        if (f.Extension == ".unity")
                        {
                            string getName = f.Name;
                            getName = getName.Remove(getName.Length - f.Extension.Length);
                            int currentIndex = 0;

                            //Look through all stored scenes and try to match it
                            for (currentIndex = 0; currentIndex < tracks.Count; ++currentIndex)
                            {
                                // Matching is by Scene only, so a scene present in two Env folders
                                // is added once, from the lower-numbered folder.
                                if (tracks[currentIndex].Scene == getName)
                                {
                                    break;
                                }
                            }

                            if (currentIndex == tracks.Count)
                            {
                                //This scene wasn't found from the xml, add it to the scene

                                TrackData trackToAdd = new TrackData();
                                trackToAdd.Name = getName;
                                trackToAdd.Scene = getName;
                                trackToAdd.Env = "Env" + folderPathIndex;
                                trackToAdd.DebugTrack = false;
                                // Tracks added this way default to headlights on, whereas
                                // ParseTracks treats a missing attribute as off.
                                trackToAdd.EnableHeadlights = true;

                                trackToAdd.TrophyGrouping = 0;
                                trackToAdd.TrophyIndex = 0;
                                trackToAdd.BombTrack = false;
                                trackToAdd.AISpeedIncrease = 0;

                                tracks.Add(trackToAdd);
                            }
                                                    
                        }
                    }
                }

                // A folder that exists but is empty still advances the index, so scanning
                // continues past it.
                folderPathIndex++;
            }
        } while (morePaths != false);
    }

    /// <summary>
    /// FileMode.Create overwrites any existing file. Booleans are written as 1 or 0 and integers as
    /// decimal text, the forms ParseTracks reads back.
    /// </summary>
    public static void CreateTrackList(ref List<TrackData> tracks)
    {
        //Store them in the file again
        FileStream fileStrm = new FileStream("Assets\\Game\\Resources\\Tracks.xml", System.IO.FileMode.Create);

        XmlTextWriter xmlTRW = new XmlTextWriter(fileStrm, Encoding.UTF8);
        xmlTRW.Formatting = System.Xml.Formatting.Indented;
        xmlTRW.Indentation = 4;

        //Set settings
        xmlTRW.WriteStartDocument();

        //TrackList
        xmlTRW.WriteStartElement("TrackList");

        foreach (TrackData t in tracks)
        {
            xmlTRW.WriteStartElement("Track");
            xmlTRW.WriteAttributeString("Name", t.Name);
            xmlTRW.WriteAttributeString("Scene", t.Scene);
            xmlTRW.WriteAttributeString("Env", t.Env);
            xmlTRW.WriteAttributeString("DebugTrack", t.DebugTrack ? "1" : "0");
            xmlTRW.WriteAttributeString("EnableHeadlights", t.EnableHeadlights ? "1" : "0");

            xmlTRW.WriteAttributeString("TrophyGrouping", t.TrophyGrouping.ToString());
            xmlTRW.WriteAttributeString("TrophyIndex", t.TrophyIndex.ToString());
            xmlTRW.WriteAttributeString("BombTrack", t.BombTrack ? "1" : "0");
            xmlTRW.WriteAttributeString("AISpeedIncrease", t.AISpeedIncrease.ToString());


            xmlTRW.WriteEndElement();
        }

        //End tracklist
        xmlTRW.WriteEndElement();

        xmlTRW.Flush();
        fileStrm.Close();
    }
    public void ParseTracksIntoTracklist()
    {
        ParseTracks(ref m_trackDataList);
    }

    /// <summary>
    /// Appends to trackList rather than replacing it, so parsing into the same list twice
    /// duplicates every track. A missing resource leaves the list unchanged.
    /// </summary>
    public static void ParseTracks(ref List<TrackData> trackList)
    {
        //Load the tracks from the xml
        string filePath = "Tracks";
        // Resources.Load takes the path without extension, relative to a Resources folder, which
        // matches where CreateTrackList writes Tracks.xml.
        TextAsset asset = (TextAsset)Resources.Load(filePath);
        if (asset == null)
        {
            return;
        }

        XmlDocument xml = new XmlDocument();
        // With a null resolver, no external resources are fetched while parsing.
        xml.XmlResolver = null;
        xml.LoadXml(asset.text);
        XmlNodeList node = xml.SelectNodes("TrackList");
        // Each child of the first TrackList element is read as a track. Name, Env and Scene are
        // required, and a missing one throws when its Value is read.
        node = node[0].ChildNodes;

        for (int i = 0; i < node.Count; ++i)
        {
            TrackData newTrack = new TrackData();
            // Counts how many of the two trophy attributes are present; registration below needs
            // both.
            int bCreateTrophyLevelname = 0;

            newTrack.Name = node[i].Attributes["Name"].Value;
            newTrack.Env = node[i].Attributes["Env"].Value;
            newTrack.Scene = node[i].Attributes["Scene"].Value;

            newTrack.DebugTrack = false;
            if (node[i].Attributes["DebugTrack"] != null)
            {
                newTrack.DebugTrack = node[i].Attributes["DebugTrack"].Value == "1" ? true : false;
            }

            newTrack.EnableHeadlights = false;
            if (node[i].Attributes["EnableHeadlights"] != null)
            {
                newTrack.EnableHeadlights = node[i].Attributes["EnableHeadlights"].Value == "1" ? true : false;
            }

            newTrack.TrophyGrouping = 0;
            if (node[i].Attributes["TrophyGrouping"] != null)
            {
                // int.Parse throws on text that is not an integer.
                int trophyGrouping = int.Parse(node[i].Attributes["TrophyGrouping"].Value);
                newTrack.TrophyGrouping = trophyGrouping;
                ++bCreateTrophyLevelname;
            }

            if (node[i].Attributes["TrophyIndex"] != null)
            {
                int trophyIndex = int.Parse(node[i].Attributes["TrophyIndex"].Value);
                newTrack.TrophyIndex = trophyIndex;
                ++bCreateTrophyLevelname;
            }

            newTrack.BombTrack = false;
            if (node[i].Attributes["BombTrack"] != null)
            {
                newTrack.BombTrack = node[i].Attributes["BombTrack"].Value == "1" ? true : false;
            }

            newTrack.AISpeedIncrease = 0;
            if (node[i].Attributes["AISpeedIncrease"] != null)
            {
                newTrack.AISpeedIncrease = int.Parse(node[i].Attributes["AISpeedIncrease"].Value);
            }


            // Registration also needs GameSystem and its championship mode to exist. Example:
            // TrophyGrouping 2 and TrophyIndex 3 pass grouping 2, cast to the enum, index 3 and
            // the scene to AddLevelName; grouping 0 registers nothing.
            if (GameSystem.Instance && GameSystem.Instance.GetChampionshipMode() && bCreateTrophyLevelname == 2 &&
                newTrack.TrophyGrouping != 0)//make sure the grouping information is correct, Other wise it is a zero grouping.
            {
                GameSystem.Instance.GetChampionshipMode().
                    AddLevelName((ChampionshipMode.TrophyGroupingType)newTrack.TrophyGrouping, newTrack.TrophyIndex,
                    newTrack.Scene);
            }
            
            trackList.Add(newTrack);
        }
    }

    /// <summary>
    /// Returns the first track whose Name matches. With no match it returns the first track, so
    /// callers cannot tell a miss from a real match.
    /// </summary>
    public TrackData GetTrackByString(string title)
    {
        foreach(TrackData td in m_trackDataList)
        {
            if(td.Name == title)
            {
                return td;
            }
        }

        return m_trackDataList[0];
    }
    /// <summary>
    /// Uses the same filter as GetTracksByEnv, excluding debug and bomb tracks, so the count equals
    /// what that method appends.
    /// </summary>
    public int GetNumTracksByEnv(string envString)
    {
        int trackCount = 0;
        for (int i = 0; i < m_trackDataList.Count; ++i)
        {
            if (m_trackDataList[i].Env == envString)
            {
                if (m_trackDataList[i].DebugTrack == false)
                {
                    if (!m_trackDataList[i].BombTrack)
                    {
                        trackCount++;
                    }
                }
            }
            
        }
        
        return trackCount;
    }
    /// <summary>
    /// Appends to tracks without clearing it.
    /// </summary>
    public void GetTracksByEnv(ref List<TrackData> tracks, string envString)
    {
        for (int i = 0; i < m_trackDataList.Count; ++i)
        {
            if (m_trackDataList[i].Env == envString)
            {
                if (m_trackDataList[i].DebugTrack == false)
                {
                    if (!m_trackDataList[i].BombTrack)
                    {
                        tracks.Add(m_trackDataList[i]);
                    }
                }
            }

        }
    }

    /// <summary>
    /// On a match, index is set to its position; on a miss, index is -1 while the first track is
    /// still returned.
    /// </summary>
    public TrackData GetTrackByString(string title, ref int index)
    {
        for (int i = 0; i < m_trackDataList.Count; ++i )
        {
            if (m_trackDataList[i].Name == title)
            {
                index = i;
                return m_trackDataList[i];
            }

        }
        index = -1;
        return m_trackDataList[0];
    }

    /// <summary>
    /// Matches Scene instead of Name, with the same first-track fallback.
    /// </summary>
    public TrackData GetTrackBySceneName(string title)
    {
        foreach (TrackData td in m_trackDataList)
        {
            if (td.Scene == title)
            {
                return td;
            }
        }

        return m_trackDataList[0];
    }

    /// <summary>
    /// Has no range check beyond List's own, which throws outside 0..Count-1.
    /// </summary>
    public TrackData GetTrackByIndex(int index)
    {
        return m_trackDataList[index];
    }

    public int GetTotalTracks()
    {
        return m_trackDataList.Count;
    }
}
