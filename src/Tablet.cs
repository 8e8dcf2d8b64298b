/*
 * Runs an in-world tablet. It chooses between a plain screen and a Merge screen from the SDK and
 * controller state, shows the controller battery and the local time, and has helpers for DPad
 * paging and for testing whether the camera is looking at the tablet. Start and Update apply the
 * same selection, so it follows controller changes each frame. The visible screen and
 * m_currentTabletScreen come from separate checks, so they can differ.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Tablet : MonoBehaviour
{
    [SerializeField]
    private float ScreenWidth = 1.14f;

    [SerializeField]
    private int MaxScreens = 2;
    [SerializeField]
    private float ScrollSpeed = 2.0f;

    [SerializeField]
    private GameObject TabletObject;

    [SerializeField]
    private GameObject TabletScreen;

    [SerializeField]
    private GameObject TabletMerge;
    
    /// <summary>
    /// Set after a DPad step and cleared once the axis reads exactly zero, so one press moves one
    /// screen.
    /// </summary>
    private bool m_waitingForReset = false;
    /// <summary>
    /// Kept within 0..MaxScreens-1 by UpdateControls; Start resets it to 0.
    /// </summary>
    private int m_screenIndex = 1;

    private float m_originalXPos;
    private float m_currentXPos;

    private GameObject m_currentTabletScreen;
    
    [SerializeField]
    private Text BatteryText;

    [SerializeField]
    private Image BatteryLevel;

    [SerializeField]
    private MeshRenderer BatteryHolder;

    [SerializeField]
    private Text ClockText;

    private int m_originalBatteryWidth;
    
    void Start()
    {
        // Cardboard uses the plain screen. Otherwise the Merge screen shows only when an
        // InputRemapper exists and reports no controller.
        if (GameSystem.Instance.SDKOverride == GameSystem.SDKType.Cardboard)
        {
            TabletScreen.SetActive(true);
            TabletMerge.SetActive(false);
        }
        else if (InputRemapper.Instance && InputRemapper.Instance.ControllerFound() == false)
        {
            TabletMerge.SetActive(true);
            TabletScreen.SetActive(false);
        }
        else
        {
            TabletScreen.SetActive(true);
            TabletMerge.SetActive(false);
        }

        if (GameSystem.Instance.MergeControllerConnected == true)
        {
            m_currentTabletScreen = TabletMerge;
        }
        else
        {
            m_currentTabletScreen = TabletScreen;
        }
        
        m_screenIndex = 0;
        m_originalXPos = m_currentTabletScreen.transform.localPosition.x;
        // Index 0 makes the current X equal the original; index 1 with width 1.14 would give the
        // original minus 1.14.
        m_currentXPos = m_originalXPos + (-ScreenWidth * m_screenIndex);
    }

    void Update()
    {
        if (GameSystem.Instance.SDKOverride == GameSystem.SDKType.Cardboard)
        {
            TabletScreen.SetActive(true);
            TabletMerge.SetActive(false);
        }
        else if (InputRemapper.Instance && InputRemapper.Instance.ControllerFound() == false)
        {
            TabletMerge.SetActive(true);
            TabletScreen.SetActive(false);
        }
        else
        {
            TabletScreen.SetActive(true);
            TabletMerge.SetActive(false);
        }

        if(GameSystem.Instance.MergeControllerConnected == true)
        {
            m_currentTabletScreen = TabletMerge;
        }
        else
        {
            m_currentTabletScreen = TabletScreen;
        }

        UpdateUIText();
    }

    bool IsTabletVisible()
    {
        RaycastHit hit;
        // The direction comes from the first camera in the array, while the origin is the current
        // camera's own position.
        Vector3 ForwardLook = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.forward;

        Ray ray = new Ray(CameraManager.Instance.GetCurrentCamera().transform.position, ForwardLook);

        int tabletLayerMask = LayerMask.GetMask("FrontendScenery");
        // Only FrontendScenery colliders within 1000 units count, and the tablet is seen only if
        // its BoxCollider is the nearest hit, so other scenery in front blocks it.
        if (Physics.Raycast(ray, out hit, 1000.0f, tabletLayerMask))
        {
            if (hit.collider == TabletObject.GetComponent<BoxCollider>())
            {
                return true;
            }
        }

        return false;
    }

    void UpdateControls()
    {
        if (m_waitingForReset == true)
        {
            if (InputRemapper.Instance.GetAxis("DPad Horizontal") == 0.0f)
            {
                m_waitingForReset = false;
            }
            else
            {
                return;
            }
        }

        if (InputRemapper.Instance.GetAxis("DPad Horizontal") < 0.0f)
        {
            m_waitingForReset = true;
            m_screenIndex--;
            if (m_screenIndex < 0)
            {
                m_screenIndex = 0;
            }
        }
        else if (InputRemapper.Instance.GetAxis("DPad Horizontal") > 0.0f)
        {
            // Example: with MaxScreens 2 at index 1, pressing right tries 2 and clamps back to 1.
            m_waitingForReset = true;
            m_screenIndex++;
            if (m_screenIndex > MaxScreens - 1)
            {
                m_screenIndex = MaxScreens - 1;
            }
        }
    }

    void UpdateUIText()
    {
        if (GameSystem.Instance.MergeControllerConnected == true)
        {
            int charge = Merge.MSDK.Instance.GetController(0).cData.BatteryLevel;
            BatteryText.text = charge.ToString() + "%";
            Vector3 batteryLevel = BatteryLevel.transform.localScale;
            // The bar width is the percentage as a fraction, e.g. 75 gives 0.75.
            batteryLevel.x = charge * 0.01f;
            BatteryLevel.transform.localScale = batteryLevel;
            // Shown again when a controller connects after the battery was hidden.
            BatteryLevel.gameObject.SetActive(true);
            if (BatteryHolder)
            {
                BatteryHolder.gameObject.SetActive(true);
            }
        }
        //Hide battery
        else
        {
            // Hides the battery once, while no controller is connected.
            if(BatteryLevel.gameObject.activeSelf == true)
            {
                BatteryText.text = "";
                                
                BatteryLevel.gameObject.SetActive(false);
                if (BatteryHolder)
                {
                    BatteryHolder.gameObject.SetActive(false);
                }
            }
            

        }

        System.DateTime now = System.DateTime.Now;
        // Zero-padded 24-hour time, e.g. 09:05.
        ClockText.text = now.Hour.ToString("00") + ":" + now.Minute.ToString("00");
    }
}
