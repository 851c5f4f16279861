// Stands in for the AppsFlyer Unity SDK (AppsFlyer): install attribution and event tracking. No AppsFlyer service is on this machine: the settings are kept, tracked events are queued as the SDK queues them before a send and go no further; the install's conversion data arrives through AppsFlyerTrackerCallbacks.
using System.Collections.Generic;

public static class AppsFlyer
{
	public class TrackedEvent
	{
		public string name;
		public Dictionary<string, string> values;
	}

	const int MaxQueued = 500;

	static readonly List<TrackedEvent> sQueue = new List<TrackedEvent>();

	public static string appsFlyerKey { get; private set; }

	public static string appId { get; private set; }

	public static string currencyCode { get; private set; }

	public static bool isDebug { get; private set; }

	public static IList<TrackedEvent> queuedEvents
	{
		get { return sQueue; }
	}

	public static void setAppsFlyerKey(string key)
	{
		appsFlyerKey = key;
	}

	public static void setAppID(string id)
	{
		appId = id;
	}

	public static void setIsDebug(bool debug)
	{
		isDebug = debug;
	}

	public static void setCurrencyCode(string code)
	{
		currencyCode = code;
	}

	public static void loadConversionData(string callbackObject)
	{
	}

	public static void trackAppLaunch()
	{
		trackRichEvent("af_app_launch", null);
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		if (sQueue.Count >= MaxQueued)
		{
			sQueue.RemoveAt(0);
		}
		sQueue.Add(new TrackedEvent { name = eventName, values = eventValues ?? new Dictionary<string, string>() });
	}
}
