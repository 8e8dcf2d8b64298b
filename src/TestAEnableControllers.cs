using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Test helper that enables controllers and logs URL parameter changes.
/// </summary>
public class TestAEnableControllers : MonoBehaviour {

    // Use this for initialization
    void Start()
    {
        // Static event; OnDestroy removes this handler again.
        Merge.MSDK.URLParametersReceived += new Merge.MSDK.URLParametersReceivedDelegate(ActOnURLParameterChange);
        // Enable controllers.
        Merge.Singleton<Merge.MSDK>.Instance.InitControllers();
    }

    void OnDestroy()
    {
        Merge.MSDK.URLParametersReceived -= new Merge.MSDK.URLParametersReceivedDelegate(ActOnURLParameterChange);
    }

    // Update is called once per frame
    void Update() {

	}

    private void ActOnURLParameterChange(List<KeyValuePair<string, string>> urlList)
    {
        // Logs each parameter as [key, value].
        Debug.Log("ActOnURLParameterChange urlList = " + string.Join(", ", urlList));
    }

    private void setFilter(float filterValue)
    {
        // Android-only Java bridge call; the using block releases the Java class reference.
        using (AndroidJavaClass MergeVRBridgeClass = new AndroidJavaClass("com.mergelabs.MergeVR.MergeVRBridge"))
        {
            MergeVRBridgeClass.CallStatic("setNoiseFilter", filterValue);
        }
    }
}
