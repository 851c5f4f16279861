/*
 * Turns UTF-8 bytes into MiniJSON objects after dropping a leading byte-order mark; null or empty
 * input gives null.
 */
using System.Text;

namespace SmallerJSON
{
	public static class Json
	{
		public static object Deserialize(byte[] json)
		{
			if (json == null || json.Length == 0)
			{
				return null;
			}
			return MiniJSON.Json.Deserialize(Encoding.UTF8.GetString(json).TrimStart('\uFEFF'));
		}
	}
}
