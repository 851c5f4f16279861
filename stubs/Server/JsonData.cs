// Stand-in for the game server: reading and writing its JSON. A stored timer is {"$at": unix seconds}; a data file
// may write {"$in": seconds} (that long after the server starts); a reply sends a timer as seconds from now.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public static class JsonData
	{
		const string At = "$at";
		const string In = "$in";

		static readonly JsonDocumentOptions sOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		public static JsonNode Parse(string text)
		{
			return JsonNode.Parse(text, null, sOptions);
		}

		public static JsonObject Object(params object[] pairs)
		{
			var obj = new JsonObject();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				obj[(string)pairs[i]] = Node(pairs[i + 1]);
			}
			return obj;
		}

		public static JsonArray Array(IEnumerable<JsonObject> items)
		{
			var array = new JsonArray();
			foreach (var item in items)
			{
				array.Add(item.DeepClone());
			}
			return array;
		}

		public static JsonNode Node(object value)
		{
			if (value == null)
			{
				return null;
			}
			var node = value as JsonNode;
			if (node != null)
			{
				return node.Parent == null ? node : node.DeepClone();
			}
			if (value is string)
			{
				return JsonValue.Create((string)value);
			}
			if (value is bool)
			{
				return JsonValue.Create((bool)value);
			}
			if (value is int || value is long)
			{
				return JsonValue.Create(Convert.ToInt64(value));
			}
			if (value is float || value is double)
			{
				return JsonValue.Create(Convert.ToDouble(value));
			}
			return JsonSerializer.SerializeToNode(value);
		}

		public static string Str(JsonObject obj, string key)
		{
			JsonNode node;
			if (obj == null || !obj.TryGetPropertyValue(key, out node) || node == null)
			{
				return null;
			}
			var value = node as JsonValue;
			if (value == null)
			{
				return node.ToJsonString();
			}
			string s;
			return value.TryGetValue(out s) ? s : value.ToJsonString();
		}

		public static long Long(JsonObject obj, string key)
		{
			return (long)Double(obj, key);
		}

		public static int Int(JsonObject obj, string key)
		{
			return (int)Double(obj, key);
		}

		public static double Double(JsonObject obj, string key)
		{
			JsonNode node;
			if (obj == null || !obj.TryGetPropertyValue(key, out node) || node == null)
			{
				return 0;
			}
			var value = node as JsonValue;
			if (value == null)
			{
				return 0;
			}
			double d;
			if (value.TryGetValue(out d))
			{
				return d;
			}
			long l;
			if (value.TryGetValue(out l))
			{
				return l;
			}
			// a number set from an int or a float (obj[key] = 3) holds that type
			if (value.GetValueKind() == JsonValueKind.Number && double.TryParse(value.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
			{
				return d;
			}
			string s;
			if (value.TryGetValue(out s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
			{
				return d;
			}
			bool b;
			if (value.TryGetValue(out b))
			{
				return b ? 1 : 0;
			}
			return 0;
		}

		public static bool Bool(JsonObject obj, string key)
		{
			return Double(obj, key) != 0;
		}

		public static JsonObject Obj(JsonObject obj, string key)
		{
			JsonNode node;
			return obj != null && obj.TryGetPropertyValue(key, out node) ? node as JsonObject : null;
		}

		public static JsonArray Arr(JsonObject obj, string key)
		{
			JsonNode node;
			return obj != null && obj.TryGetPropertyValue(key, out node) ? node as JsonArray : null;
		}

		// Merges the fields of a change into a stored object, as the client's "update" does (objects merge, the rest is replaced).
		public static void Merge(JsonObject target, JsonObject change)
		{
			foreach (var pair in change)
			{
				var into = Obj(target, pair.Key);
				var from = pair.Value as JsonObject;
				if (into != null && from != null && !IsTimer(from))
				{
					Merge(into, from);
				}
				else
				{
					target[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
				}
			}
		}

		public static JsonObject Timer(ServerClock clock, double secondsFromNow)
		{
			var timer = new JsonObject();
			timer[At] = clock.Seconds + secondsFromNow;
			return timer;
		}

		public static bool IsTimer(JsonObject obj)
		{
			return obj != null && obj.Count == 1 && (obj.ContainsKey(At) || obj.ContainsKey(In));
		}

		// Seconds from now until a stored timer (0 when it has passed or is none).
		public static double SecondsLeft(JsonObject obj, string key, ServerClock clock)
		{
			var timer = Obj(obj, key);
			if (timer == null || !timer.ContainsKey(At))
			{
				return Math.Max(0, Double(obj, key));
			}
			return Math.Max(0, clock.SecondsUntil(Double(timer, At)));
		}

		// Data files say "$in" (from the server's start); the store keeps "$at".
		public static void FixTimers(JsonNode node, ServerClock clock)
		{
			var obj = node as JsonObject;
			if (obj != null)
			{
				foreach (var key in new List<string>(KeysOf(obj)))
				{
					var child = obj[key] as JsonObject;
					if (child != null && child.Count == 1 && child.ContainsKey(In))
					{
						obj[key] = Timer(clock, Double(child, In));
					}
					else
					{
						FixTimers(obj[key], clock);
					}
				}
				return;
			}
			var array = node as JsonArray;
			if (array != null)
			{
				foreach (var item in array)
				{
					FixTimers(item, clock);
				}
			}
		}

		// The text a reply sends: a copy with each timer as whole seconds from now.
		public static string Render(JsonNode node, ServerClock clock)
		{
			if (node == null)
			{
				return "null";
			}
			var copy = node.DeepClone();
			RenderTimers(copy, clock);
			return copy.ToJsonString();
		}

		static void RenderTimers(JsonNode node, ServerClock clock)
		{
			var obj = node as JsonObject;
			if (obj != null)
			{
				foreach (var key in new List<string>(KeysOf(obj)))
				{
					var child = obj[key] as JsonObject;
					if (child != null && child.Count == 1 && child.ContainsKey(At))
					{
						obj[key] = (long)Math.Ceiling(Math.Max(0, clock.SecondsUntil(Double(child, At))));
					}
					else
					{
						RenderTimers(obj[key], clock);
					}
				}
				return;
			}
			var array = node as JsonArray;
			if (array != null)
			{
				for (int i = 0; i < array.Count; i++)
				{
					var child = array[i] as JsonObject;
					if (child != null && child.Count == 1 && child.ContainsKey(At))
					{
						array[i] = (long)Math.Ceiling(Math.Max(0, clock.SecondsUntil(Double(child, At))));
					}
					else
					{
						RenderTimers(array[i], clock);
					}
				}
			}
		}

		static IEnumerable<string> KeysOf(JsonObject obj)
		{
			foreach (var pair in obj)
			{
				yield return pair.Key;
			}
		}
	}
}
