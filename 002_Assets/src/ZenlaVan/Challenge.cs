/*
 * Describes the nodes of a challenge grid, the record of each attempt, and the locks and bonuses
 * attached to a node. Each class reads and writes itself through one Serialize method that checks
 * s.isLoading. After a Challenge loads, its locks point back to it. The container then calls
 * ConnectLinks to turn child ids into object references. Lock queries reach the container's
 * results through challenge.container, so both steps must run before any lock or difficulty query.
 * CalculateRelativeDifficulty combines the crew's skill range, mastery-based trait bonuses, the
 * container's skill multiplier and its total difficulty into Easy, Moderate or Hard.
 */
using System.Collections;
using System.Collections.Generic;
using static JsonSerializable;


namespace Conflict
{
	/// <summary>
	/// A grid node placed by grid_x and grid_y. The children ids become childChallenges, and each
	/// resolved child lists this node in its parentChallenges.
	/// </summary>
	public class Challenge : ISerializable
	{
		public int id;
		public int grid_x;
		public int grid_y;
		public Skill skill;
		public int difficulty;
		public string name;
		public ImageRef image;
		public CriticalReward critical;
		public List<int> children = new List<int>();
		public List<Lock> locks = new List<Lock>();
		public List<TraitBonus> trait_bonuses = new List<TraitBonus>();
		/// <summary>
		/// GetTotalDifficulty indexes this by (int) mastery level, so it needs an entry for every
		/// level that is played.
		/// </summary>
		public int[] difficulty_by_mastery = new int[3];

		public ChallengeContainer container;	//do not serialize.
		public List<Challenge> parentChallenges = new List<Challenge>();	//do not serialize
		public List<Challenge> childChallenges = new List<Challenge>();		//do not serialize

		public sealed class CriticalReward : ISerializable
		{
			public bool claimed;
			public List<Reward> standardLoot; // only one reward object
			public List<Reward> reward; // only one reward object
			public int threshold;

			public CriticalReward()
			{
				// do nothing
			}

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("claimed", ref claimed);
				s.SerializeList("standard_loot", ref standardLoot);
				s.SerializeList("reward", ref reward);
				s.Serialize("threshold", ref threshold);
			}

			/// <summary>
			/// Prefers the first standard loot entry, then the first reward entry. Returns null
			/// when both lists are null or empty.
			/// </summary>
			public Reward GetIconicReward()
			{
				if (standardLoot != null && standardLoot.Count > 0)
				{
					return standardLoot[0];
				}
				else if (reward != null && reward.Count > 0)
				{
					return reward[0];
				}
				return null;
			}
		};

		public int CriticalThreshold
		{
			// A node with no critical reward reports a threshold of 0.
			get { return critical != null ? critical.threshold : 0; }
		}

		public void Serialize( IStreamSerializer s )
		{
			s.Serialize("id", ref id);
			s.Serialize("grid_x", ref grid_x);
			s.Serialize("grid_y", ref grid_y);
			s.SerializeEnum<Skill>("skill", ref skill);
			s.Serialize("difficulty", ref difficulty);
			s.Serialize("name", ref name);
			s.Serialize<ImageRef>("image", ref image);
			s.Serialize<CriticalReward>("critical", ref critical);
			s.SerializeList<List<int>>("children", ref children);
			s.SerializeList<List<Lock>>("locks", ref locks);
			s.SerializeList<List<TraitBonus>>("trait_bonuses", ref trait_bonuses);
			s.SerializeArray<int>("difficulty_by_mastery", ref difficulty_by_mastery);

			// Locks read challenge.container for earlier results, so each loaded lock needs this
			// back-reference before any lock description is asked for.
			if (s.isLoading)
			{
				for (int i = 0; i < locks.Count; i++)
				{
					locks[i].challenge = this;
				}
			}
		}

		/// <summary>
		/// Every id in children must name a challenge already loaded into parent, because the
		/// result of the lookup is used at once. This means the whole challenge list must be loaded
		/// before any node is linked. Clearing childChallenges first keeps a repeated call from
		/// listing the same child twice.
		/// </summary>
		public void ConnectLinks(ChallengeContainer parent)
		{
			container = parent;

			childChallenges.Clear();

			for (int i = 0; i < children.Count; i++)
			{
				Challenge child = parent.FindChallengeById(children[i]);
				childChallenges.Add(child);
				child.parentChallenges.Add(this);
			}
		}

		/// <summary>
		/// Searches only the resolved childChallenges, so it finds nothing before ConnectLinks has
		/// run.
		/// </summary>
		public Challenge FindChild(int id)
		{
			for (int i = 0; i < childChallenges.Count; i++)
			{
				if (childChallenges[i].id == id)
				{
					return childChallenges[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the crew member with the highest boosted value in this node's skill, and an
		/// earlier entry wins a tie. For values 3, 7, 7 it returns index 1. The array must hold at
		/// least one element.
		/// </summary>
		public Crew PickCrew(Crew[] crew)
		{
			Crew result = crew[0];
			for (int i = 1; i < crew.Length; i++)
			{
				Crew rhs = crew[i];
				if (rhs.GetSkillValue(skill, true) > result.GetSkillValue(skill, true))
				{
					result = rhs;
				}
			}
			return result;
		}

		/// <summary>
		/// Joins the trait names of every lock whose trait the crew lacks, separated by the
		/// localized "OR". It returns null when no lock reports a missing trait.
		/// </summary>
		public string GetTraitLockDescription(Crew crew)
		{
			string result = null;
			for (int i = 0; i < locks.Count; i++)
			{
				string desc = locks[i].GetTraitLockDescription(crew);
				if (desc != null)
				{
					if (result == null)
					{
						result = desc;
					}
					else
					{
						result = string.Format("{0} {1} {2}", result, LanguageManager.Get("OR"), desc);
					}
				}
			}
			return result;
		}

		public Faction GetFactionLock()
		{
			for (int i = 0; i < locks.Count; i++)
			{
				Faction f = locks[i].Faction;
				if (f != null)
				{
					return f;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the faction name of the first lock whose reputation requirement is not yet met.
		/// </summary>
		public string GetFactionLockDescription()
		{
			for (int i = 0; i < locks.Count; i++)
			{
				string desc = locks[i].GetFactionLockDescription();
				if (desc != null)
				{
					return desc;
				}
			}

			return null;
		}

		public string GetFailureLockDescription()
		{
			for (int i = 0; i < locks.Count; i++)
			{
				string desc = locks[i].GetFailureLockDescription();
				if (desc != null)
				{
					return desc;
				}
			}

			return null;
		}

		/// <summary>
		/// A null from any lock means that lock is satisfied, so the whole node counts as open and
		/// null is returned at once. For example, if the first lock lacks trait X but the second is
		/// met, the result is null. Otherwise the unmet descriptions are joined with the localized
		/// "OR".
		/// </summary>
		public string GetLockDescription(Crew crew)
		{
			if (locks.Count == 0)
				return null;
			string result = null;
			for (int i = 0; i < locks.Count; i++)
			{
				string desc = locks[i].GetLockDescription(crew);
				if (desc == null)
				{
					return null;
				}

				if (result == null)
				{
					result = desc;
				}
				else
				{
					result = string.Format("{0} {1} {2}", result, LanguageManager.Get("OR"), desc);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns false as soon as any lock is still waiting on a successful earlier node.
		/// Otherwise it returns true if at least one lock names nodeId as its success_on_node_id.
		/// </summary>
		public bool UnlockedWithSuccessAtNode(int nodeId)
		{
			bool result = false;
			for (int i = 0; i < locks.Count; i++)
			{
				if(locks[i].LockedByPreviousNode())
				{
					return false;
				}
				result |= (locks[i].success_on_node_id == nodeId);
			}
			return result;
		}

		public bool HasRewards()
		{
			return critical != null;
		}

		/// <summary>
		/// Worked example: core 100 with range 20 to 50, coefficient 1 and trait bonus 10 gives 130
		/// to 160. A multiplier of 1 keeps that range. Against a target of 120 the result is Easy,
		/// against 140 it is Moderate, and against 170 it is Hard.
		/// </summary>
		public RelativeDifficulty CalculateRelativeDifficulty(Crew crew, Quest.MasteryLevel mastery_level)
		{
			float modifier = 1.0f;
			SkillValue skillValue = crew.GetSkill(skill);
			if (skillValue == null)
			{
				// An untrained crew member falls back to their lowest skill, scaled down by the
				// server's untrained coefficient.
				skillValue = crew.GetLowestSkill();
				modifier = ConfigFromServer.Instance.conflict.untrained_skill_coefficient;
			}
			int traitBonuses = 0;
			for (int i = 0; i < trait_bonuses.Count; i++)
			{
				string trait = trait_bonuses[i].trait;
				if (crew.HasTrait(trait))
				{
					int bonusForMastery = trait_bonuses[i].GetTraitBonusForMastery(mastery_level);
					traitBonuses += bonusForMastery;
				}
			}
			// Trait bonuses are added after the untrained coefficient is applied but before the
			// container multiplier, so the multiplier scales them too.
			float skillRangeMin = (skillValue.core + skillValue.range_min) * modifier + traitBonuses;
			float skillRangeMax = (skillValue.core + skillValue.range_max) * modifier + traitBonuses;
			float multiplier = container.GetCrewSkillModifier(crew);

			skillRangeMin *= multiplier;
			skillRangeMax *= multiplier;

			int target = container.GetTotalDifficulty(this, mastery_level);
			// A minimum exactly equal to the target counts as Easy. A maximum exactly equal to the
			// target counts as Moderate.
			if (skillRangeMin >= target)
				return RelativeDifficulty.Easy;
			if (skillRangeMax < target)
				return RelativeDifficulty.Hard;
			return RelativeDifficulty.Moderate;
		}

	}

	/// <summary>
	/// One attempt at a challenge. Its parent is set by ConflictProgress after loading, and
	/// GetChallenge and ModifiedDifficulty depend on it.
	/// </summary>
	public class ChallengeResult : ISerializable
	{
		public List<Bonus> bonuses_applied = new List<Bonus>();

		public int id;
		/// <summary>
		/// GetLastCompletedResult and GetCurrentResultIndex treat a crew id of 0 as the end of the
		/// completed results.
		/// </summary>
		public int crew;
		public int competency;
		public int competency_bonus;
		public int min_competency_bonus;
		public int max_competency_bonus;
		public bool success;
		public bool criticalSuccess;
		public bool jackpotClaimed;
		public string text;
		public Rewards rewards = new Rewards();
		public IList updates = null; //do not serialize

		public ConflictProgress parent; //do not serialize!

		public ChallengeResult()
		{
			// do nothing
		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("crew", ref crew);
			s.Serialize("competency", ref competency);
			s.Serialize("competency_bonus", ref competency_bonus);
			s.Serialize("min_competency_bonus", ref min_competency_bonus);
			s.Serialize("max_competency_bonus", ref max_competency_bonus);
			s.SerializeList<List<Bonus>>("bonuses_applied", ref bonuses_applied);
			s.Serialize("success", ref success);
			s.Serialize("critical_success", ref criticalSuccess);
			s.Serialize("jackpot_claimed", ref jackpotClaimed);
			s.Serialize("text", ref text);
			s.Serialize<Rewards>("rewards", ref rewards);
		}

		public Challenge GetChallenge()
		{
			return parent.FindChallengeById(id);
		}

		public Crew GetCrew()
		{
			return Account.Instance.character.FindCrew(crew);
		}

		/// <summary>
		/// Removes every applied bonus and the competency bonus from the stored total. For example,
		/// 50 minus 5 and 3 minus 2 gives 40.
		/// </summary>
		public int BaseCompetency()
		{
			int baseCompetency = competency;
			for (int i = 0; i < bonuses_applied.Count; i++)
			{
				baseCompetency -= bonuses_applied[i].value;
			}
			baseCompetency -= competency_bonus;
			return baseCompetency;
		}

		/// <summary>
		/// Uses the flat difficulty field, not the per-mastery array. Modifiers are keyed by the id
		/// as a string, so for id 7, difficulty 30 and modifiers {"7": 5} the result is 35.
		/// </summary>
		public int ModifiedDifficulty()
		{
			int result = GetChallenge().difficulty;

			if (parent.difficulty_modifiers.ContainsKey(id.ToString()))
			{
				result += parent.difficulty_modifiers[id.ToString()];
			}

			return result;
		}
	}

	public class Bonus : ISerializable
	{
		public BonusType type;
		public string name;
		public int value;

		public Bonus()
		{
			//do nothing
		}

		public virtual void Serialize(IStreamSerializer s)
		{
			s.SerializeEnum<BonusType>("type", ref type);
			s.Serialize("name", ref name);
			s.Serialize("value", ref value);
		}
	}

	public class TraitBonus : ISerializable
	{
		public string trait;
		/// <summary>
		/// Indexed directly by (int) mastery level, so the array must reach the level being asked
		/// for.
		/// </summary>
		public int[] bonuses; //per mastery level

		public TraitBonus()
		{
			//do nothing
		}

		public virtual void Serialize(IStreamSerializer s)
		{
			s.Serialize("trait", ref trait);
			s.SerializeArray<int>("bonuses", ref bonuses);
		}

		public int GetTraitBonusForMastery(Quest.MasteryLevel mastery_level)
		{
			return bonuses[(int)mastery_level];
		}
	}

	/// <summary>
	/// One unlock condition on a challenge, which may be a trait, a faction reputation or success
	/// at an earlier node. Challenge.GetLockDescription treats the node as open when any one of its
	/// locks is met.
	/// </summary>
	public class Lock : ISerializable
	{
		public string trait;
		public int reputation;
		public bool requires_success_on_node;
		public int success_on_node_id;

		public Challenge challenge;

		/// <summary>
		/// A value of -1 means no faction requirement, and Faction then returns null without a
		/// lookup.
		/// </summary>
		private int _faction = -1;
		public Faction Faction
		{
			get
			{
				return _faction == -1 ? null : Account.Instance.character.FindFactionById(_faction);
			}
		}

		public Lock()
		{
			//do nothing
		}

		public virtual void Serialize(IStreamSerializer s)
		{
			s.Serialize("trait", ref trait);
			s.Serialize("faction", ref _faction);
			s.Serialize("reputation", ref reputation);
			// The node requirement has no key of its own. It takes the bool that Serialize returns
			// for success_on_node_id.
			requires_success_on_node = s.Serialize("success_on_node_id", ref success_on_node_id);
		}

		public string GetTraitLockDescription(Crew crew)
		{
			if (trait != null)
			{
				// A null crew counts as lacking the trait, so the trait name is still reported.
				if (crew == null || !crew.HasTrait(trait))
				{
					return ConfigFromServer.Instance.NameForTrait(trait);
				}
			}
			return null;
		}

		public string GetFactionLockDescription()
		{
			Faction f = Faction;
			// Reported only while the player's reputation with that faction is below the required
			// amount.
			if (f != null && f.reputation < reputation)
			{
				return f.name;
			}
			return null;
		}

		/// <summary>
		/// Reports the earlier node's name while that node has no successful result. It returns
		/// null when the earlier node cannot be found in the container.
		/// </summary>
		public string GetFailureLockDescription()
		{
			if (requires_success_on_node)
			{
				ChallengeResult result = challenge.container.FindResultById(success_on_node_id);
				if (result == null || !result.success)
				{
					Challenge previous = challenge.container.FindChallengeById(success_on_node_id);
					if (previous != null)
					{
						return previous.name;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Uses the same test as GetFailureLockDescription, but it also counts as locked when the
		/// earlier node itself cannot be found.
		/// </summary>
		public bool LockedByPreviousNode()
		{
			if (!requires_success_on_node)
			{
				return false;
			}
			ChallengeResult result = challenge.container.FindResultById(success_on_node_id);
			if (result == null || !result.success)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks the trait first, then the faction, then the earlier node, and returns the first
		/// unmet condition. A null result means this lock is satisfied.
		/// </summary>
		public string GetLockDescription(Crew crew)
		{
			if (trait != null)
			{
				if (crew == null || !crew.HasTrait(trait))
				{
					return ConfigFromServer.Instance.NameForTrait(trait);
				}
			}

			string factionLock = GetFactionLockDescription();
			if (factionLock != null)
			{
				return factionLock;
			}

			if (requires_success_on_node)
			{
				ChallengeResult result = challenge.container.FindResultById(success_on_node_id);
				if (result == null || !result.success)
				{
					Challenge previous = challenge.container.FindChallengeById(success_on_node_id);
					if (previous != null)
					{
						return LanguageManager.Get("ConflictLockedPrevious", previous.name);
					}
				}
			}

			return null;
		}
	}
}
