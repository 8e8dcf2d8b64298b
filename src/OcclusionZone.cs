/*
 * Marks a box-shaped zone, centred on its position and sized by its local scale, and holds the
 * mesh renderers and particle systems placed in it. SetObjectsToRender switches those on or off as
 * a group. AddObjectToZone fills the lists by matching scene objects on name, parent name and
 * position; the zone manager calls it while loading and later drives visibility. In the editor,
 * gizmo code draws the zone boxes, gives each zone family a random colour, and greys the zones
 * listed as visible from the selected one.
 */
using UnityEngine;
using System.Collections.Generic;

public class OcclusionZone : MonoBehaviour
{
    /// <summary>
    /// Zones whose contents also show while the camera is inside this zone; empty entries are
    /// allowed and skipped.
    /// </summary>
    [SerializeField]
    private OcclusionZone[] VisibleZones;

    /// <summary>
    /// Index among the manager's zone root children, used as this zone's bit in the visibility
    /// mask.
    /// </summary>
    public int CurrentZoneIndex { get; set; }

    // Getters
    public OcclusionZone[] GetVisibleZones()
    {
        return VisibleZones;
    }

    /// <summary>
    /// Set in Awake by GetComponent on the same object, so it is this zone itself;
    /// SetObjectsToRender must not run before Awake.
    /// </summary>
    private OcclusionZone m_currentZone;
    private List<MeshRenderer> m_objectList = new List<MeshRenderer>();
    private List<ParticleSystem> m_particleList = new List<ParticleSystem>();

    private Color m_boxCol = Color.black;

    /// <summary>
    /// The last state passed to SetObjectsToRender, starting true. The manager reads it so that it
    /// toggles only on a change.
    /// </summary>
    private bool m_objectToRender = true;

    public Color BoxColour
    {
        get
        {
            return m_boxCol;
        }
        set
        {
            m_boxCol = value;
        }
    }

    public bool ObjectsShouldRender()
    {
        return m_objectToRender;
    }

    public void SetObjectsToRender(bool toRender)
    {
        m_objectToRender = toRender;
        
        if (toRender)
        {
            m_currentZone.ShowObjects();
        }
        else
        {
            m_currentZone.HideObjects();
        }
    }

    void Awake()
    {
        m_currentZone = GetComponent<OcclusionZone>();
    }

    void Start()
    {
    }
	
    // Update is called once per frame
	void Update ()
    {

	}

    private void ShowObjects()
    {
        for (int i = 0; i < m_objectList.Count; ++i )
        {
            m_objectList[i].enabled = true;
        }

        for (int i = 0; i < m_particleList.Count; ++i)
        {
            m_particleList[i].gameObject.SetActive(true);
        }
    }

    private void HideObjects()
    {
        for (int i = 0; i < m_objectList.Count; ++i)
        {
            m_objectList[i].enabled = false;
        }

        for (int i = 0; i < m_particleList.Count; ++i)
        {
            m_particleList[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Adds the first MeshRenderer whose name matches, whose parent is named parentName or which
    /// has no parent, and whose position is within 0.001 of (x, y, z) on every axis. Particle
    /// systems are searched the same way only when no renderer matches. At most one object is added
    /// per call, and none when nothing matches.
    /// </summary>
    public void AddObjectToZone(string objName, string parentName, float x, float y, float z)
    {
        Object[] objs = Object.FindObjectsOfType(typeof(MeshRenderer));
        for (int i = 0; i < objs.Length; i++)
        {
            MeshRenderer mesh = objs[i] as MeshRenderer;
            // An object with no parent matches whatever parentName is.
            if (mesh.name == objName &&
                (mesh.transform.parent == null || mesh.transform.parent.name == parentName))
            {
                if (OcclusionZoneManager.WithinTolerance(mesh.transform.position.x, x))
                {
                    if (OcclusionZoneManager.WithinTolerance(mesh.transform.position.y, y))
                    {
                        if (OcclusionZoneManager.WithinTolerance(mesh.transform.position.z, z))
                        {
                            m_objectList.Add(mesh);
                            return;
                        }
                    }
                }
            }
        }

        objs = Object.FindObjectsOfType(typeof(ParticleSystem));
        for (int i = 0; i < objs.Length; i++)
        {
            ParticleSystem part = objs[i] as ParticleSystem;
            if (part.name == objName &&
                (part.transform.parent == null || part.transform.parent.name == parentName))
            {
                if (OcclusionZoneManager.WithinTolerance(part.transform.position.x, x))
                {
                    if (OcclusionZoneManager.WithinTolerance(part.transform.position.y, y))
                    {
                        if (OcclusionZoneManager.WithinTolerance(part.transform.position.z, z))
                        {
                            m_particleList.Add(part);
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// With ShowAllZones off, climbs to the topmost ancestor that has an OcclusionZone and draws
    /// every zone under it in that ancestor's colour. With it on, draws only this zone in its own
    /// colour.
    /// </summary>
    private void DrawBoxes()
    {
        OcclusionZone root = gameObject.GetComponent<OcclusionZone>();
        OcclusionZone parent = null;

        if (!OcclusionZoneManager.ShowAllZones)
        {
            do
            {
                parent = null;
                if (root.transform.parent != null)
                {
                    parent = root.transform.parent.GetComponent<OcclusionZone>();
                }
                if (parent != null)
                {
                    root = parent;
                }
            }
            while (parent != null);

            OcclusionZone[] zones = root.GetComponentsInChildren<OcclusionZone>();
            foreach (OcclusionZone zone in zones)
            {
                zone.DrawBox(root);
            }
        }
        else
        {
            root.DrawBox(root);
        }
    }

    private void DrawBox(OcclusionZone parentZone)
    {
        // Black is the unset default, so a colour is picked once and stored on the zone. Each
        // channel runs from 10/255 to 1, and alpha is 120/255, about 0.47.
        if (parentZone.BoxColour == Color.black)
        {
            parentZone.BoxColour = new Color((Random.Range(10.0f, 255.0f) / 255.0f),
                                        (Random.Range(10.0f, 255.0f) / 255.0f),
                                        (Random.Range(10.0f, 255.0f) / 255.0f),
                                        120.0f / 255.0f);
        }

        // m_overrideToGrey is static, so it greys every zone drawn while it is set.
        Gizmos.color = !m_overrideToGrey ? parentZone.BoxColour : new Color(0.6f, 0.6f, 0.6f, 0.40f);
        Gizmos.DrawCube(transform.position, transform.localScale);
    }

    void OnDrawGizmos()
    {
        if (OcclusionZoneManager.ShowAllZones)
        {
            DrawBoxes();
        }
    }
    
    /// <summary>
    /// Selection draws this zone's family in colour and the families of its visible zones in grey.
    /// The flag is reset afterwards so ordinary drawing stays coloured.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (!OcclusionZoneManager.ShowAllZones)
        {
            DrawBoxes();
        }

        m_overrideToGrey = true;
        foreach (OcclusionZone zone in VisibleZones)
        {
            if (zone)
            {
                zone.DrawBoxes();
            }
        }
        m_overrideToGrey = false;
    }
    
    private static bool m_overrideToGrey = false;
}
