/*
 * Reads a crew avatar's id, names, maximum rarity and images under fixed keys. ListResponse fills
 * a list of avatars from the crew_avatars array, each through the same Serialize.
 */
using System.Collections.Generic;
using static JsonSerializable;

public class CrewAvatar : ISerializable
{
	public sealed class ListResponse : ISerializable
	{
		public List<CrewAvatar> crewAvatars = new List<CrewAvatar>();

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("crew_avatars", ref crewAvatars);
		}
	}

	public int id;
	public string symbol;
	public string name;
	public string shortName;
	public int maxRarity;
	public ImageRef icon;
	public ImageRef portrait;
	public ImageRef fullBody;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("symbol", ref symbol);
		s.Serialize("name", ref name);
		s.Serialize("short_name", ref shortName);
		s.Serialize("max_rarity", ref maxRarity);
		s.Serialize("icon", ref icon);
		s.Serialize("portrait", ref portrait);
		s.Serialize("full_body", ref fullBody);
	}
}
