/*
 * An inventory item as sent by the server, with its stack quantity, skill bonuses, crafting
 * bonuses and modifiers. Serialize reads everything in one pass and, when a server response
 * changes the quantity, arranges an inventory-count event after deserialization. The action
 * methods lock the UI and post a request. Each success handler unlocks the UI, and the standard
 * unlock-on-error handler covers failures.
 */
using System.Collections.Generic;
using static JsonSerializable;

public class Item : ISerializable
{
	public sealed class GainShipResponse : ISerializable
	{
		public int shipId;
		public bool upgrade;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("ship_id", ref shipId);
			s.Serialize("upgrade", ref upgrade);
		}

		/// <summary>
		/// The ship is looked up again on each call through the character, using the stored ID.
		/// </summary>
		public Ship GetShip()
		{
			return Account.Instance.character.FindShip(shipId);
		}

		public bool IsUpgrade()
		{
			return upgrade;
		}
	}

	public long id;
	public string symbol;
	public string name;
	public string flavor;
	public int rarity;
	public ImageRef icon;
	public Timestamp expiration;
	public Dictionary<Skill, SkillValue> bonuses = new Dictionary<Skill, SkillValue>();
	public Dictionary<string, float> craftingBonuses = new Dictionary<string, float>();
	public float time_modifier;
	public float cr_modifier;
	public int reward_modifier;

	private ItemType _type;
	private int _archetypeId;
	private int _quantity;

	public Crew TargetedCrew { get; set; }

	public ItemType Type { get { return _type; } }

	public int ArchetypeId { get { return _archetypeId; } }

	public int Quantity { get { return _quantity; } }

	public string Name { get { return name; } }

	/// <summary>
	/// This is true when there is no expiration or the expiration timestamp still reports
	/// IsIncomplete.
	/// </summary>
	public bool Available { get { return !expiration.IsDefined || expiration.IsIncomplete; } }

	public void Serialize(IStreamSerializer s)
	{
		// The quantity is captured before reading so that a change can be detected afterwards.
		int oldQuantity = _quantity;
		s.Serialize("id", ref id);
		s.SerializeEnum("type", ref _type);
		s.Serialize("symbol", ref symbol);
		s.Serialize("name", ref name);
		s.Serialize("flavor", ref flavor);
		s.Serialize("archetype_id", ref _archetypeId);
		s.Serialize("quantity", ref _quantity);
		s.Serialize("rarity", ref rarity);
		s.Serialize("icon", ref icon);
		s.SerializeTimestamp("expires_in", ref expiration);
		s.Serialize("time_modifier", ref time_modifier);
		s.Serialize("cr_modifier", ref cr_modifier);
		s.Serialize("reward_modifier", ref reward_modifier);
		s.SerializeDictionary("crafting_bonuses", ref craftingBonuses);
		// The event fires only for a load during response processing whose quantity actually
		// differs, and it is deferred through NetMsg.AfterDeserialize rather than raised mid-read.
		if (s.isLoading && _quantity != oldQuantity && NetMsg.ProcessingResponse)
		{
			NetMsg.AfterDeserialize(response => Character.DispatchInventoryCountChanged());
		}
		// Bonuses are read only when loading and are never written. A present but null dictionary
		// becomes empty, and when SerializeDictionary returns false the old bonuses stay.
		if (s.isLoading)
		{
			Dictionary<string, int> rawBonuses = null;
			if (s.SerializeDictionary("bonuses", ref rawBonuses))
			{
				bonuses = rawBonuses != null ? SkillValue.FromIds(rawBonuses) : new Dictionary<Skill, SkillValue>();
			}
		}
	}

	public static int InventoryCount(int archetypeId)
	{
		return Account.Instance.character.GetItemCount(archetypeId);
	}

	// only equipment and components go into recipes
	public bool CraftInputType()
	{
		return _type == ItemType.Equipment || _type == ItemType.Component;
	}

	public float GetCraftingBonus(Crew crew, List<Skill> skills)
	{
		float bonus = 0f;
		// Missing crew, skills or bonus table gives 0.
		if (crew == null || skills == null || craftingBonuses == null)
		{
			return bonus;
		}
		for (int i = 0; i < skills.Count; i++)
		{
			float value;
			// Bonuses are keyed by the skill's string form, and only skills the crew has count.
			// For example, with skills [A, B], a crew that has only A, and bonuses {A: 0.1, B:
			// 0.2}, the result is 0.1. A skill listed twice is added twice.
			if (crew.HasSkill(skills[i]) && craftingBonuses.TryGetValue(skills[i].ToString(), out value))
			{
				bonus += value;
			}
		}
		return bonus;
	}

	public void UseExperienceTraining(Crew crew, int count)
	{
		// Nothing is posted for a null crew or a count of zero or less, so the UI is not locked.
		if (crew == null || count <= 0)
		{
			return;
		}
		UIMgr.Instance.IsUILocked = true;
		NetMsg.Post("item/use_crew_experience_training",
			response => { UIMgr.Instance.IsUILocked = false; },
			ErrorPanel.DoStandardErrorUnlockUI,
			"id", id.ToString(),
			"crew_id", crew.id.ToString(),
			"quantity", count.ToString());
	}

	public void Sell()
	{
		UIMgr.Instance.IsUILocked = true;
		NetMsg.Post("item/sell",
			response => { UIMgr.Instance.IsUILocked = false; },
			ErrorPanel.DoStandardErrorUnlockUI,
			"id", id.ToString(),
			"quantity", _quantity.ToString());
	}

	public void RedeemShuttleToken()
	{
		UIMgr.Instance.IsUILocked = true;
		NetMsg.Post("shuttle/redeem_token",
			response => {
				UIMgr.Instance.IsUILocked = false;
				var redeemed = new Shuttle.RedeemTokenResponse();
				// The redeemed shuttle's ID is read from the response's "shuttle" section, and its
				// panel opens only if that instance is known.
				response.DeserializeInto("shuttle", redeemed);
				Shuttle shuttle = NetMsg.GetInstanceById<Shuttle>(redeemed.shuttle_id);
				if (shuttle != null)
				{
					ShuttlePanel.Show(shuttle);
				}
			},
			ErrorPanel.DoStandardErrorUnlockUI,
			"id", id.ToString());
	}
}
