/*
 * Holds one crew member as the server describes it, read and written through IStreamSerializer.
 * Serialize compares old and new values while loading and, only when loading, calls
 * OnEquipmentDemandsChanged, OnSkillsValueChange and Changed for what actually changed. Skill
 * queries go through the private _skills and _baseSkills dictionaries, keyed by the Skill enum
 * name. The fuse helpers search Account.Instance's crew and items, and the static Compare methods
 * sort descending for use with List.Sort.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static JsonSerializable;

public abstract class Crew : ISerializable, IDeletable
{
	public sealed class ActiveLocation
	{
		public long id;
		public int index;
		public CrewActiveStatus status;
	}

	public sealed class PassiveLocation
	{
		public long id;
		public int index;
		public CrewPassiveStatus status;
	}

	public sealed class CapAchiever : ISerializable
	{
		public string name;
		public long date;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("name", ref name);
			s.Serialize("date", ref date);
		}

		public string FormatDate()
		{
			// date holds Unix seconds; the text is in UTC with invariant month names: day without
			// a leading zero, abbreviated month, four-digit year.
			return DateTimeOffset.FromUnixTimeSeconds(date).UtcDateTime.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public int id;
	public string symbol;
	public string name;
	public string shortName;
	public string flavor;
	public int archetypeId;
	public int level;
	public int maxLevel;
	public int rarity;
	public int maxRarity;
	public int xp;
	public int xpForCurrentLevel;
	public int xpForNextLevel;
	public int maxXp;
	public int previousKnownLevel;
	public int equipmentRank;
	public int maxEquipmentRank;
	/// <summary>
	/// Stays 1 until the server sends fuse_item_cost.
	/// </summary>
	public int fuseItemCost = 1;
	public bool isFavorite;
	public bool inBuyBackState;
	public Timestamp expiration;
	public ImageRef icon;
	public ImageRef portrait;
	public ImageRef full_body;
	public string voiceOverBundle;
	public List<string> traits = new List<string>();
	public List<string> traitsHidden = new List<string>();
	/// <summary>
	/// Entry i pairs with equipmentSlots[i]; 0 marks an empty slot in AreEquipmentSlotsFull,
	/// CanEquipLevel and RemoveUsefulEquipment.
	/// </summary>
	public int[] equipment = new int[4];
	public EquipmentSlot[] equipmentSlots = new EquipmentSlot[0];
	public CrewShipBonus shipBonus;
	public ShipBattle.UnitAction action;
	public CapAchiever cap_achiever;
	public ActiveLocation activeLocation = new ActiveLocation();
	public PassiveLocation passiveLocation = new PassiveLocation();

	private Dictionary<string, SkillValue> _skills = new Dictionary<string, SkillValue>();
	/// <summary>
	/// May stay null; GetBaseSkill and GetBaseSkillEntries then fall back to _skills.
	/// </summary>
	private Dictionary<string, SkillValue> _baseSkills;
	private bool _tired;
	/// <summary>
	/// XP bounds of previousKnownLevel, kept so PreviousNormalizedXp can draw the bar as it was
	/// before a level-up.
	/// </summary>
	private int _previousXpForCurrentLevel;
	private int _previousXpForNextLevel;

	public event Action Changed;
	public event Action OnSkillsValueChange;

	public virtual bool IsOwned { get { return false; } }

	public bool Tired
	{
		get { return _tired; }
		// Changed fires only on a real change; SetTiredQuiet sets the flag without firing it.
		set
		{
			if (_tired == value)
			{
				return;
			}
			_tired = value;
			if (Changed != null)
			{
				Changed();
			}
		}
	}

	public CrewActiveStatus ActiveStatus { get { return activeLocation.status; } }

	public CrewPassiveStatus PassiveStatus { get { return passiveLocation.status; } }

	public bool ActiveIdle { get { return activeLocation.status == CrewActiveStatus.Idle; } }

	public bool PassiveIdle { get { return passiveLocation.status == CrewPassiveStatus.None; } }

	// a crew over the crew limit waits for its expiration unless it is sold back
	public bool InOverFlow { get { return !inBuyBackState && expiration.IsDefined; } }

	public bool Available { get { return !inBuyBackState && !InOverFlow; } }

	public bool AtMaxEquipmentRank { get { return equipmentRank >= maxEquipmentRank; } }

	public int FuseItemCost { get { return fuseItemCost; } }

	/// <summary>
	/// A new list each call, so callers may change it without touching _skills.
	/// </summary>
	public List<string> AvatarSkills { get { return new List<string>(_skills.Keys); } }

	public virtual void Serialize(IStreamSerializer s)
	{
		bool changed = false;
		// Captured before anything is read so a level-up can still be measured against the
		// previous values.
		int oldLevel = level;
		int oldXpForCurrentLevel = xpForCurrentLevel;
		int oldXpForNextLevel = xpForNextLevel;

		changed |= s.Serialize("id", ref id);
		changed |= s.Serialize("symbol", ref symbol);
		changed |= s.Serialize("name", ref name);
		changed |= s.Serialize("short_name", ref shortName);
		changed |= s.Serialize("flavor", ref flavor);
		changed |= s.Serialize("archetype_id", ref archetypeId);
		changed |= s.Serialize("max_level", ref maxLevel);
		changed |= s.Serialize("rarity", ref rarity);
		changed |= s.Serialize("max_rarity", ref maxRarity);
		changed |= s.Serialize("xp", ref xp);
		changed |= s.Serialize("xp_for_current_level", ref xpForCurrentLevel);
		changed |= s.Serialize("xp_for_next_level", ref xpForNextLevel);
		changed |= s.Serialize("max_xp", ref maxXp);
		changed |= s.Serialize("equipment_rank", ref equipmentRank);
		changed |= s.Serialize("max_equipment_rank", ref maxEquipmentRank);
		changed |= s.Serialize("fuse_item_cost", ref fuseItemCost);
		changed |= s.Serialize("favorite", ref isFavorite);
		changed |= s.Serialize("in_buy_back_state", ref inBuyBackState);
		changed |= s.SerializeTimestamp("expires_in", ref expiration);
		// images and nested objects read as changed whenever sent, so only the values above count as changes
		s.Serialize("icon", ref icon);
		s.Serialize("portrait", ref portrait);
		s.Serialize("full_body", ref full_body);
		changed |= s.Serialize("voice_over_bundle", ref voiceOverBundle);
		changed |= s.SerializeList("traits", ref traits);
		changed |= s.SerializeList("traits_hidden", ref traitsHidden);
		s.Serialize("ship_battle", ref shipBonus);
		s.Serialize("action", ref action);
		s.Serialize("cap_achiever", ref cap_achiever);
		// The enum is passed through an int and written back only when the serializer reports the
		// value as changed.
		int activeStatus = (int)activeLocation.status;
		if (s.Serialize("active_status", ref activeStatus))
		{
			activeLocation.status = (CrewActiveStatus)activeStatus;
			changed = true;
		}
		changed |= s.Serialize("active_id", ref activeLocation.id);
		changed |= s.Serialize("active_index", ref activeLocation.index);
		int passiveStatus = (int)passiveLocation.status;
		if (s.Serialize("passive_status", ref passiveStatus))
		{
			passiveLocation.status = (CrewPassiveStatus)passiveStatus;
			changed = true;
		}
		changed |= s.Serialize("passive_id", ref passiveLocation.id);
		changed |= s.Serialize("passive_index", ref passiveLocation.index);
		changed |= s.Serialize("tired", ref _tired);

		// Kept apart from changed so that only equipment changes call OnEquipmentDemandsChanged.
		bool equipmentChanged = s.SerializeArray("equipment", ref equipment);
		equipmentChanged |= s.SerializeArray("equipment_slots", ref equipmentSlots);

		string skillsBefore = SkillsSignature(_skills) + "|" + SkillsSignature(_baseSkills);
		s.SerializeDictionary("skills", ref _skills);
		s.SerializeDictionary("base_skills", ref _baseSkills);
		bool skillsChanged = skillsBefore != SkillsSignature(_skills) + "|" + SkillsSignature(_baseSkills);

		// Example: oldLevel 10 and a loaded level 12 record previousKnownLevel 10 with the
		// level-10 XP bounds. On the first load oldLevel is 0, so nothing is recorded here.
		if (s.Serialize("level", ref level))
		{
			changed = true;
			if (oldLevel > 0 && level > oldLevel)
			{
				previousKnownLevel = oldLevel;
				_previousXpForCurrentLevel = oldXpForCurrentLevel;
				_previousXpForNextLevel = oldXpForNextLevel;
			}
		}
		// A first load or a drop in level makes the current level and its bounds the baseline, so
		// the previous bar cannot refer to a higher level.
		if (previousKnownLevel == 0 || level < previousKnownLevel)
		{
			previousKnownLevel = level;
			_previousXpForCurrentLevel = xpForCurrentLevel;
			_previousXpForNextLevel = xpForNextLevel;
		}

		// Writing out raises no events.
		if (!s.isLoading)
		{
			return;
		}
		if (equipmentChanged)
		{
			OnEquipmentDemandsChanged();
		}
		if (skillsChanged && OnSkillsValueChange != null)
		{
			OnSkillsValueChange();
		}
		if ((changed || equipmentChanged || skillsChanged) && Changed != null)
		{
			Changed();
		}
	}

	public void SetTiredQuiet(bool tired)
	{
		_tired = tired;
	}

	public virtual void AfterDelete()
	{
	}

	protected virtual void OnEquipmentDemandsChanged()
	{
	}

	public Dictionary<string, SkillValue> GetSkillValues()
	{
		return _skills;
	}

	public SkillValue GetSkill(Skill skill)
	{
		return FindSkill(_skills, skill);
	}

	public SkillValue GetBaseSkill(Skill skill)
	{
		return FindSkill(_baseSkills ?? _skills, skill);
	}

	public bool HasSkill(Skill skill)
	{
		SkillValue value = GetSkill(skill);
		return value != null && value.core > 0;
	}

	// the value the cards show: the core plus the middle of the proficiency range
	public float GetSkillValue(Skill skill, bool trim = false)
	{
		SkillValue value = GetSkill(skill);
		if (value == null)
		{
			return 0f;
		}
		// Example: core 500 with range 100 to 201 gives 500 + 150.5 = 650.5, and trim turns that
		// into 650.
		float result = value.core + (value.range_min + value.range_max) / 2f;
		return trim ? Mathf.Floor(result) : result;
	}

	/// <summary>
	/// Compares core only; on equal cores the first entry met is kept, and the result is null when
	/// there are no skills.
	/// </summary>
	public SkillValue GetLowestSkill()
	{
		SkillValue lowest = null;
		foreach (var pair in _skills)
		{
			if (pair.Value != null && (lowest == null || pair.Value.core < lowest.core))
			{
				lowest = pair.Value;
			}
		}
		return lowest;
	}

	public SkillEntry[] GetSkillEntries(bool sorted = false)
	{
		return MakeEntries(_skills, sorted);
	}

	public SkillEntry[] GetBaseSkillEntries()
	{
		return MakeEntries(_baseSkills ?? _skills, true);
	}

	public bool HasTrait(string trait)
	{
		return (traits != null && traits.Contains(trait)) || (traitsHidden != null && traitsHidden.Contains(trait));
	}

	public bool HasShipBonus()
	{
		return shipBonus != null && shipBonus.HasBonus();
	}

	public bool AreEquipmentSlotsFull()
	{
		// A crew with no equipment entries counts as full.
		for (int i = 0; i < equipment.Length; i++)
		{
			if (equipment[i] == 0)
			{
				return false;
			}
		}
		return true;
	}

	public bool IsImmortal()
	{
		return rarity >= maxRarity && level >= maxLevel && AtMaxEquipmentRank && AreEquipmentSlotsFull();
	}

	public bool XpSaturated()
	{
		return xp >= maxXp;
	}

	public float NormalizedXp()
	{
		return Normalize(xp, xpForCurrentLevel, xpForNextLevel);
	}

	public float NormalizedXpRelative(int xpGained)
	{
		// Example: bounds 1000 and 2000 with 250 XP gained give 0.25; a zero or negative span
		// gives 1.
		int span = xpForNextLevel - xpForCurrentLevel;
		return span > 0 ? Mathf.Clamp01((float)xpGained / span) : 1f;
	}

	public float PreviousNormalizedXp(int previousXp)
	{
		return Normalize(previousXp, _previousXpForCurrentLevel, _previousXpForNextLevel);
	}

	// the level of the slot that takes this archetype and is still empty, or -1
	public int CanEquipLevel(int archetypeId)
	{
		// The loop stops at the shorter of the two arrays, and the first matching empty slot in
		// slot order wins.
		for (int i = 0; i < equipmentSlots.Length && i < equipment.Length; i++)
		{
			if (equipmentSlots[i] != null && equipmentSlots[i].archetypeId == archetypeId && equipment[i] == 0)
			{
				return equipmentSlots[i].level;
			}
		}
		return -1;
	}

	/// <summary>
	/// Changes the caller's set: every archetype that some empty slot accepts is removed from it.
	/// </summary>
	public void RemoveUsefulEquipment(HashSet<int> archetypeIds)
	{
		for (int i = 0; i < equipmentSlots.Length && i < equipment.Length; i++)
		{
			if (equipmentSlots[i] != null && equipment[i] == 0)
			{
				archetypeIds.Remove(equipmentSlots[i].archetypeId);
			}
		}
	}

	public List<Crew> FindCrewToFuse(bool includeBusy = true)
	{
		var result = new List<Crew>();
		// A crew already at its top rarity has nothing to fuse with, so the list is empty.
		if (rarity >= maxRarity)
		{
			return result;
		}
		List<OwnedCrew> owned = Account.Instance.character.crew;
		for (int i = 0; i < owned.Count; i++)
		{
			Crew other = owned[i];
			if (other == this || other.symbol != symbol || other.inBuyBackState || other.rarity >= other.maxRarity)
			{
				continue;
			}
			// Without includeBusy, crew on a shuttle or voyage, in a battle station, or marked
			// favorite are left out.
			if (!includeBusy && (!other.ActiveIdle || !other.PassiveIdle || other.isFavorite))
			{
				continue;
			}
			result.Add(other);
		}
		return result;
	}

	// honorable citations come in the rarities of the crew they promote
	public Item FindCompatibleFuseItem()
	{
		List<Item> items = Account.Instance.character.items;
		for (int i = 0; i < items.Count; i++)
		{
			Item item = items[i];
			// Only the first citation whose rarity equals this crew's maxRarity is returned.
			if (item.Type == ItemType.HonorableCitation && item.rarity == maxRarity)
			{
				return item;
			}
		}
		return null;
	}

	public void PlayVOClip(string clip)
	{
		if (string.IsNullOrEmpty(voiceOverBundle))
		{
			return;
		}
		// The sound key is the bundle name, an underscore, then the clip name.
		UISoundMgr.PlayExclusive(voiceOverBundle + "_" + clip, UISoundMgr.ExclusiveChannel.VoiceOver);
	}

	public static int CompareByRarity(Crew c1, Crew c2)
	{
		// Higher values sort first: maxRarity, then rarity, then level decide in that order.
		int result = c2.maxRarity.CompareTo(c1.maxRarity);
		if (result == 0)
		{
			result = c2.rarity.CompareTo(c1.rarity);
		}
		if (result == 0)
		{
			result = c2.level.CompareTo(c1.level);
		}
		return result;
	}

	public static int CompareByCoreSum(Crew c1, Crew c2)
	{
		return SkillSum(c2, false).CompareTo(SkillSum(c1, false));
	}

	public static int CompareByMaxRangeSum(Crew c1, Crew c2)
	{
		return SkillSum(c2, true).CompareTo(SkillSum(c1, true));
	}

	private static int SkillSum(Crew crew, bool withMaxRange)
	{
		int sum = 0;
		foreach (var pair in crew._skills)
		{
			if (pair.Value != null)
			{
				// Example: core 300 with range_max 120 adds 420 when withMaxRange is set and 300
				// otherwise.
				sum += pair.Value.core + (withMaxRange ? pair.Value.range_max : 0);
			}
		}
		return sum;
	}

	// skill dictionaries read as changed whenever sent, so their values are compared
	private static string SkillsSignature(Dictionary<string, SkillValue> skills)
	{
		// A null dictionary and an empty one give the same empty signature, so switching between
		// them is not counted as a change.
		if (skills == null)
		{
			return string.Empty;
		}
		var keys = new List<string>(skills.Keys);
		// Ordinal sorting makes the signature independent of dictionary order; entry x with core 5
		// and range 1 to 2 gives "x:5,1,2;".
		keys.Sort(StringComparer.Ordinal);
		var signature = new System.Text.StringBuilder();
		foreach (var key in keys)
		{
			SkillValue value = skills[key];
			signature.Append(key).Append(':');
			if (value != null)
			{
				signature.Append(value.core).Append(',').Append(value.range_min).Append(',').Append(value.range_max);
			}
			signature.Append(';');
		}
		return signature.ToString();
	}

	private static SkillValue FindSkill(Dictionary<string, SkillValue> skills, Skill skill)
	{
		SkillValue value;
		// Skill.none never matches, and keys are looked up by the enum's name.
		if (skills == null || skill == Skill.none || !skills.TryGetValue(skill.ToString(), out value))
		{
			return null;
		}
		return value;
	}

	private static SkillEntry[] MakeEntries(Dictionary<string, SkillValue> skills, bool sorted)
	{
		var entries = new List<SkillEntry>();
		foreach (var pair in skills)
		{
			Skill skill;
			// Keys that do not parse as a Skill, and null values, are left out of the entries.
			if (pair.Value != null && Enum.TryParse(pair.Key, out skill))
			{
				entries.Add(new SkillEntry(skill, pair.Value));
			}
		}
		SkillEntry[] result = entries.ToArray();
		if (sorted)
		{
			// The order comes from SkillEntry's own comparison.
			Array.Sort(result);
		}
		return result;
	}

	private static float Normalize(int value, int from, int to)
	{
		// A zero or negative span reads as full; otherwise, for example, 1500 between 1000 and
		// 2000 gives 0.5.
		if (to <= from)
		{
			return 1f;
		}
		return Mathf.Clamp01((float)(value - from) / (to - from));
	}
}
