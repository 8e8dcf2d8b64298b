/*
 * Holds references to a kart's racer, body, helmet, shadow and wheel objects and records the
 * starting "_LightColor" value of their materials. StoreMaterialColours reads each assigned
 * renderer, keeping the value from the first material that has that property. A flag makes later
 * calls return at once until Start clears it.
 */
using UnityEngine;


/// <summary>
/// Container class for kart models and geometry handling.
/// </summary>
public class KartGeometry : MonoBehaviour {
	public GameObject Helmet;

    public SkinnedMeshRenderer RacerRenderer;
    public MeshRenderer RacerRendererAlt;
    public MeshRenderer KartRenderer;
    public MeshRenderer HelmetRenderer;

	public GameObject KartShadow;
	
	public Animator RacerAnimator;


	public GameObject ParentRenderingObject;
    public Color StartRacerRendererColour;
    public Color StartRacerRendererAltColour;
    public Color StartKartRendererColour;
    public Color StartHelmetRendererColour;

    public Transform Wheel_Front_Left;
    public Transform Wheel_Front_Right;
    public Transform Wheel_Rear;

    public Color WheelColour;
    /// <summary>
    /// Set by StoreMaterialColours so the captured starting colours are not overwritten by later
    /// calls.
    /// </summary>
    bool m_coloursStored;

    public void StoreMaterialColours()
    {
        if (m_coloursStored)
        {
            return;
        }

        // An unassigned renderer is skipped and its stored colour keeps its serialized value; a
        // renderer with no material carrying "_LightColor" also leaves its colour unchanged.
        if (RacerRenderer)
        {
            for (int i = 0; i < RacerRenderer.materials.Length; i++)
            {
                // Only the first material with the property counts, because the break ends the
                // search there.
                if (RacerRenderer.materials[i].HasProperty("_LightColor"))
                {
                    StartRacerRendererColour = RacerRenderer.materials[i].GetColor("_LightColor");
                    break;
                }
            }           
        }

        if (RacerRendererAlt)
        {
            for (int i = 0; i < RacerRendererAlt.materials.Length; i++)
            {
                if (RacerRendererAlt.materials[i].HasProperty("_LightColor"))
                {
                    StartRacerRendererAltColour = RacerRendererAlt.materials[i].GetColor("_LightColor");
                    break;
                }
            }
        }

        if (KartRenderer)
        {
            for (int i = 0; i < KartRenderer.materials.Length; i++)
            {
                if (KartRenderer.materials[i].HasProperty("_LightColor"))
                {
                    StartKartRendererColour = KartRenderer.materials[i].GetColor("_LightColor");
                    break;
                }
            }
        }

        if (HelmetRenderer)
        {
            for (int i = 0; i < HelmetRenderer.materials.Length; i++)
            {
                if (HelmetRenderer.materials[i].HasProperty("_LightColor"))
                {
                    StartHelmetRendererColour = HelmetRenderer.materials[i].GetColor("_LightColor");
                    break;
                }
            }
        }

        if (HelmetRenderer)
        {
            for (int i = 0; i < HelmetRenderer.materials.Length; i++)
            {
                if (HelmetRenderer.materials[i].HasProperty("_LightColor"))
                {
                    StartHelmetRendererColour = HelmetRenderer.materials[i].GetColor("_LightColor");
                    break;
                }
            }
        }

        // Only the front-left wheel is sampled, and its colour is stored as the single wheel
        // colour; this needs a MeshRenderer on that wheel object.
        if (Wheel_Front_Left)
        {
            MeshRenderer meshRenderer = Wheel_Front_Left.GetComponent<MeshRenderer>();
            for (int i = 0; i < meshRenderer.materials.Length; i++)
            {
                if (meshRenderer.materials[i].HasProperty("_LightColor"))
                {
                    WheelColour = meshRenderer.materials[i].GetColor("_LightColor");
                    break;
                }
            }
        }

        // Set even when no colour was found, so a second call does not retry.
        m_coloursStored = true;
    }

	// Use this for initialization
	void Start () {
        // Clearing the flag here means a StoreMaterialColours call made before Start does not stop
        // a later call from capturing again.
        m_coloursStored = false;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
