/*
 * Reads or writes the list of chat channel names under the key channels.
 */
using System.Collections.Generic;
using static JsonSerializable;

public class ChatInfoList : ISerializable
{
	public List<string> channels = new List<string>();

	public void Serialize(IStreamSerializer s)
	{
		s.SerializeList("channels", ref channels);
	}
}
