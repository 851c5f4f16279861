/*
 * Holds the message of the day read from the server: a title, text, image, link and extra
 * messages.
 */
using System.Collections.Generic;
using DisruptorUnity3d;
using static JsonSerializable;

public class MOTD : ISerializable
{
	public string title;
	public string text;
	public ImageRef image;
	public string url;
	public List<AdditionalMOTD> additional = new List<AdditionalMOTD>();

	public bool IsEmpty
	{
		// An image or link with no title, text or extra messages still counts as empty.
		get { return string.IsNullOrEmpty(title) && string.IsNullOrEmpty(text) && additional.Count == 0; }
	}

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("title", ref title);
		s.Serialize("text", ref text);
		s.Serialize("image", ref image);
		s.Serialize("url", ref url);
		s.SerializeList("additional_motds", ref additional);
	}
}
