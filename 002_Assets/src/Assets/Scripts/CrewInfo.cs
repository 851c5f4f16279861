/*
 * Reads a smaller crew description under fixed keys, including its skills dictionary.
 * GetSkillValues hands that dictionary to callers as it is, not as a copy.
 */
using System.Collections.Generic;
using static JsonSerializable;

public class CrewInfo : ISerializable
{
	public int id;
	public string symbol;
	public string name;
	public string flavor;
	public int level;
	public int rarity;
	public int maxRarity;
	public ImageRef icon;
	public ImageRef full_body;
	public List<string> traits = new List<string>();
	public ShipBattle.UnitAction action;

	private Dictionary<string, SkillValue> _skills = new Dictionary<string, SkillValue>();

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("symbol", ref symbol);
		s.Serialize("name", ref name);
		s.Serialize("flavor", ref flavor);
		s.Serialize("level", ref level);
		s.Serialize("rarity", ref rarity);
		s.Serialize("max_rarity", ref maxRarity);
		s.Serialize("icon", ref icon);
		s.Serialize("full_body", ref full_body);
		s.SerializeList("traits", ref traits);
		s.SerializeDictionary("skills", ref _skills);
		s.Serialize("action", ref action);
	}

	public Dictionary<string, SkillValue> GetSkillValues()
	{
		return _skills;
	}
}
