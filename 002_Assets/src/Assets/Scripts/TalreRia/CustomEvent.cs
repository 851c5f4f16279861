/*
 * Builds an analytics event by chaining setters on a named event, then sends it through
 * SwrveCore.NamedEvent with a string payload that holds only the fields that were set.
 */
using System.Collections.Generic;
using System.Globalization;

namespace TalreRia
{
	public class CustomEvent
	{
		private readonly string _name;
		private readonly string _source;
		private string _category;
		private string _subcategory;
		private string _value;
		private int? _valueInt;

		public CustomEvent(string name) : this(null, name)
		{
		}

		public CustomEvent(UnityEngine.Object source, string name)
		{
			_name = name;
			// Unity's overloaded == also treats a destroyed object as null, so no source is
			// recorded in that case.
			_source = source == null ? null : source.name;
		}

		public CustomEvent Category(string category)
		{
			_category = category;
			return this;
		}

		public CustomEvent Subcategory(string subcategory)
		{
			_subcategory = subcategory;
			return this;
		}

		public CustomEvent Value(string value)
		{
			_value = value;
			return this;
		}

		/// <summary>
		/// The int is stored as invariant text under "value", so 42 becomes "42"; ValueInt goes
		/// under "value_int" instead.
		/// </summary>
		public CustomEvent Value(int value)
		{
			return Value(value.ToString(CultureInfo.InvariantCulture));
		}

		public CustomEvent ValueInt(int value)
		{
			_valueInt = value;
			return this;
		}

		public void Send()
		{
			var payload = new Dictionary<string, string>();
			if (_source != null)
			{
				payload["source"] = _source;
			}
			if (_category != null)
			{
				payload["category"] = _category;
			}
			if (_subcategory != null)
			{
				payload["subcategory"] = _subcategory;
			}
			if (_value != null)
			{
				payload["value"] = _value;
			}
			if (_valueInt.HasValue)
			{
				payload["value_int"] = _valueInt.Value.ToString(CultureInfo.InvariantCulture);
			}
			SwrveCore.NamedEvent(_name, payload);
		}
	}
}
