/*
 * Holds fleet activities and member contributions as plain records, each mapping its fields to
 * named keys in a single Serialize method that takes every field by ref. A FleetActivity carries
 * its point totals and a list of FleetActivityMilestone entries, each with a goal, two claim flags
 * and rewards. FleetActivityContributionsResponse carries FleetActivityContribution records of a
 * display name, crew avatar and points.
 */
using UnityEngine;
using System.Collections.Generic;
using static JsonSerializable;

public class FleetActivity : ISerializable 
{
	
	public int id;
	public ImageRef icon;
	public string description;
	public string name;
	public Category category;
	public string area;
	public int totalPoints;
	public int currentPoints;
	/// <summary>
	/// claimsAvailableCount is read as its own field rather than counted from the milestones'
	/// claimable flags.
	/// </summary>
	public int claimsAvailableCount;
	public List<FleetActivityMilestone> milestones;
	
	public enum Category {
		conflict,
		ship_battle,
		daily_rewards,
		scan,
		crew_training,
		purchase_packs,
		shuttle_adventure,
		crew_item_equip,
		crew_level_up,
		pvp_battle,
		cadet_challenge,
		test,
		starbase_donation
	}
	
	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("description", ref description);
		s.Serialize("name", ref name); 
		s.SerializeEnum<Category>("category", ref category);
		s.Serialize<ImageRef>("icon", ref icon); 
		s.Serialize("area", ref area);
		s.Serialize("total_points", ref totalPoints);
		s.Serialize("current_points", ref currentPoints);
		s.Serialize("claims_available_count", ref claimsAvailableCount);
		// Milestones arrive as a nested list of FleetActivityMilestone, which serializes its own
		// goal, flags and rewards.
		s.SerializeList<List<FleetActivityMilestone>>("milestones", ref milestones);
	}
}

public class FleetActivityMilestone: ISerializable
{
	public int goal;
	public bool claimed;
	public bool claimable;
	public List<Reward> rewards;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("goal", ref goal);
		s.Serialize("claimed", ref claimed);
		s.Serialize("claimable", ref claimable);
		s.SerializeList<List<Reward>>("rewards", ref rewards);
	}
}

public sealed class FleetActivityContributionsResponse : ISerializable
{
	public List<FleetActivityContribution> contributions;
	
	public void Serialize(IStreamSerializer s)
	{
		s.SerializeList<List<FleetActivityContribution>>("contributions", ref contributions); 
	}
}

public sealed class FleetActivityContribution : ISerializable
{
	public string displayName;
	public CrewAvatar crewAvatar;
	public int points;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("display_name", ref displayName); 
		s.Serialize<CrewAvatar>("crew_avatar", ref crewAvatar);
		s.Serialize("points", ref points);
	}
}
