/*
 * Flattens a MiniJSON tree into one dictionary that maps dotted paths to leaf values, writing list
 * items as (elem) plus their index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class JSONUtil
{
	public JSONUtil ()
	{

	}

	public static Dictionary<string, object> Parse(string json) {
		object root = Json.Deserialize(json);
		return Parse(root);
	}

	public static Dictionary<string, object> Parse(object parsed) {
		// A null tree logs a message and returns null rather than an empty dictionary.
		if(parsed == null) {
			Debug.Log("Json string not parsed to dictionary");
			return null;
		}

		string path = string.Empty;
		Dictionary<string, object> val = new Dictionary<string, object>();
		Parse(parsed, ref val, path);
		return val;
	}

	/// <summary>
	/// This recurses depth first; for example, {"a":{"b":[1,2]}} yields a.b.(elem)0 = 1 and
	/// a.b.(elem)1 = 2. Empty objects or lists add nothing, a scalar root lands under the empty
	/// key, and a repeated path keeps the last value.
	/// </summary>
	static void Parse(object json, ref Dictionary<string, object> values, string path) {
		IList list = json as IList;
		IDictionary dict = json as IDictionary;
		if(dict != null) {
			foreach(object key in dict.Keys) {
				string newPath = path;
				if(newPath != string.Empty) {
					newPath = newPath + ".";
				}
				newPath = newPath + key.ToString();
				Parse(dict[key], ref values, newPath);
			}
		} else if(list != null) {
			for(int i = 0; i < list.Count; ++i) {
				string newPath = path;
				if(newPath != string.Empty) {
					newPath = newPath + ".";
				}
				newPath = newPath + "(elem)" + i.ToString();
				Parse(list[i], ref values, newPath);
			}
		} else {
			if(values.ContainsKey(path)) {
				values[path] = json;
			} else {
				values.Add(path, json);
			}
		}
	}
}
