/*
 * Holds one voyage description read from or written to server JSON under the keys below, with its
 * order skills, crew slots and potential rewards. Serialize does both directions with the same
 * calls.
 */
using System.Collections.Generic;
using static JsonSerializable;

public class VoyageDescription : NetMsg.RootObject, ISerializable
{
	public long id;
	public string symbol;
	public string name;
	public string description;
	public ImageRef icon;
	public string shipTrait;
	public Voyage.Orders orderSkills = new Voyage.Orders();
	public List<VoyageCrewSlot> crewSlots = new List<VoyageCrewSlot>();
	public List<Reward> potentialRewards = new List<Reward>();

	public override string GetObjectTypeName()
	{
		return "voyage_description";
	}

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("symbol", ref symbol);
		s.Serialize("name", ref name);
		s.Serialize("description", ref description);
		s.Serialize("icon", ref icon);
		s.Serialize("ship_trait", ref shipTrait);
		s.Serialize("skills", ref orderSkills);
		s.SerializeList("crew_slots", ref crewSlots);
		s.SerializeList("potential_rewards", ref potentialRewards);
		// AfterLoad runs only when loading, after every field has been read.
		if (s.isLoading)
		{
			AfterLoad();
		}
	}
}
