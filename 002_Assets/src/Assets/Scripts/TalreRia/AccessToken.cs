/*
 * Holds the player's saved access token as one cached instance, stored as JSON under a per-server
 * key in both CloudPrefs and PlayerPrefs. LoadInstance reads it, preferring the cloud copy, and
 * SaveInstance writes both stores and replaces the cache. SetServerTarget must come before
 * LoadInstance for the right key to be read.
 */
using System.Collections.Generic;
using MiniJSON;
using Trollpants.CloudOnce;
using UnityEngine;
using static JsonSerializable;

namespace TalreRia
{
	public class AccessToken : ISerializable
	{
		private const string StorageKey = "access_token";

		private static AccessToken sInstance;
		private static string sServerTarget;

		private string _token;

		public string Token
		{
			get { return _token; }
		}

		public static AccessToken TokenInstance
		{
			get { return sInstance; }
		}

		public static bool IsTokenLoaded
		{
			get { return sInstance != null && !string.IsNullOrEmpty(sInstance._token); }
		}

		public static bool IsCloudEmpty
		{
			get { return string.IsNullOrEmpty(CloudPrefs.GetString(Key)); }
		}

		// Each server target keeps its own sign-in, so a device pointed at another server does not send it a foreign token.
		private static string Key
		{
			get { return string.IsNullOrEmpty(sServerTarget) ? StorageKey : StorageKey + "." + sServerTarget; }
		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("access_token", ref _token);
		}

		public static void SetServerTarget(string target)
		{
			if (sServerTarget != target)
			{
				sServerTarget = target;
				// Changing the target drops the cached token, which stays null until LoadInstance
				// runs again.
				sInstance = null;
			}
		}

		public static void LoadInstance()
		{
			string saved = CloudPrefs.GetString(Key);
			if (string.IsNullOrEmpty(saved))
			{
				saved = PlayerPrefs.GetString(Key);
			}
			// Text that doesn't parse to a JSON object leaves no token loaded.
			var data = Json.Deserialize(saved) as Dictionary<string, object>;
			if (data == null)
			{
				sInstance = null;
				return;
			}
			var token = new AccessToken();
			JsonSerializable.Deserialize(token, data);
			sInstance = token;
		}

		public static void SaveInstance(AccessToken token)
		{
			sInstance = token;
			// Saving null writes an empty string to both stores, so IsCloudEmpty then reports
			// true.
			string saved = token == null ? string.Empty : Json.Serialize(JsonSerializable.Serialize(token));
			PlayerPrefs.SetString(Key, saved);
			PlayerPrefs.Save();
			CloudPrefs.SetString(Key, saved);
		}
	}
}
