/*
 * Loads a JSON config file from Resources on first use, then answers typed lookups by key. GetInt
 * and GetFloat go through GetDouble, which maps null to 0, booleans to 1 or 0, and parses strings
 * with the invariant culture; GetBool first accepts a real boolean or the text true or false. A
 * missing or non-object file leaves an empty table, so file lookups then give null or zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;
using UnityEngine;

public static class Config
{
	private const string DefaultConfigName = "config-defaults";

	// Values set at run time (the volume slider, the server the device is pointed at) are kept in PlayerPrefs and win over the file.
	private const string PrefsPrefix = "config.";

	private static Dictionary<string, object> sValues;

	public static void Init()
	{
		Init(DefaultConfigName);
	}

	public static void Init(string configName)
	{
		TextAsset asset = Resources.Load<TextAsset>(configName);
		if (asset == null)
		{
			Debug.LogError("Config file not found in Resources: " + configName);
			sValues = new Dictionary<string, object>();
			return;
		}
		var values = Json.Deserialize(asset.text) as Dictionary<string, object>;
		if (values == null)
		{
			Debug.LogError("Config file is not a JSON object: " + configName);
			values = new Dictionary<string, object>();
		}
		sValues = values;
	}

	private static object GetValue(string key)
	{
		if (sValues == null)
		{
			Init();
		}
		if (PlayerPrefs.HasKey(PrefsPrefix + key))
		{
			// Prefs values are always strings, so numbers and flags saved here are parsed again on
			// each read.
			return PlayerPrefs.GetString(PrefsPrefix + key, null);
		}
		object value;
		return sValues.TryGetValue(key, out value) ? value : null;
	}

	public static string GetString(string key)
	{
		object value = GetValue(key);
		if (value == null)
		{
			return null;
		}
		if (value is IConvertible)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
		// Values that are not IConvertible, such as nested objects or lists, come back as JSON
		// text.
		return Json.Serialize(value);
	}

	public static int GetInt(string key)
	{
		// Math.Round defaults to rounding halves to even: 2.5 becomes 2 and 3.5 becomes 4.
		return (int)Math.Round(GetDouble(key));
	}

	public static float GetFloat(string key)
	{
		return (float)GetDouble(key);
	}

	public static bool GetBool(string key)
	{
		object value = GetValue(key);
		if (value is bool)
		{
			return (bool)value;
		}
		string text = value as string;
		if (text != null)
		{
			bool flag;
			if (bool.TryParse(text, out flag))
			{
				return flag;
			}
		}
		// A string that is not true or false falls through to number parsing, so "1" gives true
		// and "yes" gives false.
		return GetDouble(key) != 0.0;
	}

	private static double GetDouble(string key)
	{
		object value = GetValue(key);
		if (value == null)
		{
			return 0.0;
		}
		if (value is bool)
		{
			return (bool)value ? 1.0 : 0.0;
		}
		string text = value as string;
		if (text != null)
		{
			double parsed;
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ? parsed : 0.0;
		}
		return Convert.ToDouble(value, CultureInfo.InvariantCulture);
	}

	// Setting null gives the key back to the config file.
	public static void SetString(string key, string value)
	{
		if (value == null)
		{
			PlayerPrefs.DeleteKey(PrefsPrefix + key);
			return;
		}
		PlayerPrefs.SetString(PrefsPrefix + key, value);
	}

	public static void SetFloat(string key, float value)
	{
		// The R format keeps enough digits for the float to read back equal.
		SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
	}
}
