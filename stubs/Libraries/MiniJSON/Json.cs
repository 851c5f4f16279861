// Stands in for the MiniJSON library (MiniJSON.Json): JSON text to and from Dictionary<string, object>, List<object>, string, long, double, bool and null, on System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		private static readonly JsonReaderOptions sReaderOptions = new JsonReaderOptions
		{
			AllowTrailingCommas = true,
			CommentHandling = JsonCommentHandling.Skip,
			MaxDepth = 512
		};

		private static readonly JsonWriterOptions sWriterOptions = new JsonWriterOptions
		{
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			SkipValidation = true,
			MaxDepth = 512
		};

		public static object Deserialize(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			try
			{
				var reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(json), sReaderOptions);
				if (!reader.Read())
				{
					return null;
				}
				return ReadValue(ref reader);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, sWriterOptions))
				{
					WriteValue(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static object ReadValue(ref Utf8JsonReader reader)
		{
			switch (reader.TokenType)
			{
				case JsonTokenType.StartObject:
					var dict = new Dictionary<string, object>();
					while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
					{
						string key = reader.GetString();
						reader.Read();
						dict[key] = ReadValue(ref reader);
					}
					return dict;
				case JsonTokenType.StartArray:
					var list = new List<object>();
					while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
					{
						list.Add(ReadValue(ref reader));
					}
					return list;
				case JsonTokenType.String:
					return reader.GetString();
				case JsonTokenType.Number:
					long whole;
					// A number with an exponent or too large for a long becomes a double here,
					// where MiniJSON parses any number without '.' as a long and gives 0 when that
					// fails.
					if (reader.ValueSpan.IndexOfAny((byte)'.', (byte)'e', (byte)'E') < 0 && reader.TryGetInt64(out whole))
					{
						return whole;
					}
					return reader.GetDouble();
				case JsonTokenType.True:
					return true;
				case JsonTokenType.False:
					return false;
				default:
					return null;
			}
		}

		private static void WriteValue(Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
			}
			else if (value is string)
			{
				writer.WriteStringValue((string)value);
			}
			else if (value is bool)
			{
				writer.WriteBooleanValue((bool)value);
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					WriteValue(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IList)
			{
				writer.WriteStartArray();
				foreach (var element in (IList)value)
				{
					WriteValue(writer, element);
				}
				writer.WriteEndArray();
			}
			else if (value is char)
			{
				writer.WriteStringValue(value.ToString());
			}
			else if (value is float || value is double)
			{
				double number = value is float ? double.Parse(((float)value).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) : (double)value;
				// NaN and infinities become null here, where MiniJSON writes the text that
				// ToString("R") gives for them.
				if (double.IsNaN(number) || double.IsInfinity(number))
				{
					writer.WriteNullValue();
				}
				else
				{
					writer.WriteNumberValue(number);
				}
			}
			else if (value is decimal)
			{
				writer.WriteNumberValue((decimal)value);
			}
			else if (value is ulong)
			{
				writer.WriteNumberValue((ulong)value);
			}
			else if (value is int || value is uint || value is long || value is sbyte || value is byte || value is short || value is ushort)
			{
				writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			else
			{
				writer.WriteStringValue(value.ToString());
			}
		}
	}
}
