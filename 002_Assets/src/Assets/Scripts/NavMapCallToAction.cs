using UnityEngine;
using static JsonSerializable;

// A marker the server puts on the sector map: something waiting for the player at a place.
public class NavMapCallToAction : ISerializable
{
	public enum ExternalCallToActionType
	{
		None,
		Mission,
		Dispute,
		Event,
		Faction,
		Voyage
	}

	public int id;
	public ExternalCallToActionType externalType;
	public int externalId;
	public string system;
	public string place;
	public Vector2 position;
	public MapCallToActionPrefab.State state;
	public bool visited;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.SerializeEnum("external_type", ref externalType);
		s.Serialize("external_id", ref externalId);
		s.Serialize("system", ref system);
		s.Serialize("place", ref place);
		s.Serialize("position", ref position);
		s.SerializeEnum("state", ref state);
		s.Serialize("visited", ref visited);
	}
}
