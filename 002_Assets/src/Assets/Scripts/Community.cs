/*
 * Reads or writes a community link's name, URL and icon under matching keys.
 */
using static JsonSerializable;

public class Community : ISerializable
{
	public string name;
	public string url;
	public ImageRef icon;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("name", ref name);
		s.Serialize("url", ref url);
		s.Serialize("icon", ref icon);
	}
}
