// Stand-in for the Unity engine: JsonUtility, on System.Text.Json with Unity's serializer rules: the fields that
// Unity serializes (public or [SerializeField], of serializable types), enums as numbers, arrays and List<T>,
// nested [Serializable] classes, Object references as {"instanceID": n}; properties and dictionaries are ignored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		const int MaxDepth = 10;

		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
			{
				return "";
			}
			// Unity throws an ArgumentException for an engine Object that is neither a
			// MonoBehaviour nor a ScriptableObject, such as a Transform. This stub has no such
			// check and writes that object like any other.
			var type = obj.GetType();
			if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type.IsArray || obj is IList)
			{
				return "{}";
			}
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
				{
					WriteObject(writer, obj, type, 0);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public static T FromJson<T>(string json)
		{
			return (T)FromJson(json, typeof(T));
		}

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			// Unity also refuses an abstract type here, with the same ArgumentException. In this
			// stub an abstract type gets past this check and fails in Activator.CreateInstance
			// instead.
			if (typeof(Object).IsAssignableFrom(type))
			{
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			}
			var target = Activator.CreateInstance(type, true);
			using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
			{
				return ReadObject(doc.RootElement, target, type, 0);
			}
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			// This stub returns quietly when objectToOverwrite is null, where Unity throws an
			// ArgumentNullException.
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null)
			{
				return;
			}
			using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
			{
				ReadObject(doc.RootElement, objectToOverwrite, objectToOverwrite.GetType(), 0);
			}
		}

		static List<FieldInfo> Fields(Type type)
		{
			var result = new List<FieldInfo>();
			foreach (var f in Cloner.SerializedFields(type))
			{
				if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType))
				{
					result.Add(f);
				}
			}
			return result;
		}

		static Type ElementType(Type type)
		{
			if (type.IsArray)
			{
				return type.GetElementType();
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return type.GetGenericArguments()[0];
			}
			return null;
		}

		static void WriteObject(Utf8JsonWriter writer, object obj, Type type, int depth)
		{
			writer.WriteStartObject();
			if (obj != null && depth < MaxDepth)
			{
				foreach (var f in Fields(type))
				{
					writer.WritePropertyName(f.Name);
					WriteValue(writer, f.GetValue(obj), f.FieldType, depth + 1);
				}
			}
			writer.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
		{
			if (type == typeof(string))
			{
				writer.WriteStringValue((string)value ?? "");
			}
			else if (type == typeof(bool))
			{
				writer.WriteBooleanValue((bool)value);
			}
			else if (type.IsEnum)
			{
				writer.WriteNumberValue(Convert.ToInt64(value));
			}
			else if (type == typeof(float))
			{
				writer.WriteNumberValue((float)value);
			}
			else if (type == typeof(double))
			{
				writer.WriteNumberValue((double)value);
			}
			else if (type == typeof(ulong))
			{
				writer.WriteNumberValue((ulong)value);
			}
			else if (type == typeof(char))
			{
				writer.WriteNumberValue((char)value);
			}
			else if (type.IsPrimitive)
			{
				writer.WriteNumberValue(Convert.ToInt64(value));
			}
			else if (typeof(Object).IsAssignableFrom(type))
			{
				writer.WriteStartObject();
				writer.WriteNumber("instanceID", value as Object == null ? 0 : ((Object)value).GetInstanceID());
				writer.WriteEndObject();
			}
			else if (ElementType(type) != null)
			{
				writer.WriteStartArray();
				if (value != null)
				{
					var element = ElementType(type);
					foreach (var item in (IEnumerable)value)
					{
						WriteValue(writer, item, element, depth);
					}
				}
				writer.WriteEndArray();
			}
			else
			{
				if (value == null && depth < MaxDepth && !type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				{
					value = Activator.CreateInstance(type, true);
				}
				WriteObject(writer, value, type, depth);
			}
		}

		static object ReadObject(JsonElement element, object target, Type type, int depth)
		{
			if (element.ValueKind != JsonValueKind.Object || depth >= MaxDepth)
			{
				return target;
			}
			foreach (var f in Fields(type))
			{
				JsonElement child;
				if (element.TryGetProperty(f.Name, out child))
				{
					f.SetValue(target, ReadValue(child, f.FieldType, f.GetValue(target), depth + 1));
				}
			}
			return target;
		}

		static object ReadValue(JsonElement element, Type type, object current, int depth)
		{
			try
			{
				if (type == typeof(string))
				{
					return element.ValueKind == JsonValueKind.String ? element.GetString() : (element.ValueKind == JsonValueKind.Null ? "" : element.GetRawText());
				}
				if (type == typeof(bool))
				{
					return element.ValueKind == JsonValueKind.True || (element.ValueKind == JsonValueKind.Number && element.GetDouble() != 0);
				}
				if (type.IsEnum)
				{
					if (element.ValueKind == JsonValueKind.String)
					{
						return Enum.Parse(type, element.GetString(), true);
					}
					return Enum.ToObject(type, element.GetInt64());
				}
				if (type.IsPrimitive)
				{
					if (element.ValueKind == JsonValueKind.True || element.ValueKind == JsonValueKind.False)
					{
						return Convert.ChangeType(element.ValueKind == JsonValueKind.True ? 1 : 0, type);
					}
					if (element.ValueKind == JsonValueKind.String)
					{
						return Convert.ChangeType(element.GetString(), type, System.Globalization.CultureInfo.InvariantCulture);
					}
					if (type == typeof(float) || type == typeof(double))
					{
						return Convert.ChangeType(element.GetDouble(), type);
					}
					if (type == typeof(ulong))
					{
						return element.GetUInt64();
					}
					return Convert.ChangeType(element.GetDecimal(), type);
				}
				if (typeof(Object).IsAssignableFrom(type))
				{
					return current;
				}
				var elementType = ElementType(type);
				if (elementType != null)
				{
					var list = new List<object>();
					if (element.ValueKind == JsonValueKind.Array)
					{
						foreach (var item in element.EnumerateArray())
						{
							list.Add(ReadValue(item, elementType, elementType.IsValueType ? Activator.CreateInstance(elementType) : null, depth));
						}
					}
					if (type.IsArray)
					{
						var array = Array.CreateInstance(elementType, list.Count);
						for (int i = 0; i < list.Count; i++)
						{
							array.SetValue(list[i], i);
						}
						return array;
					}
					var result = (IList)Activator.CreateInstance(type);
					foreach (var item in list)
					{
						result.Add(item);
					}
					return result;
				}
				if (element.ValueKind == JsonValueKind.Null)
				{
					return current;
				}
				if (type.IsAbstract || type.IsInterface)
				{
					return current;
				}
				var target = current ?? Activator.CreateInstance(type, true);
				return ReadObject(element, target, type, depth);
			}
			catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is OverflowException || e is ArgumentException)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}
	}
}
