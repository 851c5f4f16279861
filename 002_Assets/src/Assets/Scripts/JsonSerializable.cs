/*
 * Moves objects to and from loosely typed dictionary trees of string keys, lists and plain values.
 * Each type has one Serialize method, which can be driven by a Reader, a Writer or a Deleter.
 * Reader applies incoming data to fields and reports whether anything changed. In merge mode it
 * updates object lists by id and keeps entries the data does not mention. Writer produces
 * normalized values: enum names, integers as long, floats as double, and timestamps as seconds
 * from now. Deleter follows a spec of ids or field values to remove elements and calls AfterDelete
 * on them, using shared helpers that convert values, compare their written forms and find ids
 * through a per-type reflection cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class JsonSerializable
{
	/// <summary>
	/// kMerge updates lists of objects by id and keeps object-dictionary entries the data leaves
	/// out; kReplace rebuilds lists and dictionaries to match the data exactly.
	/// </summary>
	public enum ListMode
	{
		kMerge,
		kReplace
	}

	/// <summary>
	/// Builds the concrete element for one raw dictionary; TryReadElement fills it with Deserialize
	/// and drops it when it is null or not an instance of the element type.
	/// </summary>
	public delegate T PolymorphicFactory<T>(IDictionary<string, object> data);

	/// <summary>
	/// One method serves loading, saving and deleting: it passes each field by ref to the
	/// serializer, which reads into it, writes it out or removes from it.
	/// </summary>
	public interface ISerializable
	{
		void Serialize(IStreamSerializer s);
	}

	/// <summary>
	/// Deleter calls AfterDelete on any element or field value it drops, after taking it out of its
	/// container.
	/// </summary>
	public interface IDeletable
	{
		void AfterDelete();
	}

	/// <summary>
	/// The bool results report whether the field was changed; a Writer always returns false, and a
	/// Reader returns true for any successful scalar read.
	/// </summary>
	public interface IStreamSerializer
	{
		bool isLoading { get; }
		bool isSaving { get; }
		/// <summary>
		/// A Reader reports the mode it was made with, a Writer reports kReplace and a Deleter
		/// reports kMerge.
		/// </summary>
		ListMode Mode { get; }
		bool HasKey(string key);
		object GetValue(string key);
		bool Serialize(string key, ref bool value);
		bool Serialize(string key, ref int value);
		bool Serialize(string key, ref long value);
		bool Serialize(string key, ref float value);
		bool Serialize(string key, ref string value);
		bool Serialize(string key, ref Vector2 value);
		/// <summary>
		/// When reading, the instance already in value is filled in place if there is one, so other
		/// references to it stay valid.
		/// </summary>
		bool Serialize<T>(string key, ref T value) where T : ISerializable;
		/// <summary>
		/// Same as Serialize&lt;T&gt; for structs: the value is worked on as a boxed copy, which is
		/// then assigned back.
		/// </summary>
		bool SerializeInline<T>(string key, ref T value) where T : struct, ISerializable;
		bool SerializeEnum<T>(string key, ref T value) where T : struct, Enum;
		bool SerializeTimestamp(string key, ref Timestamp value);
		bool SerializeArray<T>(string key, ref T[] value);
		/// <summary>
		/// T is the concrete list type; a Reader creates it with its parameterless constructor when
		/// value is null.
		/// </summary>
		bool SerializeList<T>(string key, ref T value) where T : IList;
		bool SerializeDictionary<T>(string key, ref Dictionary<string, T> value);
		/// <summary>
		/// The factory chooses the concrete type for each incoming dictionary entry.
		/// </summary>
		bool SerializePolymorphicList<T>(string key, ref List<T> value, PolymorphicFactory<object> factory);
	}

	/// <summary>
	/// Loading merges by default, so object lists whose incoming entries all carry ids are updated
	/// by id instead of being rebuilt.
	/// </summary>
	public static void Deserialize(ISerializable obj, IDictionary<string, object> data)
	{
		Deserialize(obj, data, ListMode.kMerge);
	}

	/// <summary>
	/// A null object or null data does nothing; otherwise the object's Serialize method pulls the
	/// keys it knows from data through a Reader.
	/// </summary>
	public static void Deserialize(ISerializable obj, IDictionary<string, object> data, ListMode mode)
	{
		if (obj == null || data == null)
		{
			return;
		}
		obj.Serialize(new Reader(data, mode));
	}

	/// <summary>
	/// data mirrors the object's layout as a delete spec; for example {"items": [{"id": 7}]}
	/// removes the element with id 7 from the list the object serializes under "items".
	/// </summary>
	public static void Delete(ISerializable obj, IDictionary<string, object> data)
	{
		DeleteFrom(obj, data);
	}

	/// <summary>
	/// Returns whether anything was removed, and a nested delete adds its result to its parent's.
	/// </summary>
	private static bool DeleteFrom(ISerializable obj, IDictionary<string, object> data)
	{
		if (obj == null || data == null)
		{
			return false;
		}
		var deleter = new Deleter(data);
		obj.Serialize(deleter);
		return deleter.changed;
	}

	/// <summary>
	/// Returns null for a null object, otherwise a new dictionary of values normalized by
	/// WriteValue.
	/// </summary>
	public static Dictionary<string, object> Serialize(ISerializable obj)
	{
		if (obj == null)
		{
			return null;
		}
		var writer = new Writer();
		obj.Serialize(writer);
		return writer.data;
	}

	/// <summary>
	/// Copies one dictionary level into the fields the object passes; a key missing from data
	/// leaves its field untouched, while an explicit null clears a reference field.
	/// </summary>
	private sealed class Reader : IStreamSerializer
	{
		private readonly IDictionary<string, object> _data;
		private readonly ListMode _mode;

		public Reader(IDictionary<string, object> data, ListMode mode)
		{
			_data = data;
			_mode = mode;
		}

		public bool isLoading { get { return true; } }
		public bool isSaving { get { return false; } }
		public ListMode Mode { get { return _mode; } }

		public bool HasKey(string key)
		{
			return _data.ContainsKey(key);
		}

		/// <summary>
		/// Returns the raw, unconverted value; a missing key and a stored null both give null.
		/// </summary>
		public object GetValue(string key)
		{
			object raw;
			_data.TryGetValue(key, out raw);
			return raw;
		}

		public bool Serialize(string key, ref bool value)
		{
			return ReadScalar(key, ref value);
		}

		public bool Serialize(string key, ref int value)
		{
			return ReadScalar(key, ref value);
		}

		public bool Serialize(string key, ref long value)
		{
			return ReadScalar(key, ref value);
		}

		public bool Serialize(string key, ref float value)
		{
			return ReadScalar(key, ref value);
		}

		public bool Serialize(string key, ref string value)
		{
			return ReadScalar(key, ref value);
		}

		public bool Serialize(string key, ref Vector2 value)
		{
			return ReadScalar(key, ref value);
		}

		public bool SerializeEnum<T>(string key, ref T value) where T : struct, Enum
		{
			return ReadScalar(key, ref value);
		}

		/// <summary>
		/// The existing instance is filled in place when there is one; see ReadObject.
		/// </summary>
		public bool Serialize<T>(string key, ref T value) where T : ISerializable
		{
			return ReadObject(key, ref value);
		}

		public bool SerializeInline<T>(string key, ref T value) where T : struct, ISerializable
		{
			return ReadObject(key, ref value);
		}

		/// <summary>
		/// Values are seconds offset from now; a stored null clears the timestamp and reports a
		/// change only if it was set.
		/// </summary>
		public bool SerializeTimestamp(string key, ref Timestamp value)
		{
			object raw;
			if (!_data.TryGetValue(key, out raw))
			{
				return false;
			}
			Timestamp old = value;
			if (raw == null)
			{
				value = default(Timestamp);
				return old.IsDefined;
			}
			double seconds;
			if (!TryToDouble(raw, out seconds))
			{
				return false;
			}
			// Example: if old is 100 s ahead, an incoming 100.4 differs by 0.4 and reports no
			// change, while an incoming 102 reports a change.
			value = Timestamp.FromOffset(seconds);
			// the same "seconds from now" read a moment later is no change
			return !old.IsDefined || Math.Abs(old.SecondsFromNow - value.SecondsFromNow) >= 1f;
		}

		/// <summary>
		/// An array cannot grow in place, so its elements are updated in a list; a new array is
		/// assigned only when the field was null or something changed, otherwise the old array is
		/// kept.
		/// </summary>
		public bool SerializeArray<T>(string key, ref T[] value)
		{
			object raw;
			if (!_data.TryGetValue(key, out raw))
			{
				return false;
			}
			if (raw == null)
			{
				bool wasSet = value != null;
				value = null;
				return wasSet;
			}
			// A value that is not a list is ignored and leaves the field as it was.
			var incoming = raw as IList;
			if (incoming == null)
			{
				return false;
			}
			var items = new List<T>();
			if (value != null)
			{
				items.AddRange(value);
			}
			// The existing elements go in first so that merging by id can update them and keep the
			// ones not mentioned.
			bool changed = ReadElements(items, typeof(T), incoming, _mode, null);
			if (value == null || changed)
			{
				value = items.ToArray();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unlike arrays, the existing list instance is updated in place.
		/// </summary>
		public bool SerializeList<T>(string key, ref T value) where T : IList
		{
			object raw;
			if (!_data.TryGetValue(key, out raw))
			{
				return false;
			}
			if (raw == null)
			{
				bool wasSet = value != null;
				value = default(T);
				return wasSet;
			}
			var incoming = raw as IList;
			if (incoming == null)
			{
				return false;
			}
			bool created = false;
			if (value == null)
			{
				// A newly created list counts as a change even when the incoming list is empty.
				value = (T)Activator.CreateInstance(typeof(T));
				created = true;
			}
			return ReadElements(value, ElementType(typeof(T)), incoming, _mode, null) || created;
		}

		/// <summary>
		/// Merge applies only to dictionaries of ISerializable values, whose entries are updated in
		/// place and whose keys missing from incoming are kept; in every other case the dictionary
		/// ends up holding exactly the incoming keys.
		/// </summary>
		public bool SerializeDictionary<T>(string key, ref Dictionary<string, T> value)
		{
			object raw;
			if (!_data.TryGetValue(key, out raw))
			{
				return false;
			}
			if (raw == null)
			{
				bool wasSet = value != null;
				value = null;
				return wasSet;
			}
			var incoming = raw as IDictionary<string, object>;
			if (incoming == null)
			{
				return false;
			}
			bool changed = false;
			if (value == null)
			{
				value = new Dictionary<string, T>();
				changed = true;
			}
			bool objects = IsObjectType(typeof(T));
			bool merge = objects && _mode == ListMode.kMerge;
			if (!merge)
			{
				// The keys are copied first, because removing entries while enumerating value.Keys
				// would throw.
				foreach (var existingKey in new List<string>(value.Keys))
				{
					if (!incoming.ContainsKey(existingKey))
					{
						value.Remove(existingKey);
						changed = true;
					}
				}
			}
			foreach (var kvp in incoming)
			{
				T existing;
				bool had = value.TryGetValue(kvp.Key, out existing);
				object converted;
				// An entry that fails to convert is skipped, so an existing value under that key
				// stays as it was.
				if (!TryReadElement(kvp.Value, typeof(T), merge && had ? (object)existing : null, _mode, null, out converted))
				{
					continue;
				}
				// Object entries always count as changed; scalar entries compare written forms, so
				// 5 and 5.0 count as equal.
				if (!had || objects || !SameValue(WriteValue(existing), WriteValue(converted)))
				{
					changed = true;
				}
				value[kvp.Key] = (T)converted;
			}
			return changed;
		}

		/// <summary>
		/// Works like SerializeList, but each new element comes from the factory; existing
		/// serializable elements matched by id are filled in place.
		/// </summary>
		public bool SerializePolymorphicList<T>(string key, ref List<T> value, PolymorphicFactory<object> factory)
		{
			object raw;
			if (!_data.TryGetValue(key, out raw))
			{
				return false;
			}
			if (raw == null)
			{
				bool wasSet = value != null;
				value = null;
				return wasSet;
			}
			var incoming = raw as IList;
			if (incoming == null)
			{
				return false;
			}
			bool created = false;
			if (value == null)
			{
				value = new List<T>();
				created = true;
			}
			return ReadElements(value, typeof(T), incoming, _mode, factory) || created;
		}

		/// <summary>
		/// A missing key or a failed conversion leaves value unchanged; a null is accepted only for
		/// reference types and Nullable types.
		/// </summary>
		private bool ReadScalar<T>(string key, ref T value)
		{
			object raw;
			if (!_data.TryGetValue(key, out raw))
			{
				return false;
			}
			object converted;
			if (!TryReadValue(raw, typeof(T), null, _mode, out converted))
			{
				return false;
			}
			// read is read, the same value or not: callers start a local at a marker (-1) and act on what came
			value = (T)converted;
			return true;
		}

		/// <summary>
		/// A null for a struct, or for a field that is already null, reports no change.
		/// </summary>
		private bool ReadObject<T>(string key, ref T value)
		{
			object raw;
			if (!_data.TryGetValue(key, out raw))
			{
				return false;
			}
			if (raw == null)
			{
				if (typeof(T).IsValueType || value == null)
				{
					return false;
				}
				value = default(T);
				return true;
			}
			object converted;
			// value is passed as the existing target, so a non-null reference keeps its identity
			// and only the keys present in the data are overwritten.
			if (!TryReadValue(raw, typeof(T), value, _mode, out converted))
			{
				return false;
			}
			value = (T)converted;
			return true;
		}
	}

	/// <summary>
	/// Builds one dictionary level; nested objects become nested dictionaries because WriteValue
	/// calls Serialize on them, and each call returns false since saving changes no field.
	/// </summary>
	private sealed class Writer : IStreamSerializer
	{
		public readonly Dictionary<string, object> data = new Dictionary<string, object>();

		public bool isLoading { get { return false; } }
		public bool isSaving { get { return true; } }
		public ListMode Mode { get { return ListMode.kReplace; } }

		// while saving every key is there to be written
		public bool HasKey(string key)
		{
			return true;
		}

		public object GetValue(string key)
		{
			return null;
		}

		public bool Serialize(string key, ref bool value)
		{
			return Write(key, value);
		}

		public bool Serialize(string key, ref int value)
		{
			return Write(key, value);
		}

		public bool Serialize(string key, ref long value)
		{
			return Write(key, value);
		}

		public bool Serialize(string key, ref float value)
		{
			return Write(key, value);
		}

		public bool Serialize(string key, ref string value)
		{
			return Write(key, value);
		}

		public bool Serialize(string key, ref Vector2 value)
		{
			return Write(key, value);
		}

		public bool Serialize<T>(string key, ref T value) where T : ISerializable
		{
			return Write(key, value);
		}

		public bool SerializeInline<T>(string key, ref T value) where T : struct, ISerializable
		{
			return Write(key, value);
		}

		public bool SerializeEnum<T>(string key, ref T value) where T : struct, Enum
		{
			return Write(key, value);
		}

		public bool SerializeTimestamp(string key, ref Timestamp value)
		{
			return Write(key, value);
		}

		public bool SerializeArray<T>(string key, ref T[] value)
		{
			return Write(key, value);
		}

		public bool SerializeList<T>(string key, ref T value) where T : IList
		{
			return Write(key, value);
		}

		public bool SerializeDictionary<T>(string key, ref Dictionary<string, T> value)
		{
			return Write(key, value);
		}

		public bool SerializePolymorphicList<T>(string key, ref List<T> value, PolymorphicFactory<object> factory)
		{
			return Write(key, value);
		}

		/// <summary>
		/// A repeated key overwrites the earlier entry.
		/// </summary>
		private bool Write(string key, object value)
		{
			data[key] = WriteValue(value);
			return false;
		}
	}

	/// <summary>
	/// Applies a delete spec: only keys present in data are acted on, scalars and timestamps are
	/// never removed, and changed collects whether anything inside this object was removed.
	/// </summary>
	private sealed class Deleter : IStreamSerializer
	{
		private readonly IDictionary<string, object> _data;
		public bool changed;

		public Deleter(IDictionary<string, object> data)
		{
			_data = data;
		}

		public bool isLoading { get { return true; } }
		public bool isSaving { get { return false; } }
		public ListMode Mode { get { return ListMode.kMerge; } }

		public bool HasKey(string key)
		{
			return _data.ContainsKey(key);
		}

		public object GetValue(string key)
		{
			return null;
		}

		/// <summary>
		/// Scalar fields are left as they are; a delete spec cannot remove them.
		/// </summary>
		public bool Serialize(string key, ref bool value)
		{
			return false;
		}

		public bool Serialize(string key, ref int value)
		{
			return false;
		}

		public bool Serialize(string key, ref long value)
		{
			return false;
		}

		public bool Serialize(string key, ref float value)
		{
			return false;
		}

		public bool Serialize(string key, ref string value)
		{
			return false;
		}

		public bool Serialize(string key, ref Vector2 value)
		{
			return false;
		}

		public bool SerializeEnum<T>(string key, ref T value) where T : struct, Enum
		{
			return false;
		}

		public bool SerializeTimestamp(string key, ref Timestamp value)
		{
			return false;
		}

		public bool Serialize<T>(string key, ref T value) where T : ISerializable
		{
			return DeleteInObject(key, ref value);
		}

		public bool SerializeInline<T>(string key, ref T value) where T : struct, ISerializable
		{
			return DeleteInObject(key, ref value);
		}

		/// <summary>
		/// Removes from a list copy and assigns a new array only when an element was removed or
		/// changed.
		/// </summary>
		public bool SerializeArray<T>(string key, ref T[] value)
		{
			var specs = Specs(key);
			if (specs == null || value == null)
			{
				return false;
			}
			var items = new List<T>(value);
			if (!DeleteElements(items, specs))
			{
				return false;
			}
			value = items.ToArray();
			changed = true;
			return true;
		}

		public bool SerializeList<T>(string key, ref T value) where T : IList
		{
			var specs = Specs(key);
			if (specs == null || value == null)
			{
				return false;
			}
			return Changed(DeleteElements(value, specs));
		}

		public bool SerializePolymorphicList<T>(string key, ref List<T> value, PolymorphicFactory<object> factory)
		{
			var specs = Specs(key);
			if (specs == null || value == null)
			{
				return false;
			}
			return Changed(DeleteElements(value, specs));
		}

		/// <summary>
		/// Each spec key names one entry: a non-empty nested dictionary deletes inside a
		/// serializable entry, and anything else, such as null, {} or a number, removes the entry
		/// outright.
		/// </summary>
		public bool SerializeDictionary<T>(string key, ref Dictionary<string, T> value)
		{
			object raw;
			_data.TryGetValue(key, out raw);
			var spec = raw as IDictionary<string, object>;
			if (spec == null || value == null)
			{
				return false;
			}
			bool removed = false;
			foreach (var kvp in spec)
			{
				T existing;
				if (!value.TryGetValue(kvp.Key, out existing))
				{
					continue;
				}
				var sub = kvp.Value as IDictionary<string, object>;
				var serializable = existing as ISerializable;
				if (sub != null && sub.Count > 0 && serializable != null)
				{
					removed |= DeleteFrom(serializable, sub);
					// The entry is written back because a struct value is a boxed copy; for a
					// class it is the same instance.
					value[kvp.Key] = (T)(object)serializable;
				}
				else
				{
					value.Remove(kvp.Key);
					AfterDelete(existing);
					removed = true;
				}
			}
			return Changed(removed);
		}

		/// <summary>
		/// Adds a sub-result to changed, which DeleteFrom returns to the parent.
		/// </summary>
		private bool Changed(bool removed)
		{
			changed |= removed;
			return removed;
		}

		/// <summary>
		/// Accepts one spec dictionary or a list of them; list entries that are not dictionaries
		/// are skipped, and any other value gives null.
		/// </summary>
		private List<IDictionary<string, object>> Specs(string key)
		{
			object raw;
			if (!_data.TryGetValue(key, out raw))
			{
				return null;
			}
			var specs = new List<IDictionary<string, object>>();
			var single = raw as IDictionary<string, object>;
			if (single != null)
			{
				specs.Add(single);
				return specs;
			}
			var list = raw as IList;
			if (list == null)
			{
				return null;
			}
			foreach (var entry in list)
			{
				var spec = entry as IDictionary<string, object>;
				if (spec != null)
				{
					specs.Add(spec);
				}
			}
			return specs;
		}

		/// <summary>
		/// A reference field whose spec is exactly {"id": x}, with a matching id, is set to null;
		/// any other spec is applied inside the object.
		/// </summary>
		private bool DeleteInObject<T>(string key, ref T value)
		{
			object raw;
			_data.TryGetValue(key, out raw);
			var spec = raw as IDictionary<string, object>;
			if (spec == null || value == null)
			{
				return false;
			}
			if (!typeof(T).IsValueType && spec.Count == 1 && spec.ContainsKey("id") && Matches(value, spec))
			{
				object deleted = value;
				value = default(T);
				AfterDelete(deleted);
				return Changed(true);
			}
			// Boxing lets DeleteFrom change a struct through the interface, and the changed copy
			// is then unboxed back into value.
			object boxed = value;
			bool removed = DeleteFrom((ISerializable)boxed, spec);
			value = (T)boxed;
			return Changed(removed);
		}

		/// <summary>
		/// Each spec acts on at most one element, the first match, so removing two elements with
		/// the same id takes two specs.
		/// </summary>
		private static bool DeleteElements(IList items, List<IDictionary<string, object>> specs)
		{
			bool removed = false;
			foreach (var spec in specs)
			{
				for (int i = 0; i < items.Count; ++i)
				{
					if (!Matches(items[i], spec))
					{
						continue;
					}
					var element = items[i];
					var serializable = element as ISerializable;
					// Example: {"id": 7} removes element 7, while {"id": 7, "slots": [{"id": 2}]}
					// removes slot 2 inside element 7 and keeps element 7.
					if (IsOnlyIdentity(spec) || serializable == null)
					{
						// Removing at index i is fine because the loop breaks right after.
						items.RemoveAt(i);
						AfterDelete(element);
						removed = true;
					}
					else
					{
						removed |= DeleteFrom(serializable, spec);
						items[i] = serializable;
					}
					break;
				}
			}
			return removed;
		}

		// a spec that names only the element (its id, or its keys when it has no id) deletes that element
		private static bool IsOnlyIdentity(IDictionary<string, object> spec)
		{
			return !spec.ContainsKey("id") || spec.Count == 1;
		}

		/// <summary>
		/// An id in the spec decides on its own; without one, a serializable element must have
		/// every spec key with the same written value, a plain value matches a one-entry spec
		/// holding it, and an empty spec matches nothing.
		/// </summary>
		private static bool Matches(object element, IDictionary<string, object> spec)
		{
			if (element == null)
			{
				return false;
			}
			object specId;
			if (spec.TryGetValue("id", out specId))
			{
				// IdKey normalizes both sides, so 7.0 matches 7, and an id that is null, a list or
				// a dictionary never matches.
				return IdKey(specId) != null && IdKey(specId) == ElementId(element);
			}
			var serializable = element as ISerializable;
			if (serializable == null)
			{
				return spec.Count == 1 && SameValue(WriteValue(element), FirstValue(spec));
			}
			// The whole element is written out for each comparison.
			var written = JsonSerializable.Serialize(serializable);
			foreach (var kvp in spec)
			{
				object value;
				if (!written.TryGetValue(kvp.Key, out value) || !SameValue(value, kvp.Value))
				{
					return false;
				}
			}
			return spec.Count > 0;
		}

		/// <summary>
		/// Dictionary order is undefined, but this is only used when the spec has exactly one
		/// entry.
		/// </summary>
		private static object FirstValue(IDictionary<string, object> spec)
		{
			foreach (var kvp in spec)
			{
				return kvp.Value;
			}
			return null;
		}

		private static void AfterDelete(object deleted)
		{
			var deletable = deleted as IDeletable;
			if (deletable != null)
			{
				deletable.AfterDelete();
			}
		}
	}

	/// <summary>
	/// Caches each type's id field or property; a null entry records that a type has none, so
	/// FindIdMember runs once per type, and ElementId guards the cache with a lock.
	/// </summary>
	private static readonly Dictionary<Type, MemberInfo> sIdMembers = new Dictionary<Type, MemberInfo>();

	private static bool IsObjectType(Type type)
	{
		return typeof(ISerializable).IsAssignableFrom(type);
	}

	/// <summary>
	/// Falls back to object, which TryReadValue passes through unconverted.
	/// </summary>
	private static Type ElementType(Type listType)
	{
		if (listType.IsArray)
		{
			return listType.GetElementType();
		}
		for (var t = listType; t != null; t = t.BaseType)
		{
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return t.GetGenericArguments()[0];
			}
		}
		foreach (var iface in listType.GetInterfaces())
		{
			if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IList<>))
			{
				return iface.GetGenericArguments()[0];
			}
		}
		return typeof(object);
	}

	/// <summary>
	/// Example: existing ints [1, 2] with incoming ["1", 2] convert to [1, 2], show no difference,
	/// leave items untouched and return false.
	/// </summary>
	private static bool ReadElements(IList items, Type elementType, IList incoming, ListMode mode, PolymorphicFactory<object> factory)
	{
		bool objects = factory != null || IsObjectType(elementType);
		// An empty incoming list passes AllHaveIds, so in merge mode an object list is left as it
		// is instead of being emptied.
		if (mode == ListMode.kMerge && objects && AllHaveIds(incoming))
		{
			return MergeById(items, elementType, incoming, factory);
		}

		var replaced = new List<object>();
		foreach (var raw in incoming)
		{
			object converted;
			if (TryReadElement(raw, elementType, null, mode, factory, out converted))
			{
				replaced.Add(converted);
			}
		}
		// Object lists always count as changed, since their elements here are new instances.
		bool changed = objects || items.Count != replaced.Count;
		for (int i = 0; !changed && i < replaced.Count; ++i)
		{
			changed = !SameValue(WriteValue(items[i]), WriteValue(replaced[i]));
		}
		if (changed)
		{
			// The same list instance is cleared and refilled, so outside references see the new
			// elements.
			items.Clear();
			foreach (var element in replaced)
			{
				items.Add(element);
			}
		}
		return changed;
	}

	/// <summary>
	/// Indexes existing elements by id, the first one winning among duplicates; each incoming entry
	/// with a known id is read into that element and the others are appended. Elements absent from
	/// incoming are kept, and the result is always true.
	/// </summary>
	private static bool MergeById(IList items, Type elementType, IList incoming, PolymorphicFactory<object> factory)
	{
		var indexById = new Dictionary<string, int>();
		for (int i = 0; i < items.Count; ++i)
		{
			var id = ElementId(items[i]);
			if (id != null && !indexById.ContainsKey(id))
			{
				indexById[id] = i;
			}
		}
		foreach (var raw in incoming)
		{
			// The cast holds because AllHaveIds checked every entry.
			var dict = (IDictionary<string, object>)raw;
			var id = IdKey(dict["id"]);
			int index;
			object converted;
			if (id != null && indexById.TryGetValue(id, out index))
			{
				if (TryReadElement(dict, elementType, items[index], ListMode.kMerge, factory, out converted))
				{
					items[index] = converted;
				}
			}
			else if (TryReadElement(dict, elementType, null, ListMode.kMerge, factory, out converted))
			{
				items.Add(converted);
				// Indexing the appended element makes a later entry with the same id in this batch
				// merge into it instead of adding another.
				if (id != null)
				{
					indexById[id] = items.Count - 1;
				}
			}
		}
		return true;
	}

	private static bool AllHaveIds(IList incoming)
	{
		foreach (var raw in incoming)
		{
			var dict = raw as IDictionary<string, object>;
			if (dict == null || !dict.ContainsKey("id"))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Filling the existing element in place comes first; with a factory, the entry must be a
	/// dictionary and the created element an instance of elementType, or it is dropped.
	/// </summary>
	private static bool TryReadElement(object raw, Type elementType, object existing, ListMode mode, PolymorphicFactory<object> factory, out object result)
	{
		result = null;
		var dict = raw as IDictionary<string, object>;
		var existingObject = existing as ISerializable;
		if (existingObject != null && dict != null)
		{
			Deserialize(existingObject, dict, mode);
			result = existingObject;
			return true;
		}
		if (factory == null)
		{
			return TryReadValue(raw, elementType, existing, mode, out result);
		}
		if (dict == null)
		{
			return false;
		}
		var created = factory(dict);
		if (created == null || !elementType.IsInstanceOfType(created))
		{
			return false;
		}
		var serializable = created as ISerializable;
		if (serializable != null)
		{
			Deserialize(serializable, dict, mode);
		}
		result = created;
		return true;
	}

	/// <summary>
	/// Returns false when raw cannot become type; exceptions from conversion or construction are
	/// caught below and also give false.
	/// </summary>
	private static bool TryReadValue(object raw, Type type, object existing, ListMode mode, out object result)
	{
		result = null;
		var underlying = Nullable.GetUnderlyingType(type);
		if (raw == null)
		{
			// A null succeeds, as null, only for reference types and Nullable types, so it cannot
			// zero a plain int.
			return !type.IsValueType || underlying != null;
		}
		if (underlying != null)
		{
			type = underlying;
		}
		if (type == typeof(object))
		{
			result = raw;
			return true;
		}
		try
		{
			if (type == typeof(string))
			{
				// Numbers become text, for example 12 becomes "12"; nested dictionaries and lists
				// are refused even though a text was produced.
				result = raw as string ?? Convert.ToString(raw, CultureInfo.InvariantCulture);
				return !(raw is IDictionary<string, object>) && !(raw is IList);
			}
			if (type.IsEnum)
			{
				return TryParseEnum(raw, type, out result);
			}
			if (type == typeof(bool))
			{
				var text = raw as string;
				// Text must be true or false in any letter case, since other text throws and is
				// caught; a number reads as true when it is non-zero.
				result = text != null ? bool.Parse(text) : Convert.ToBoolean(raw, CultureInfo.InvariantCulture);
				return true;
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				if (!(raw is IConvertible))
				{
					return false;
				}
				// Converting a fractional number to an integer type rounds, so 3.7 becomes 4; a
				// value out of range throws OverflowException and gives false.
				result = Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
				return true;
			}
			if (type == typeof(Vector2))
			{
				return TryReadVector2(raw, out result);
			}
			if (type == typeof(Timestamp))
			{
				double seconds;
				if (!TryToDouble(raw, out seconds))
				{
					return false;
				}
				// The number is seconds from now, the same form WriteValue writes.
				result = Timestamp.FromOffset(seconds);
				return true;
			}
			if (IsObjectType(type))
			{
				var dict = raw as IDictionary<string, object>;
				if (dict == null)
				{
					return false;
				}
				var target = existing;
				if (target == null)
				{
					if (type.IsAbstract || type.IsInterface)
					{
						return false;
					}
					// Passing true allows a private parameterless constructor; a type with none
					// throws MissingMethodException, which is caught below.
					target = Activator.CreateInstance(type, true);
				}
				Deserialize((ISerializable)target, dict, mode);
				result = target;
				return true;
			}
			// A value that already fits, such as a Dictionary<string, object> for that type, is
			// kept as the same instance; List<> is excluded so that its elements get converted.
			if (type.IsInstanceOfType(raw) && !IsGenericList(type))
			{
				result = raw;
				return true;
			}
			if (type.IsArray || IsGenericList(type))
			{
				var list = raw as IList;
				if (list == null)
				{
					return false;
				}
				var elementType = ElementType(type);
				// Elements are read in replace mode into a typed List first, then copied into an
				// array or the target list type.
				var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
				ReadElements(items, elementType, list, ListMode.kReplace, null);
				if (type.IsArray)
				{
					var array = Array.CreateInstance(elementType, items.Count);
					items.CopyTo(array, 0);
					result = array;
				}
				else
				{
					var typed = (IList)Activator.CreateInstance(type);
					foreach (var item in items)
					{
						typed.Add(item);
					}
					result = typed;
				}
				return true;
			}
			// Entries that fail to convert are left out of the result.
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>) && type.GetGenericArguments()[0] == typeof(string))
			{
				var dict = raw as IDictionary<string, object>;
				if (dict == null)
				{
					return false;
				}
				var valueType = type.GetGenericArguments()[1];
				var typed = (IDictionary)Activator.CreateInstance(type);
				foreach (var kvp in dict)
				{
					object converted;
					if (TryReadValue(kvp.Value, valueType, null, mode, out converted))
					{
						typed[kvp.Key] = converted;
					}
				}
				result = typed;
				return true;
			}
		}
		catch (FormatException)
		{
		}
		catch (InvalidCastException)
		{
		}
		catch (OverflowException)
		{
		}
		catch (MissingMethodException)
		{
		}
		return false;
	}

	/// <summary>
	/// Accepts [x, y] with any extra items ignored, or a dictionary with x and y keys; the numbers
	/// may also be numeric strings.
	/// </summary>
	private static bool TryReadVector2(object raw, out object result)
	{
		result = null;
		double x;
		double y;
		var list = raw as IList;
		var dict = raw as IDictionary<string, object>;
		if (list != null && list.Count >= 2 && TryToDouble(list[0], out x) && TryToDouble(list[1], out y))
		{
			result = new Vector2((float)x, (float)y);
			return true;
		}
		object rawX;
		object rawY;
		if (dict != null && dict.TryGetValue("x", out rawX) && dict.TryGetValue("y", out rawY) && TryToDouble(rawX, out x) && TryToDouble(rawY, out y))
		{
			result = new Vector2((float)x, (float)y);
			return true;
		}
		return false;
	}

	private static bool IsGenericList(Type type)
	{
		return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
	}

	/// <summary>
	/// Booleans are refused even though they are IConvertible, so true never reads as 1.
	/// </summary>
	private static bool TryToDouble(object raw, out double result)
	{
		result = 0;
		if (raw == null || raw is bool || !(raw is IConvertible))
		{
			return false;
		}
		try
		{
			result = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
			return true;
		}
		catch (FormatException)
		{
			return false;
		}
	}

	/// <summary>
	/// A number maps straight to the underlying value, even when no member has that value.
	/// </summary>
	private static bool TryParseEnum(object raw, Type type, out object result)
	{
		result = null;
		var text = raw as string;
		if (text == null)
		{
			if (raw is bool || !(raw is IConvertible))
			{
				return false;
			}
			result = Enum.ToObject(type, Convert.ToInt64(raw, CultureInfo.InvariantCulture));
			return true;
		}
		if (Enum.TryParse(type, text, true, out result))
		{
			return true;
		}
		// Separators are dropped and the next letter raised, so "on_voyage" becomes "OnVoyage";
		// because matching ignores case, dropping the separators is what lets this second try
		// succeed.
		var pascal = new StringBuilder();
		bool upper = true;
		foreach (char c in text)
		{
			if (c == '_' || c == '-' || c == ' ')
			{
				upper = true;
				continue;
			}
			pascal.Append(upper ? char.ToUpperInvariant(c) : c);
			upper = false;
		}
		return Enum.TryParse(type, pascal.ToString(), true, out result);
	}

	/// <summary>
	/// Gives each value the form used for output and comparison. The checks run in order: strings
	/// before the enumerable case, enum names, integer types as long, and floats and decimals as
	/// double.
	/// </summary>
	private static object WriteValue(object value)
	{
		if (value == null || value is string || value is bool)
		{
			return value;
		}
		if (value is Enum)
		{
			return value.ToString();
		}
		if (value is float)
		{
			// Going through the shortest round-trip text keeps 0.1f as 0.1 instead of the widened
			// 0.10000000149011612.
			return double.Parse(((float)value).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}
		if (value is double || value is decimal)
		{
			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}
		// ulong stays as it is because large values would overflow Convert.ToInt64.
		if (value is ulong)
		{
			return value;
		}
		if (value.GetType().IsPrimitive)
		{
			return Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}
		if (value is Vector2)
		{
			var vector = (Vector2)value;
			return new List<object> { WriteValue(vector.x), WriteValue(vector.y) };
		}
		if (value is Timestamp)
		{
			var timestamp = (Timestamp)value;
			if (!timestamp.IsDefined)
			{
				return null;
			}
			// Written as whole seconds from the time of writing, the same form the Reader accepts.
			return (long)Math.Round(timestamp.SecondsFromNow);
		}
		var serializable = value as ISerializable;
		if (serializable != null)
		{
			return Serialize(serializable);
		}
		// Dictionaries are checked before the general IEnumerable case, since they are enumerable
		// too.
		var dict = value as IDictionary;
		if (dict != null)
		{
			var written = new Dictionary<string, object>();
			foreach (DictionaryEntry entry in dict)
			{
				written[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = WriteValue(entry.Value);
			}
			return written;
		}
		var list = value as IEnumerable;
		if (list != null)
		{
			var written = new List<object>();
			foreach (var element in list)
			{
				written.Add(WriteValue(element));
			}
			return written;
		}
		return value.ToString();
	}

	/// <summary>
	/// Compares written forms: lists by position, dictionaries by key, and numbers as doubles, so 1
	/// and 1.0 match.
	/// </summary>
	private static bool SameValue(object a, object b)
	{
		if (a == null || b == null)
		{
			return a == null && b == null;
		}
		var listA = a as IList;
		var listB = b as IList;
		if (listA != null || listB != null)
		{
			if (listA == null || listB == null || listA.Count != listB.Count)
			{
				return false;
			}
			for (int i = 0; i < listA.Count; ++i)
			{
				if (!SameValue(listA[i], listB[i]))
				{
					return false;
				}
			}
			return true;
		}
		var dictA = a as IDictionary<string, object>;
		var dictB = b as IDictionary<string, object>;
		if (dictA != null || dictB != null)
		{
			if (dictA == null || dictB == null || dictA.Count != dictB.Count)
			{
				return false;
			}
			foreach (var kvp in dictA)
			{
				object other;
				if (!dictB.TryGetValue(kvp.Key, out other) || !SameValue(kvp.Value, other))
				{
					return false;
				}
			}
			return true;
		}
		if (a is string || b is string || a is bool || b is bool)
		{
			// Two strings compare exactly; a string or bool against another kind compares as text
			// ignoring case, so true matches "True" and 5 matches "5".
			return a.Equals(b) || (!(a is string && b is string) && string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase));
		}
		if (a is IConvertible && b is IConvertible)
		{
			return Convert.ToDouble(a, CultureInfo.InvariantCulture) == Convert.ToDouble(b, CultureInfo.InvariantCulture);
		}
		return a.Equals(b);
	}

	/// <summary>
	/// Whole-number floating values below 9e15 print as integers, so 42, 42L and 42.0 all give
	/// "42"; null, lists and dictionaries have no key.
	/// </summary>
	private static string IdKey(object id)
	{
		if (id == null || id is IDictionary<string, object> || id is IList)
		{
			return null;
		}
		if (id is double || id is float || id is decimal)
		{
			double d = Convert.ToDouble(id, CultureInfo.InvariantCulture);
			if (d == Math.Floor(d) && Math.Abs(d) < 9e15)
			{
				return ((long)d).ToString(CultureInfo.InvariantCulture);
			}
		}
		return Convert.ToString(id, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Reads an id field or property found by reflection, or else the "id" key of the element's own
	/// written form.
	/// </summary>
	private static string ElementId(object element)
	{
		if (element == null)
		{
			return null;
		}
		var type = element.GetType();
		MemberInfo member;
		lock (sIdMembers)
		{
			if (!sIdMembers.TryGetValue(type, out member))
			{
				member = FindIdMember(type);
				sIdMembers[type] = member;
			}
		}
		var field = member as FieldInfo;
		if (field != null)
		{
			return IdKey(field.GetValue(element));
		}
		var property = member as PropertyInfo;
		if (property != null)
		{
			return IdKey(property.GetValue(element, null));
		}
		var serializable = element as ISerializable;
		if (serializable == null)
		{
			return null;
		}
		object id;
		Serialize(serializable).TryGetValue("id", out id);
		return IdKey(id);
	}

	/// <summary>
	/// Looks for a member named exactly id, from the type up through its base classes; at each
	/// level a field wins over a property, which must be readable and take no index.
	/// </summary>
	private static MemberInfo FindIdMember(Type type)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (var t = type; t != null && t != typeof(object); t = t.BaseType)
		{
			var field = t.GetField("id", flags);
			if (field != null)
			{
				return field;
			}
			var property = t.GetProperty("id", flags);
			if (property != null && property.GetIndexParameters().Length == 0 && property.CanRead)
			{
				return property;
			}
		}
		return null;
	}
}
