/*
 * Contest settings read from the server: featured, primary and secondary skills, bonus traits,
 * crit chance per trait, rank and streak rewards, and the crew. The helpers mark one crew member
 * as chosen and return it. They list a crew member's contest skills and matching traits, work out
 * crit chance, look up a rank's reward and draw the next streak reward.
 */
using System.Collections.Generic;
using TMPro;
using static JsonSerializable;

public class ContestData : ISerializable
{
	private const int BaseCritChance = 5;

	public Skill featuredSkill = Skill.none;
	public Skill primarySkill = Skill.none;
	public Skill secondarySkill = Skill.none;
	public string[] traits = new string[0];
	public ContestCrew[] selectedCrew;

	/// <summary>
	/// Crit chance added for each contest trait the crew member has, on top of the base of 5.
	/// </summary>
	private int _critChancePerTrait = 20;
	private RankReward[] _rankRewards = new RankReward[0];
	private ContestReward[] _contestRewards = new ContestReward[0];

	public void Serialize(IStreamSerializer s)
	{
		s.SerializeEnum("featured_skill", ref featuredSkill);
		s.SerializeEnum("primary_skill", ref primarySkill);
		s.SerializeEnum("secondary_skill", ref secondarySkill);
		s.SerializeArray("traits", ref traits);
		s.Serialize("crit_chance_per_trait", ref _critChancePerTrait);
		s.SerializeArray("rank_rewards", ref _rankRewards);
		s.SerializeArray("contest_rewards", ref _contestRewards);
		s.SerializeArray("crew", ref selectedCrew);
	}

	public void ChooseCrew(int index)
	{
		if (selectedCrew == null)
		{
			return;
		}
		for (int i = 0; i < selectedCrew.Length; i++)
		{
			if (selectedCrew[i] != null)
			{
				// Only the entry at index stays selected; an index outside the array clears every
				// selection.
				selectedCrew[i].selected = (i == index);
			}
		}
	}

	public ContestCrew GetChosenCrew()
	{
		if (selectedCrew == null)
		{
			return null;
		}
		for (int i = 0; i < selectedCrew.Length; i++)
		{
			if (selectedCrew[i] != null && selectedCrew[i].selected)
			{
				return selectedCrew[i];
			}
		}
		return null;
	}

	// the two contest skills in order; a skill the crew lacks is left out, or given as 0-0 when padded
	public ContestCrewSkill[] GetContestSkillsForCrew(ContestCrew crew, bool padMissing)
	{
		// The result follows primary then secondary, and the first skill entry that matches is
		// used. A crew member with only the secondary skill gets one element without padding, or
		// two with padding, the first being the primary at 0 to 0.
		List<ContestCrewSkill> result = new List<ContestCrewSkill>();
		Skill[] contestSkills = { primarySkill, secondarySkill };
		for (int i = 0; i < contestSkills.Length; i++)
		{
			ContestCrewSkill found = null;
			if (crew != null && crew.skills != null)
			{
				for (int j = 0; j < crew.skills.Length; j++)
				{
					if (crew.skills[j] != null && crew.skills[j].skill == contestSkills[i])
					{
						found = crew.skills[j];
						break;
					}
				}
			}
			if (found != null)
			{
				result.Add(found);
			}
			else if (padMissing)
			{
				result.Add(new ContestCrewSkill { skill = contestSkills[i], min = 0, max = 0 });
			}
		}
		return result.ToArray();
	}

	public string[] GetTraitsOnCrew(Crew crew)
	{
		List<string> names = new List<string>();
		if (crew == null || traits == null)
		{
			return names.ToArray();
		}
		for (int i = 0; i < traits.Length; i++)
		{
			if (crew.HasTrait(traits[i]))
			{
				// The returned strings are display names from the server config, not the trait
				// keys.
				names.Add(ConfigFromServer.Instance.NameForTrait(traits[i]));
			}
		}
		return names.ToArray();
	}

	public int GetCritChance(Crew crew)
	{
		int matches = 0;
		if (crew != null && traits != null)
		{
			for (int i = 0; i < traits.Length; i++)
			{
				if (crew.HasTrait(traits[i]))
				{
					matches++;
				}
			}
		}
		// Two matching traits at 20 each give 5 + 2 × 20 = 45.
		return BaseCritChance + matches * _critChancePerTrait;
	}

	public RankReward GetRewardDescriptionForRank(int rank)
	{
		for (int i = 0; i < _rankRewards.Length; i++)
		{
			RankReward reward = _rankRewards[i];
			// The first reward whose inclusive range contains the rank wins; with none, an empty
			// RankReward comes back instead of null.
			if (reward != null && rank >= reward.first && rank <= reward.last)
			{
				return reward;
			}
		}
		return new RankReward();
	}

	// shows the loot box of the next streak reward and how many wins it is away; a streak of 0 means the current one
	public void DrawStreakReward(ItemDisplay display, TextMeshProUGUI winsLeftText, int streak)
	{
		if (streak <= 0)
		{
			Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();
			streak = gauntlet != null ? gauntlet.consecutiveWins : 0;
		}

		// Picks the reward whose next threshold is the smallest positive one; rewards that can no
		// longer be earned return 0 and are skipped.
		ContestReward next = null;
		int nextAt = int.MaxValue;
		for (int i = 0; i < _contestRewards.Length; i++)
		{
			ContestReward reward = _contestRewards[i];
			if (reward == null)
			{
				continue;
			}
			int at = NextStreakFor(reward, streak);
			if (at > 0 && at < nextAt)
			{
				nextAt = at;
				next = reward;
			}
		}

		if (next == null)
		{
			display.gameObject.SetActive(false);
			winsLeftText.text = string.Empty;
			return;
		}
		display.gameObject.SetActive(true);
		display.SetRarity(1, 1);
		display.imgReward.ImageRef = Gauntlet.LootBox(next.lootBoxRarity);
		display.amount = next.quantity;
		// The text shows how many more wins are needed, not the threshold itself.
		winsLeftText.text = (nextAt - streak).ToString();
	}

	/// <summary>
	/// Returns the next streak at which the reward pays out, always above the current streak once
	/// the requirement is met. With a requirement of 3 and an interval of 5, a streak of 9 gives (9
	/// - 3) / 5 + 1 = 2 and so 3 + 2 × 5 = 13, that is 4 wins away. A streak of exactly 3 gives 8.
	/// A reached reward with no positive interval returns 0.
	/// </summary>
	private static int NextStreakFor(ContestReward reward, int streak)
	{
		if (streak < reward.streakRequired)
		{
			return reward.streakRequired;
		}
		if (reward.winInterval <= 0)
		{
			return 0;
		}
		int intervals = (streak - reward.streakRequired) / reward.winInterval + 1;
		return reward.streakRequired + intervals * reward.winInterval;
	}
}
