// Stand-in for Unity's analytics service (not the service): records and prints the events the game
// sends, and sends nothing anywhere.
using System.Collections.Generic;

namespace UnityEngine.Cloud.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized }

    public static class UnityAnalytics
    {
        /// <summary>Every event sent, in order, for a host to read.</summary>
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();
        public static string ProjectId { get; private set; }

        public static AnalyticsResult StartSDK(string appId)
        {
            ProjectId = appId;
            Debug.Log("Analytics: started for project " + appId);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (ProjectId == null) return AnalyticsResult.NotInitialized;
            Events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            Debug.Log("Analytics: " + customEventName + " " + string.Join(", ", eventData ?? new Dictionary<string, object>()));
            return AnalyticsResult.Ok;
        }
    }
}
