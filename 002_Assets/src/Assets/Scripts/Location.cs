/*
 * Names a star system and a place inside it, and looks the place up in the current character's nav
 * map to find the map file of its space scene.
 */
using static JsonSerializable;

public class Location : ISerializable
{
	public string system = string.Empty;
	public string place = string.Empty;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("system", ref system);
		s.Serialize("place", ref place);
	}

	// each place has its own space scene bundle
	public string FindMapFile()
	{
		NavMap.Place found = FindPlace();
		// Returns null when the place is not found or has no client asset.
		return found != null && found.clientAsset != null ? found.clientAsset.mapFile : null;
	}

	public NavMap.Place FindPlace()
	{
		return Account.Instance.character.navMap.FindPlace(place);
	}
}
