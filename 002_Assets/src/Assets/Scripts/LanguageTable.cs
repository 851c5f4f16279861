/*
 * A key-to-text table stored as an asset. The lookup dictionary is built from the entries on first
 * use, so later edits to the entries are not seen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LanguageTable : ScriptableObject
{
	[Serializable]
	public class Entry
	{
		public string key;
		public string value;
	}

	public Entry[] entries = new Entry[0];

	private Dictionary<string, string> _lookup;

	private Dictionary<string, string> Lookup
	{
		get
		{
			if (_lookup == null)
			{
				_lookup = new Dictionary<string, string>();
				for (int i = 0; i < entries.Length; i++)
				{
					// A later duplicate key overwrites an earlier one.
					_lookup[entries[i].key] = entries[i].value;
				}
			}
			return _lookup;
		}
	}

	public string Get(string key)
	{
		string value;
		return Lookup.TryGetValue(key, out value) ? value : null;
	}

	public string[] GetKeys()
	{
		var keys = new List<string>(Lookup.Keys);
		// Keys are sorted by ordinal comparison, so the order does not depend on culture.
		keys.Sort(StringComparer.Ordinal);
		return keys.ToArray();
	}
}
