// Stands in for UnityEngine.Analytics (Analytics.CustomEvent, AnalyticsResult), only what the game
// calls. Nothing is sent: each custom event is recorded in Analytics.recordedEvents (name and the
// data as given) and the result is Ok.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok,
	}

	public static class Analytics
	{
		public static readonly List<(string customEventName, IDictionary<string, object> eventData)> recordedEvents =
			new List<(string customEventName, IDictionary<string, object> eventData)>();

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			recordedEvents.Add((customEventName, eventData));
			return AnalyticsResult.Ok;
		}
	}
}
