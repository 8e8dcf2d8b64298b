/*
 * Shows and hides groups of scene objects according to which zone box the culling camera is in.
 * LoadOcclusionZones reads a per-scene XML file from Resources, hands each listed object to its
 * matching zone, and starts the UpdateZones coroutine; ExportZones writes that file from the open
 * scene. Start numbers the zone root's children so each zone owns one mask bit, and Update keeps
 * the culling camera current. The coroutine builds the mask a few zones per frame, then applies it
 * to the zones and to the players (from index 1 up) standing in them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class OcclusionZoneManager : MonoBehaviour
{
    /// <summary>
    /// Parent of the zones the coroutine checks. Only its direct children are used, and each must
    /// have an OcclusionZone.
    /// </summary>
    [SerializeField]
    private GameObject ZoneRoot;
    
    private OcclusionZone[] m_zones;
    private Camera m_cullCam;

    private Bounds m_bounds = new Bounds();

    private List<Player> m_playerList;

    /// <summary>
    /// Every OcclusionZone's gizmo code reads this to choose between drawing all zones and drawing
    /// only the selected family.
    /// </summary>
    public static bool ShowAllZones = false;

    /// <summary>
    /// Strict test on one axis: 1.0 and 1.0005 match, 1.0 and 1.002 do not.
    /// </summary>
    public static bool WithinTolerance(float x, float y)
    {
        float delta = 0.001f;
        return Mathf.Abs(x - y) < delta;
    }

    void OnDestroy()
    {
        StopCoroutine(UpdateZones());
    }
    
    /// <summary>
    /// Zone indexes follow child order, so the third child gets CurrentZoneIndex 2 and therefore
    /// bit 2 of the mask.
    /// </summary>
    void Start()
    {
        if (ZoneRoot)
        {
            m_zones = new OcclusionZone[ZoneRoot.transform.childCount];
            for (int i = 0; i < ZoneRoot.transform.childCount; i++)
            {
                m_zones[i] = ZoneRoot.transform.GetChild(i).GetComponent<OcclusionZone>();
                m_zones[i].CurrentZoneIndex = i;
            }
        }
        
        // The player list is read once here, and the coroutine indexes into this same list.
        m_playerList = PlayerManager.Instance.GetPlayerList();
        
        m_cullCam = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0];
    }
	
	// Update is called once per frame
	void Update ()
    {
        // The camera is re-read every frame so culling follows the switchable camera while
        // ReplaySystem is enabled, and the current camera otherwise.
        if (ReplaySystem.Instance.enabled)
        {
            m_cullCam = CameraManager.Instance.GetCameraByType(CameraManager.CameraType.SwitchAbleCameras).m_cameraArray[0];
        }
        else
        {
            m_cullCam = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0];
        }
	}
        
    /// <summary>
    /// Never ends. Each pass builds a fresh mask, applies it to every zone, then waits a frame.
    /// </summary>
    IEnumerator UpdateZones()
    {        
        while (true)
        {
            int visibleZoneMask = 0;
            int zonesToCheck = 0;

            // Without a zone root, the coroutine idles one frame at a time.
            if (m_zones == null)
            {
                yield return null;
                continue;
            }
            else
            {
                while (zonesToCheck < m_zones.Length)
                {
                    OcclusionZone currentZone = m_zones[zonesToCheck];

                    // The shared m_bounds is reused as each zone's box: centred on the zone's
                    // position, sized by its local scale.
                    m_bounds.center = currentZone.transform.position;
                    m_bounds.size = currentZone.transform.localScale;

                    if (m_bounds.Contains(m_cullCam.transform.position))
                    {
                        // Zone indexes wrap at 32 through & 31, so zone 33 sets bit 1, the same
                        // bit as zone 1. C# also masks int shift counts to 5 bits, so the apply
                        // loop reads the bits the same way.
                        visibleZoneMask |= (1 << (zonesToCheck & 31));
                        
                        // Zones listed as visible from the camera's zone are added by their own
                        // indexes; empty entries are skipped.
                        OcclusionZone[] visibleZones = m_zones[zonesToCheck].GetVisibleZones();
                        for (int i = 0; i < visibleZones.Length; i++)
                            if (visibleZones[i])
                                visibleZoneMask |= (1 << (visibleZones[i].CurrentZoneIndex & 31));                        
                    }
                                       

                    // Players from index 1 up are given the zone whose box holds them. Where boxes
                    // overlap, a player ends on the highest index that holds them; a player
                    // outside every box keeps their last zone.
                    for (int i = 1; i < m_playerList.Count; ++i)
                    {
                        if (m_playerList[i] &&
                            m_playerList[i].CurrentOcclusionZone != zonesToCheck &&
                            m_bounds.Contains(m_playerList[i].transform.position))
                        {
                            m_playerList[i].CurrentOcclusionZone = zonesToCheck;
                        }
                    }

                    zonesToCheck++;
                    // Spreads the checks over frames. With 10 zones it waits a frame after zones 0
                    // to 3 and after 4 to 7, then checks 8 and 9 and applies the mask in the same
                    // frame. The camera can move between batches.
                    if ((zonesToCheck % 4) == 0)
                        yield return null; 
                }
            }

            {
                for (int i = 0; i < m_zones.Length; i++)
                {
                    // A zone in the mask is switched on only when it is currently off. Player
                    // rendering below is set on every pass once the race has started.
                    if ((visibleZoneMask & (1 << i)) != 0)
                    {
                        if (!m_zones[i].ObjectsShouldRender())
                        {
                            m_zones[i].SetObjectsToRender(true);
                        }

                        if (Gameplay.Instance && Gameplay.Instance.RaceStarted())
                        {
                            for (int j = 1; j < m_playerList.Count; ++j)
                            {
                                if (m_playerList[j] &&
                                    m_playerList[j].CurrentOcclusionZone == i)
                                {
                                    m_playerList[j].EnableRendering(true);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A zone outside the mask is hidden, and once the race has started so are
                        // the players whose zone it is.
                        if (m_zones[i].ObjectsShouldRender())
                        {
                            m_zones[i].SetObjectsToRender(false);
                        }

                        if (Gameplay.Instance && Gameplay.Instance.RaceStarted())
                        {
                            for (int j = 1; j < m_playerList.Count; ++j)
                            {
                                if (m_playerList[j] &&
                                    m_playerList[j].CurrentOcclusionZone == i)
                                {
                                    m_playerList[j].EnableRendering(false);
                                }
                            }
                        }
                    }
                }
            }
            yield return null;
        }
    }
    
    /// <summary>
    /// Editor-side export. It creates the folder, then writes the file, replacing any existing one.
    /// There is one Zone element for each OcclusionZone in the scene that lists at least one
    /// visible zone, holding its name and position, and inside it one Object element for each
    /// renderer or particle object found within its box.
    /// </summary>
    public static void ExportZones(string trackName)
    {
        System.IO.Directory.CreateDirectory("Assets\\Game\\Resources\\Occlusion");
        string zonePath = "Assets\\Game\\Resources\\Occlusion\\OcclusionZone_" + trackName + ".xml";

        System.IO.FileStream fStream = new System.IO.FileStream(zonePath, System.IO.FileMode.Create);
        XmlTextWriter writer;
        writer = new XmlTextWriter(fStream, System.Text.Encoding.UTF8);
        writer.Formatting = Formatting.Indented;
        writer.Indentation = 4;
        writer.WriteStartDocument();
        writer.WriteStartElement("ZoneList");
        
        Object[] zones = Object.FindObjectsOfType(typeof(OcclusionZone));
        foreach (Object obj in zones)
        {
            OcclusionZone zone = (OcclusionZone)obj;

            if (zone.GetVisibleZones().Length == 0)
                continue;

            writer.WriteStartElement("Zone");
            writer.WriteAttributeString("Name", zone.name);
            // Written in the invariant culture, so the file parses back under any culture.
            writer.WriteAttributeString("PosX", zone.transform.position.x.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("PosY", zone.transform.position.y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("PosZ", zone.transform.position.z.ToString(CultureInfo.InvariantCulture));
            

            Bounds boundingBox = new Bounds();
            boundingBox.center = zone.transform.position;
            boundingBox.size = zone.transform.localScale;

            // Every scene GameObject is scanned again for each zone, so an object inside
            // overlapping boxes is listed under each of them.
            GameObject[] objects = Object.FindObjectsOfType<GameObject>();
            foreach (GameObject obj2 in objects)
            {
                if (obj2.GetComponent<MeshRenderer>() == null && obj2.GetComponent<ParticleSystem>() == null)
                {
                    continue;
                }

                // Only objects on layer 14 or layer 10 are exported.
                if (obj2.gameObject.layer != 14 &&
                    obj2.gameObject.layer != 10)
                {
                    continue;
                }

                if (boundingBox.Contains(obj2.transform.position))
                {
                    writer.WriteStartElement("Object");
                    writer.WriteAttributeString("Name", obj2.name);
                    // An unparented object gets an empty Parent. On load this still matches,
                    // because AddObjectToZone skips the parent-name test for objects that have no
                    // parent.
                    writer.WriteAttributeString("Parent", (obj2.transform.parent) ? obj2.transform.parent.name : string.Empty);
                    writer.WriteAttributeString("PosX", obj2.transform.position.x.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PosY", obj2.transform.position.y.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PosZ", obj2.transform.position.z.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }
        writer.WriteEndElement();
        // Flush pushes the writer's buffered text into the stream before the stream is closed.
        writer.Flush();
        fStream.Close();
    }

    public void LoadOcclusionZones(string sceneName)
    {
        // A Resources path without an extension, so it finds the file ExportZones wrote for the
        // same name under Resources/Occlusion.
        string zonePath = "Occlusion/OcclusionZone_" + sceneName;
        TextAsset zoneFile = (TextAsset)Resources.Load(zonePath);

        Object[] zones = Object.FindObjectsOfType(typeof(OcclusionZone));
        if (zoneFile != null)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the document loads without fetching external resources.
            doc.XmlResolver = null;
            doc.LoadXml(zoneFile.text);

            XmlNodeList zoneList = doc.SelectNodes("ZoneList");
            // Every child of the first ZoneList element is read as a zone with Name and PosX, PosY
            // and PosZ; a missing attribute throws when .Value is read.
            zoneList = zoneList[0].ChildNodes;

            for (int i = 0; i < zoneList.Count; i++)
            {
                string zoneName = zoneList[i].Attributes["Name"].Value;
                float posX = float.Parse(zoneList[i].Attributes["PosX"].Value, CultureInfo.InvariantCulture);
                float posY = float.Parse(zoneList[i].Attributes["PosY"].Value, CultureInfo.InvariantCulture);
                float posZ = float.Parse(zoneList[i].Attributes["PosZ"].Value, CultureInfo.InvariantCulture);

                // A file entry applies to each scene zone with the same name and a position within
                // 0.001 on every axis, the same test used for objects.
                for (int listObject = 0; listObject < zones.Length; listObject++)
                {
                    OcclusionZone obj = zones[listObject] as OcclusionZone;
                    if (obj.name == zoneName)
                    {
                        if (WithinTolerance(obj.transform.position.x, posX))
                        {
                            if (WithinTolerance(obj.transform.position.y, posY))
                            {
                                if (WithinTolerance(obj.transform.position.z, posZ))
                                {
                                    XmlNodeList objList = zoneList[i].SelectNodes("Object");
                                    for (int listObj = 0; listObj < objList.Count; listObj++)
                                    {
                                        string name2 = objList[listObj].Attributes["Name"].Value;
                                        string parent = objList[listObj].Attributes["Parent"].Value;
                                        float posX2 = float.Parse(objList[listObj].Attributes["PosX"].Value, CultureInfo.InvariantCulture);
                                        float posY2 = float.Parse(objList[listObj].Attributes["PosY"].Value, CultureInfo.InvariantCulture);
                                        float posZ2 = float.Parse(objList[listObj].Attributes["PosZ"].Value, CultureInfo.InvariantCulture);
                                        obj.GetComponent<OcclusionZone>().AddObjectToZone(name2, parent, posX2, posY2, posZ2);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Starts the coroutine whenever the scene has any zone, even with no file. Each call
        // starts another coroutine alongside any already running.
        if (zones.Length > 0)
        {
            StartCoroutine(UpdateZones());
        }
    }
}
