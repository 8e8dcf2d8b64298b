using UnityEngine;
using UnityEngine.Cloud.Analytics;

/// <summary>
/// Starts the analytics SDK when the object's first frame begins.
/// </summary>
public class UnityAnalyticsIntegration : MonoBehaviour
{
    void Start ()
    {
        // Before you can start sending events, 
		// you will need to initialize the SDK with the UnityAnalytics service.
        // To initialize the SDK, call the static method UnityAnalytics.StartSDK(). 
        // Call StartSDK early in your game's initialization process - 
		// for example, in the Start method in the first Scene in your game.
        // The method requires one parameter, which is the project ID from the Services window. 
        // You can get your game's project ID either from the 
		// Unity Editor's Project Settings panel or from your Unity Services dashboard.
        UnityAnalytics.StartSDK("YOUR_PROJECT_ID");
    }
}
