/*
 * Wraps a List<T> so it can be read from or written to JSON under a key chosen at construction.
 * Deserialize creates a wrapper for that key and lets a network response fill it.
 */
using System.Collections.Generic;


namespace ServerData
{
	public class SerializableList<T> : JsonSerializable.ISerializable
	{
		public string key;

		/// <summary>
		/// Starts empty, so Count is 0 until data is read.
		/// </summary>
		public List<T> list = new List<T>();


		public SerializableList(string key)
		{
			this.key = key;
		}


		public int Count
		{
			get { return list.Count; }
		}

		public T this[int i]
		{
			get { return list[i]; }
			set { list[i] = value; }
		}
		

		public virtual void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.SerializeList(key, ref list);
		}


		public static SerializableList<T> Deserialize(NetMsg.Response response, string key)
		{
			SerializableList<T> serializableList = new SerializableList<T>(key);
			response.DeserializeInto(serializableList);
			return serializableList;
		}
	}
}
