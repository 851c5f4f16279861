/*
 * Client copy of a voyage as the server sends it, read and written through Serialize together with
 * its nested Orders and SkillAggregates. Its fields map onto server keys, a few under other names,
 * and the next event time is held as a Timestamp that SecondsTilNextEvent reads the remaining
 * seconds from. Loading ends by calling AfterLoad.
 */
using System.Collections.Generic;
using static JsonSerializable;

public class Voyage : NetMsg.RootObject, ISerializable
{
	public enum State
	{
		unstarted,
		started,
		recalled,
		failed,
		completed
	}

	public sealed class Orders : ISerializable
	{
		public Skill primarySkill = Skill.none;
		public Skill secondarySkill = Skill.none;

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeEnum("primary_skill", ref primarySkill);
			s.SerializeEnum("secondary_skill", ref secondarySkill);
		}
	}

	public sealed class SkillAggregates : ISerializable
	{
		/// <summary>
		/// Each aggregate starts non-null so reads before loading find a value.
		/// </summary>
		public SkillValue commandSkill = new SkillValue();
		public SkillValue diplomacySkill = new SkillValue();
		public SkillValue engineeringSkill = new SkillValue();
		public SkillValue securitySkill = new SkillValue();
		public SkillValue medicineSkill = new SkillValue();
		public SkillValue scienceSkill = new SkillValue();

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("command_skill", ref commandSkill);
			s.Serialize("diplomacy_skill", ref diplomacySkill);
			s.Serialize("engineering_skill", ref engineeringSkill);
			s.Serialize("security_skill", ref securitySkill);
			s.Serialize("medicine_skill", ref medicineSkill);
			s.Serialize("science_skill", ref scienceSkill);
		}
	}

	public long id;
	public string symbol;
	public string name;
	public State state;
	public int hp;
	public int maxHp;
	public int shipId;
	public int logIndex;
	public bool FirstLeave;
	public float duration;
	public float secondsSinceLastDilemma;
	/// <summary>
	/// Starts at one second, not zero, until the server's value loads.
	/// </summary>
	public float secondsBetweenDilemmas = 1f;
	public Orders orderSkills = new Orders();
	public SkillAggregates skillAggregates = new SkillAggregates();
	public List<VoyageCrewSlot> crewSlots = new List<VoyageCrewSlot>();
	public Dilemma dilemma;
	public Rewards pendingRewards = new Rewards();
	public Cost speedupCost = new Cost();
	public Cost reviveCost = new Cost();
	// seconds until a recalled voyage is home; the voyage panel counts it down
	public float recallTimeLeft;

	/// <summary>
	/// Read from seconds_till_next_event by SerializeTimestamp; SecondsTilNextEvent asks it for the
	/// seconds still left.
	/// </summary>
	private Timestamp _nextEventAt;

	public float SecondsTilNextEvent
	{
		get { return _nextEventAt.SecondsFromNow; }
	}

	public override string GetObjectTypeName()
	{
		return "voyage";
	}

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("symbol", ref symbol);
		s.Serialize("name", ref name);
		s.SerializeEnum("state", ref state);
		s.Serialize("hp", ref hp);
		s.Serialize("max_hp", ref maxHp);
		s.Serialize("ship_id", ref shipId);
		s.Serialize("log_index", ref logIndex);
		s.Serialize("first_leave", ref FirstLeave);
		s.Serialize("voyage_duration", ref duration);
		s.Serialize("seconds_since_last_dilemma", ref secondsSinceLastDilemma);
		s.Serialize("seconds_between_dilemmas", ref secondsBetweenDilemmas);
		// The server's skills key fills orderSkills, the two chosen skills, not the aggregates.
		s.Serialize("skills", ref orderSkills);
		s.Serialize("skill_aggregates", ref skillAggregates);
		s.SerializeList("crew_slots", ref crewSlots);
		s.Serialize("dilemma", ref dilemma);
		s.Serialize("pending_rewards", ref pendingRewards);
		s.Serialize("speedup_cost", ref speedupCost);
		s.Serialize("revive_cost", ref reviveCost);
		s.Serialize("recall_time_left", ref recallTimeLeft);
		s.SerializeTimestamp("seconds_till_next_event", ref _nextEventAt);
		// Runs only when reading, once every field above is filled.
		if (s.isLoading)
		{
			AfterLoad();
		}
	}

	public List<Reward> Rewards()
	{
		// With no rewards or no loot list a fresh empty list is returned; otherwise the loot list
		// itself, so changing the result changes pendingRewards.
		if (pendingRewards == null || pendingRewards.loot == null)
		{
			return new List<Reward>();
		}
		return pendingRewards.loot;
	}
}
