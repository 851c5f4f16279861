// Stand-in for the game server: its state store, the objects of each type by id, as JSON in the shapes the client reads.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public sealed class Store
	{
		readonly Dictionary<string, SortedDictionary<long, JsonObject>> _objects = new Dictionary<string, SortedDictionary<long, JsonObject>>();

		public IEnumerable<string> Types
		{
			get { return _objects.Keys; }
		}

		public JsonObject Get(string type, long id)
		{
			SortedDictionary<long, JsonObject> byId;
			JsonObject found;
			if (_objects.TryGetValue(type, out byId) && byId.TryGetValue(id, out found))
			{
				return found;
			}
			return null;
		}

		// The object of a type the store holds one of (player, character, config), or the first by id.
		public JsonObject First(string type)
		{
			SortedDictionary<long, JsonObject> byId;
			if (_objects.TryGetValue(type, out byId))
			{
				foreach (var pair in byId)
				{
					return pair.Value;
				}
			}
			return null;
		}

		public List<JsonObject> All(string type)
		{
			SortedDictionary<long, JsonObject> byId;
			return _objects.TryGetValue(type, out byId) ? new List<JsonObject>(byId.Values) : new List<JsonObject>();
		}

		public List<JsonObject> FindAll(string type, Predicate<JsonObject> match)
		{
			return All(type).FindAll(match);
		}

		public JsonObject Find(string type, Predicate<JsonObject> match)
		{
			return All(type).Find(match);
		}

		// Keeps the object under its "id"; an object without one gets the next free id.
		public JsonObject Put(string type, JsonObject obj)
		{
			long id = JsonData.Long(obj, "id");
			if (id == 0)
			{
				id = NewId(type);
				obj["id"] = id;
			}
			SortedDictionary<long, JsonObject> byId;
			if (!_objects.TryGetValue(type, out byId))
			{
				byId = new SortedDictionary<long, JsonObject>();
				_objects[type] = byId;
			}
			byId[id] = obj;
			return obj;
		}

		public bool Remove(string type, long id)
		{
			SortedDictionary<long, JsonObject> byId;
			return _objects.TryGetValue(type, out byId) && byId.Remove(id);
		}

		public long NewId(string type)
		{
			SortedDictionary<long, JsonObject> byId;
			long max = 0;
			if (_objects.TryGetValue(type, out byId))
			{
				foreach (var id in byId.Keys)
				{
					max = Math.Max(max, id);
				}
			}
			return max + 1;
		}

		public Store Clone()
		{
			var copy = new Store();
			foreach (var pair in _objects)
			{
				foreach (var obj in pair.Value.Values)
				{
					copy.Put(pair.Key, (JsonObject)obj.DeepClone());
				}
			}
			return copy;
		}
	}
}
