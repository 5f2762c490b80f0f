using System.Diagnostics;

namespace RalveZo.Morphis.Revit
{
    /// <summary>
    /// Usage events. No analytics service is at hand, so each event goes to the debug log.
    /// </summary>
    public class AppAnalytics
    {
        public void TriggerAnalyticsEvent(string eventName, string description, bool isSuccess = false)
        {
            Debug.WriteLine($"Morphis event '{eventName}' ({(isSuccess ? "success" : "failure")}): {description}");
        }
    }
}
