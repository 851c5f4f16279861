/*
 * Builds a new T, fills it through the response's DeserializeInto, either whole or with a key, and
 * returns the filled object.
 */
using static JsonSerializable;

namespace ElsaTo
{
	public static class Ephemeral
	{
		public static T DeserializeResponse<T>(NetMsg.Response response) where T : ISerializable, new()
		{
			T result = new T();
			response.DeserializeInto(result);
			return result;
		}

		public static T DeserializeResponse<T>(string key, NetMsg.Response response) where T : ISerializable, new()
		{
			T result = new T();
			response.DeserializeInto(key, result);
			return result;
		}
	}
}
