using System;
using System.Collections;
using System.Collections.Generic;

namespace Utility
{
	public class AlvaTraSwrvePushNotificationListener : SingletonMonoBehaviour<AlvaTraSwrvePushNotificationListener, CreateOnRequest>
	{
		private const string CustomActionKey = "customAction";

		private string _pendingAction;
		private bool _waiting;

		public static bool ResumedFromBackground()
		{
			return GameInit.exists && GameInit.instance.timeAppWasResumed != default(DateTime);
		}

		// Swrve adds its own keys (_p, _sw, _s.JsonPayload, ...) to a push's data; a deeplink reads only the campaign's keys
		public static Dictionary<string, string> Clean(Dictionary<string, string> data)
		{
			var cleaned = new Dictionary<string, string>();
			if (data == null)
			{
				return cleaned;
			}
			foreach (KeyValuePair<string, string> kvp in data)
			{
				if (string.IsNullOrEmpty(kvp.Key) || kvp.Key.StartsWith("_", StringComparison.Ordinal) || string.IsNullOrEmpty(kvp.Value))
				{
					continue;
				}
				string value = kvp.Value.Trim();
				if (value.Length > 0)
				{
					cleaned[kvp.Key.Trim()] = value;
				}
			}
			return cleaned;
		}

		public static void DeeplinkWhenSafe(Dictionary<string, string> data)
		{
			string action;
			if (data == null || !data.TryGetValue(CustomActionKey, out action) || string.IsNullOrEmpty(action))
			{
				return;
			}
			AlvaTraSwrvePushNotificationListener listener = instance;
			listener._pendingAction = action;
			if (!listener._waiting)
			{
				listener.StartCoroutine(listener.DeeplinkWhenSafe());
			}
		}

		private IEnumerator DeeplinkWhenSafe()
		{
			_waiting = true;
			while (!IsSafe())
			{
				yield return null;
			}
			_waiting = false;
			string action = _pendingAction;
			_pendingAction = null;
			Swrve.HandleCustomAction(action);
		}

		// not before the player is loaded and has pressed Play, nor while the UI is locked for a request or a panel load
		private static bool IsSafe()
		{
			if (!Account.Loaded || UIMgr.Instance.IsAnyUILocked)
			{
				return false;
			}
			AutoSignInPanel autoSignIn = UIMgr.Instance.FindPanel<AutoSignInPanel>();
			return autoSignIn == null || autoSignIn.IsGameStarted();
		}
	}
}
