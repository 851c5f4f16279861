using System;
using System.Collections.Generic;
using System.Text.Json;

namespace SmallerJSON
{
	public static class Json
	{
		private static readonly JsonReaderOptions sOptions = new JsonReaderOptions
		{
			AllowTrailingCommas = true,
			CommentHandling = JsonCommentHandling.Skip,
			MaxDepth = 512
		};

		public static object Deserialize(byte[] json)
		{
			if (json == null || json.Length == 0)
			{
				return null;
			}
			ReadOnlySpan<byte> span = json;
			if (span.Length >= 3 && span[0] == 0xEF && span[1] == 0xBB && span[2] == 0xBF)
			{
				span = span.Slice(3);
			}
			try
			{
				var reader = new Utf8JsonReader(span, sOptions);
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
	}
}
