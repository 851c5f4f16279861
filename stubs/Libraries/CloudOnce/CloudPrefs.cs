// Stands in for the CloudOnce library (Trollpants.CloudOnce): CloudPrefs, the key-value data that CloudOnce saves to the cloud. Like CloudOnce it keeps a local copy in PlayerPrefs; with no cloud service there is nothing to sync it with.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Trollpants.CloudOnce
{
	public static class CloudPrefs
	{
		const string LocalKey = "CloudOnceData";

		static Dictionary<string, string> Load()
		{
			var json = PlayerPrefs.GetString(LocalKey, "");
			return string.IsNullOrEmpty(json) ? new Dictionary<string, string>() : JsonSerializer.Deserialize<Dictionary<string, string>>(json);
		}

		static void Store(Dictionary<string, string> values)
		{
			PlayerPrefs.SetString(LocalKey, JsonSerializer.Serialize(values));
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string value;
			return Load().TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			var values = Load();
			values[key] = value;
			Store(values);
		}
	}
}
