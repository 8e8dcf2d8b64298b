/*
 * Keeps the driver, kart and optional player-racer materials in step with player 0's profile
 * colours. It checks every frame and sets a material colour only when the profile value differs
 * from the cached copy.
 */
using UnityEngine;

public class ToyKartColours : MonoBehaviour {
    [SerializeField]
    private MeshRenderer Driver;

    [SerializeField]
    private MeshRenderer Kart;

    [SerializeField]
    private MeshRenderer PlayerRacer;

    /// <summary>
    /// These start as the default Color, so the first update writes every profile colour that
    /// differs from it.
    /// </summary>
    private Color m_driverPrimaryCol;
    private Color m_driverSecondaryCol;

    private Color m_kartPrimaryCol;
    private Color m_kartSecondaryCol;

    void Start () {
	    
	}
	
	void Update () {
        UpdateColours();
	}

    public void UpdateColours()
    {
        ProfileManager.PlayerData currData = ProfileManager.Instance.GetPlayerData(0);

        if (Driver)
        {
            // Driver primary goes to _Color2 and secondary to _Color1, on both the driver and the
            // player racer. The kart takes primary as _Color1 and secondary as _Color2.
            if (m_driverPrimaryCol != currData.m_playerColours.RacerPrimary)
            {
                m_driverPrimaryCol = currData.m_playerColours.RacerPrimary;
                // Renderer.material gives this renderer its own material instance, so materials
                // shared with other objects are not changed.
                Driver.material.SetColor("_Color2", m_driverPrimaryCol);

                if (PlayerRacer)
                {
                    PlayerRacer.material.SetColor("_Color2", m_driverPrimaryCol);
                }
            }

            if (m_driverSecondaryCol != currData.m_playerColours.RacerSecondary)
            {
                m_driverSecondaryCol = currData.m_playerColours.RacerSecondary;
                Driver.material.SetColor("_Color1", m_driverSecondaryCol);

                if (PlayerRacer)
                {
                    PlayerRacer.material.SetColor("_Color1", m_driverSecondaryCol);
                }
            }
        }
        
        if (Kart)
        {
            if (m_kartPrimaryCol != currData.m_playerColours.KartPrimary)
            {
                m_kartPrimaryCol = currData.m_playerColours.KartPrimary;
                Kart.material.SetColor("_Color1", m_kartPrimaryCol);
            }

            if (m_kartSecondaryCol != currData.m_playerColours.KartSecondary)
            {
                m_kartSecondaryCol = currData.m_playerColours.KartSecondary;
                Kart.material.SetColor("_Color2", m_kartSecondaryCol);
            }
        }
    }
}
