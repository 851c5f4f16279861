/*
 * Rewards collects what a server response grants: character XP, per-crew XP and three loot lists,
 * plus a text field. EphemeralResponse reads that block from a "rewards" key and reports whether
 * it holds anything. EphemeralQuestResponse also reads level-up rewards and mastery progress, and
 * counts either block toward HasRewards.
 */
using System.Collections.Generic;
using UnityEngine;

public class Rewards : JsonSerializable.ISerializable {
	public class CrewXPReward : JsonSerializable.ISerializable {
		public int crew_id;
		public int xp;
		public int stim_pack_xp;
	
		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.Serialize("crew_id", ref crew_id);
			s.Serialize("xp", ref xp);
			s.Serialize("stim_pack_xp", ref stim_pack_xp);
		}
	}
	
	public int character_xp;
	public List<CrewXPReward> crew_xp;
	public List<Reward> loot;
	public List<Reward> stim_pack_loot;
	public List<Reward> event_winner_loot;
	public string text;
	
	public void Serialize(JsonSerializable.IStreamSerializer s) {
		s.Serialize("character_xp", ref character_xp);
		s.SerializeList<List<CrewXPReward>>("crew_xp", ref crew_xp);
		s.SerializeList<List<Reward>>("loot", ref loot);
		s.SerializeList<List<Reward>>("stim_pack_loot", ref stim_pack_loot);
		s.SerializeList<List<Reward>>("event_winner_loot", ref event_winner_loot);
		s.Serialize("text", ref text);
	}
	
	/// <summary>
	/// Linear search that returns the first entry for crewId. Returns null when crew_xp is missing
	/// or holds no match.
	/// </summary>
	public CrewXPReward XpForCrew(int crewId) {
		if (crew_xp != null) {
			for (int i = 0; i < crew_xp.Count; i ++) {
				if (crew_xp[i].crew_id == crewId) {
					return crew_xp[i];
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// Only the three loot lists count here; XP alone does not.
	/// </summary>
	public bool HasLoot() {
		return (loot != null && loot.Count > 0) || (stim_pack_loot != null && stim_pack_loot.Count > 0) || (event_winner_loot != null && event_winner_loot.Count > 0);
	}
	
	/// <summary>
	/// Treats null and empty lists alike. text is not considered, so a response carrying only text
	/// still counts as empty.
	/// </summary>
	public bool Empty() {
		return character_xp == 0 && (crew_xp == null || crew_xp.Count == 0) 
			&& (loot == null || loot.Count == 0) && (stim_pack_loot == null || stim_pack_loot.Count == 0) 
			&& (event_winner_loot == null || event_winner_loot.Count == 0);
	}

	public class EphemeralResponse : JsonSerializable.ISerializable {
		public Rewards rewards;

		public virtual void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize<Rewards>("rewards", ref rewards);
		}

		public virtual bool HasRewards()
		{
			return rewards != null && !rewards.Empty();
		}
	}

	public class EphemeralQuestResponse : EphemeralResponse
	{
		public Rewards levelUpRewards;
		public Quest.MasteryProgress masteryProgress = new Quest.MasteryProgress(); 
		
		public override void Serialize(JsonSerializable.IStreamSerializer s)
		{
			base.Serialize(s);

			s.Serialize<Rewards>("level_rewards", ref levelUpRewards);
			// Given the same serializer, so the mastery fields are read from the response's own
			// level rather than from a nested key.
			masteryProgress.Serialize(s);
		}
		
		public override bool HasRewards()
		{
			if (base.HasRewards()) return true;
			
			return levelUpRewards != null && !levelUpRewards.Empty();
		}
	}

	/// <summary>
	/// A ranking band from first to last, with its preview rewards read from "rewards" and a rarity
	/// read from "loot_box_rarity".
	/// </summary>
	public class RankBracketDescription : JsonSerializable.ISerializable {
		public int first;
		public int last;
		public Rewards[] rewards_preview;
		public int rewardRarity;
		
		public void Serialize(JsonSerializable.IStreamSerializer s) {
			s.Serialize("first", ref first);
			s.Serialize("last", ref last);
			s.SerializeArray<Rewards>("rewards", ref rewards_preview);
			s.Serialize("loot_box_rarity", ref rewardRarity);
		}
	}
	


}
