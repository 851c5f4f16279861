/*
 * Builds JSON text in a StringBuilder through paired Start and End calls and keyed Write calls,
 * then returns it as UTF-8 bytes. A stack holds one flag per open array or object, telling whether
 * it already has an element. BeginValue uses that flag to put commas between siblings.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ShipBattle.Log
{
	public sealed class SimpleJsonWriter
	{
		private readonly StringBuilder _builder = new StringBuilder();
		/// <summary>
		/// Each End call must pair with an earlier Start, because Pop on an empty stack throws
		/// InvalidOperationException.
		/// </summary>
		private readonly Stack<bool> _hasElements = new Stack<bool>();

		public void StartArray()
		{
			BeginValue();
			_builder.Append('[');
			_hasElements.Push(false);
		}

		public void EndArray()
		{
			_hasElements.Pop();
			_builder.Append(']');
		}

		public void StartObject()
		{
			BeginValue();
			_builder.Append('{');
			_hasElements.Push(false);
		}

		public void EndObject()
		{
			_hasElements.Pop();
			_builder.Append('}');
		}

		public void WriteInt(string key, int value)
		{
			WriteKey(key);
			_builder.Append(value.ToString(CultureInfo.InvariantCulture));
		}

		public void WriteFloat(string key, float value)
		{
			WriteKey(key);
			// JSON has no NaN or Infinity, so those values are written as null; all other values
			// use the round-trip R format.
			if (float.IsNaN(value) || float.IsInfinity(value))
			{
				_builder.Append("null");
			}
			else
			{
				_builder.Append(value.ToString("R", CultureInfo.InvariantCulture));
			}
		}

		public byte[] ToBytes()
		{
			return Encoding.UTF8.GetBytes(_builder.ToString());
		}

		private void WriteKey(string key)
		{
			BeginValue();
			// Only quote and backslash are escaped in keys.
			_builder.Append('"');
			foreach (char c in key)
			{
				if (c == '"' || c == '\\')
				{
					_builder.Append('\\');
				}
				_builder.Append(c);
			}
			_builder.Append("\":");
		}

		/// <summary>
		/// StartObject, WriteInt("a",1), WriteInt("b",2) and EndObject give {"a":1,"b":2}. The
		/// first flag is false, so no comma is written, and from then on it is true. With no open
		/// container, as for the outermost value, nothing is tracked.
		/// </summary>
		private void BeginValue()
		{
			if (_hasElements.Count == 0)
			{
				return;
			}
			if (_hasElements.Pop())
			{
				_builder.Append(',');
			}
			_hasElements.Push(true);
		}
	}
}
