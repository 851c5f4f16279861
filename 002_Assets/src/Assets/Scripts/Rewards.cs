/*
 * Reward describes one grantable reward as read from JSON. Serialize fills the public fields, then
 * derives skillEntries (the skills as SkillEntry values, sorted) and bonuses (keyed by Skill
 * through SkillValue.FromIds) from the raw dictionaries. Instance points at an owned object by id,
 * which is looked up on the account's character. The static utilities expand nested loot through
 * Explode and can merge stackable duplicates with StackableComparer, summing their quantities.
 * They then order the result with SortByCoolness, where a lower CoolFactor ranks first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Reward : JsonSerializable.ISerializable {

	public enum Type
	{
		loot,
		crew,
		item,
		currency,
		faction,
		dispute,
		pack,
		ship,
		schematic,
		conflict_energy,
		bundle,
		Event,
		StimpackGrant,
		useful_loot,
		pvp_reward,
		entitlement,
		choice,
	}

	/// <summary>
	/// Reference to a concrete owned object. Each getter looks up id in Account.Instance.character,
	/// narrowing it to int for every lookup except items, which take the full long.
	/// </summary>
	public class Instance : JsonSerializable.ISerializable {
		public string bucket;
		public long id;

		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("bucket", ref bucket);
			s.Serialize("id", ref id);
		}

		public Crew GetCrew() {
			return Account.Instance.character.FindCrew((int)id);
		}

		public Item GetItem() {
			return Account.Instance.character.FindItem(id);
		}

		public Ship GetShip() {
			return Account.Instance.character.FindShip((int)id);
		}

		public OpenPack GetOpenPack() {
			return Account.Instance.character.FindOpenPack((int)id);
		}
	}

	public Type type;
	public int id;
	public string name;
	private string _fullName;
	public string symbol;
	public string flavor;
	public ImageRef icon;
	public ImageRef portrait;
	public int quantity;
	public int faction_id;
	public int quantityAsPercentageIncrease;
	public string hashKey;
	public List<Reward> potentialRewards;
	public ImageRef fullBody;
	public Dictionary<string, SkillValue> skills;
	public SkillEntry[] skillEntries;
	public List<string> traits;
	public ShipBattle.UnitAction action;
	public ItemType itemType;
	public Dictionary<Skill, SkillValue> bonuses;
	public int shields;
	public int hull;
	public int attack;
	public int evasion;
	public int accuracy;

	/// <summary>
	/// FindCoolest and SortByCoolness treat lower values as cooler. Jackpot rewards skip Coolness
	/// and report 0.
	/// </summary>
	public int CoolFactor {
		get {
			if (jackpot) return 0;
			return Coolness.CalculateCoolFactor(symbol, type, itemType, rarity);
		}
	}

	/// <summary>
	/// Defaults to -1. SortByCoolness compares it directly, so on a CoolFactor tie a -1 sorts ahead
	/// of any non-negative rarity.
	/// </summary>
	public int rarity = -1;

	public Instance instance = new Instance();
	public Instance transmuter = new Instance();

	public Reward ship;
	public bool claimed;
	public bool jackpot;

	public void Serialize(JsonSerializable.IStreamSerializer s)
	{
		s.SerializeEnum<Type>("type", ref this.type);
		s.Serialize("id", ref this.id);
		s.Serialize("name", ref this.name);
		s.Serialize("full_name", ref this._fullName);
		s.Serialize("symbol", ref this.symbol);
		s.Serialize("flavor", ref this.flavor);
		s.Serialize<ImageRef>("icon", ref this.icon);
		s.Serialize<ImageRef>("portrait", ref this.portrait);
		s.Serialize("rarity", ref this.rarity);
		s.Serialize("quantity", ref this.quantity);
		s.Serialize("quantity_as_percentage_increase", ref this.quantityAsPercentageIncrease);
		s.Serialize<Instance>("instance", ref this.instance);
		s.Serialize("hash_key", ref this.hashKey);
		s.Serialize("faction_id", ref this.faction_id);
		s.SerializeList<List<Reward>>("potential_rewards", ref this.potentialRewards);
		s.Serialize<ImageRef>("full_body", ref this.fullBody);
		// skillEntries is rebuilt only when the skills dictionary was serialized. Each key must
		// parse as a Skill name or Enum.Parse throws, and the array is then sorted by SkillEntry's
		// own ordering.
		if (s.SerializeDictionary("skills", ref skills))
		{
			skillEntries = new SkillEntry[skills.Count];
			var i = 0;
			foreach (var kv in skills)
			{
				var skill = (Skill)Enum.Parse(typeof(Skill), kv.Key);
				skillEntries[i] = new SkillEntry(skill, kv.Value.core);
				i++;
			}
			Array.Sort(skillEntries);
		}
		s.SerializeList("traits", ref this.traits);
		s.Serialize<ShipBattle.UnitAction>("action", ref this.action);
		s.SerializeEnum<ItemType>("item_type", ref this.itemType);
		// Reset to null on each call, so bonuses is rebuilt only from data present in this
		// serialization.
		Dictionary<string, int> rawBonus = null;
		if (s.SerializeDictionary<int>("bonuses", ref rawBonus))
		{
			bonuses = SkillValue.FromIds(rawBonus);
		}
		s.Serialize("shields", ref this.shields);
		s.Serialize("hull", ref this.hull);
		s.Serialize("evasion", ref this.evasion);
		s.Serialize("attack", ref this.attack);
		s.Serialize("accuracy", ref this.accuracy);
		s.Serialize<Instance>("transmuter", ref this.transmuter);
		s.Serialize<Reward>("ship", ref ship);
	}

	/// <summary>
	/// Returns quantity only when symbol matches the requested currency's symbol, otherwise 0. For
	/// example, symbol "honor" with quantity 50 gives 50 for Currency.Honor and 0 for
	/// Currency.NonPremium.
	/// </summary>
	public int GetCurrencyValue(Currency currencyType) {
		if ((currencyType == Currency.NonPremium && symbol.CompareTo("nonpremium") == 0) ||
			(currencyType == Currency.PremiumPurchasable && symbol.CompareTo("premium_purchasable") == 0) ||
			(currencyType == Currency.PremiumEarnable && symbol.CompareTo("premium_earnable") == 0) ||
			(currencyType == Currency.Honor && symbol.CompareTo("honor") == 0)) {

			return quantity;
		}

		return 0;
	}

	/// <summary>
	/// Falls back to name when no full_name value was read. Tier matches this value against the
	/// exclusive crew names.
	/// </summary>
	public string fullName { get { return this._fullName ?? this.name; } }

	public bool Unstackable { get { return jackpot; } }

	public override string ToString() {
		return string.Format( "name: " + name + "  quantity: " + quantity);
	}

	/// <summary>
	/// Two rewards stack when they share type, id and symbol. Two nulls count as equal, a null and
	/// a non-null do not, and jackpot rewards never stack, even with themselves. Hashing by id
	/// alone stays consistent, since equal rewards always share an id.
	/// </summary>
	public class StackableComparer : IEqualityComparer<Reward> {
		public bool Equals(Reward r1, Reward r2) {
			if (r2 == null && r1 == null) {
				return true;
			}
			if (r1 == null | r2 == null) {
				return false;
			}

			if (r1.Unstackable || r2.Unstackable) {
				return false;
			}

			if (r1.type == r2.type && r1.id == r2.id && r1.symbol == r2.symbol) {
				return true;
			}

			return false;
		}

		public int GetHashCode(Reward r) {
			return r.id.GetHashCode ();
		}
	}



#region RewardsUtility
	/// <summary>
	/// Pass a non-null dictionary to request merging: it is replaced by a new one that maps each
	/// stack's first reward to the summed quantity, and the result holds one reward per stack. Pass
	/// null to keep every flattened reward. For example, item id 5 with quantities 2 and 3 becomes
	/// one entry mapped to 5, while that reward's own quantity field stays 2.
	/// </summary>
	public static Reward[] FlattenAndSort(Reward[] rewards, ref Dictionary<Reward, int> deduplicated) {
		List<Reward> flattened = new List<Reward>();
		for (int i = 0; i < rewards.Length; ++i) {
			Explode(rewards[i], flattened);
		}

		if (deduplicated != null) {
			deduplicated = new Dictionary<Reward, int>(new Reward.StackableComparer());
			foreach (var reward in flattened) {
				int quantityToDate;
				deduplicated.TryGetValue(reward, out quantityToDate);
				deduplicated[reward] = quantityToDate + reward.quantity;
			}
			flattened.Clear();
			flattened.AddRange(deduplicated.Keys);
		}

		flattened.Sort(SortByCoolness);

		return flattened.ToArray();
	}

	/// <summary>
	/// Loot entries are replaced by their potentialRewards, recursively to any depth. The loot
	/// wrapper itself is never added.
	/// </summary>
	public static void Explode(Reward reward, List<Reward> outList) {
		if (reward.type == Type.loot) {
			for (int i = 0; i < reward.potentialRewards.Count; ++i) {
				Explode(reward.potentialRewards[i], outList);
			}
		} else {
			outList.Add(reward);
		}
	}

	/// <summary>
	/// Keeps the first reward with the smallest CoolFactor, since ties do not replace it. Returns
	/// null for an empty list.
	/// </summary>
	public static Reward FindCoolest(IList<Reward> rewards) {
		Reward currentRarest = null;
		for (int i = 0; i < rewards.Count; ++i) {
			Reward reward = rewards[i];
			if (currentRarest == null || reward.CoolFactor < currentRarest.CoolFactor) {
				currentRarest = reward;
			}
		}

		return currentRarest;
	}

	public static int SortByCoolness(Reward r1, Reward r2) {
		// Coolest rewards come first
		int compare = r1.CoolFactor.CompareTo(r2.CoolFactor);

		// Ties fall through to rarity ascending and then string.Compare on name. Equal factors
		// with rarities 2 and 4 put the rarity-2 reward first.
		if (compare == 0) {
			// If they are the same cool, sort by rarity
			compare = r1.rarity.CompareTo(r2.rarity);
			if (compare == 0) {
				// If they are the same rarity, sort by name
				return string.Compare(r1.name, r2.name);
			}
		}

		return compare;
	}
		
#endregion
}
