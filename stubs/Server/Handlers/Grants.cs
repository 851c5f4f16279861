// Stand-in for the game server: handing out the rewards a record names (Reward JSON: type, id, symbol, quantity...) and
// taking a cost ({currency, amount}), as the voyage, event, shuttle and activity handlers do; the changes go into a reply.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class Grants
	{
		// Reward.Type as the client numbers it
		public const int Crew = 1;
		public const int Item = 2;
		public const int Currency = 3;

		readonly PlayerState _player;
		readonly JsonArray _loot = new JsonArray();
		readonly List<JsonObject> _items = new List<JsonObject>();
		readonly List<JsonObject> _crew = new List<JsonObject>();
		bool _playerChanged;
		bool _characterChanged;

		public Grants(PlayerState player)
		{
			_player = player;
		}

		public JsonArray Loot
		{
			get { return _loot; }
		}

		// The Account's key of a currency: Currency enum number (Cost.currency) or a reward's symbol.
		public static string CurrencyKey(string currency)
		{
			switch (currency)
			{
				case "1":
				case "nonpremium":
				case "money":
					return "money";
				case "2":
				case "premium_earnable":
					return "premium_earnable";
				case "3":
				case "premium_purchasable":
					return "premium_purchasable";
				case "4":
				case "honor":
					return "honor";
				case "11":
				case "shuttle_rental_tokens":
					return "shuttle_rental_tokens";
				default:
					return null;
			}
		}

		// Takes a cost {currency, amount} from the Account; false (and nothing taken) when there is not enough.
		public bool Pay(JsonObject cost)
		{
			if (cost == null || JsonData.Int(cost, "amount") <= 0)
			{
				return true;
			}
			return Pay(JsonData.Str(cost, "currency"), JsonData.Int(cost, "amount"));
		}

		public bool Pay(string currency, int amount)
		{
			var key = CurrencyKey(currency);
			var account = _player.Player;
			if (key == null || JsonData.Long(account, key) < amount)
			{
				return false;
			}
			account[key] = JsonData.Long(account, key) - amount;
			_playerChanged = true;
			return true;
		}

		public void GiveAll(JsonArray rewards)
		{
			if (rewards == null)
			{
				return;
			}
			foreach (var reward in rewards)
			{
				Give(reward as JsonObject, 1);
			}
		}

		// Adds one reward (times factor) to the player's state and to the loot the reply shows.
		public void Give(JsonObject reward, int factor)
		{
			if (reward == null)
			{
				return;
			}
			var given = (JsonObject)reward.DeepClone();
			int quantity = System.Math.Max(1, JsonData.Int(reward, "quantity")) * factor;
			given["quantity"] = quantity;
			_loot.Add(given);
			var type = TypeOf(reward);
			if (type == Currency)
			{
				GiveCurrency(JsonData.Str(reward, "symbol"), quantity);
			}
			else if (type == Item)
			{
				GiveItem(reward, quantity);
			}
			else if (type == Crew)
			{
				GiveCrew(reward, given);
			}
		}

		public void GiveCurrency(string symbol, int quantity)
		{
			if (symbol == "energy")
			{
				var character = _player.Character;
				character["replay_energy_overflow"] = JsonData.Long(character, "replay_energy_overflow") + quantity;
				_characterChanged = true;
				return;
			}
			var key = CurrencyKey(symbol);
			if (key == null)
			{
				return;
			}
			var account = _player.Player;
			account[key] = JsonData.Long(account, key) + quantity;
			_playerChanged = true;
		}

		static int TypeOf(JsonObject reward)
		{
			var type = JsonData.Str(reward, "type");
			switch (type)
			{
				case "crew":
					return Crew;
				case "item":
					return Item;
				case "currency":
					return Currency;
				default:
					return JsonData.Int(reward, "type");
			}
		}

		// The item of that archetype (the reward's id) gains the quantity; a new archetype becomes a new item.
		void GiveItem(JsonObject reward, int quantity)
		{
			long archetype = JsonData.Long(reward, "id");
			var store = _player.Store;
			var item = store.Find("item", i => JsonData.Long(i, "archetype_id") == archetype);
			if (item == null)
			{
				item = JsonData.Object("type", reward.ContainsKey("item_type") ? JsonData.Int(reward, "item_type") : 2,
					"symbol", JsonData.Str(reward, "symbol"), "name", JsonData.Str(reward, "name"), "flavor", JsonData.Str(reward, "flavor"),
					"archetype_id", archetype, "quantity", 0, "rarity", JsonData.Int(reward, "rarity"));
				if (reward["icon"] != null)
				{
					item["icon"] = reward["icon"].DeepClone();
				}
				store.Put("item", item);
			}
			item["quantity"] = JsonData.Long(item, "quantity") + quantity;
			if (!_items.Contains(item))
			{
				_items.Add(item);
			}
		}

		// A new crew member of that archetype (the reward's id), at level 1.
		void GiveCrew(JsonObject reward, JsonObject given)
		{
			var crew = JsonData.Object("symbol", JsonData.Str(reward, "symbol"), "name", JsonData.Str(reward, "name"),
				"archetype_id", JsonData.Long(reward, "id"), "level", 1, "max_level", 100,
				"rarity", System.Math.Max(1, JsonData.Int(reward, "rarity")), "max_rarity", System.Math.Max(1, JsonData.Int(reward, "rarity")));
			// a new crew member has its four equipment slots, empty
			var slots = new JsonArray();
			for (int i = 0; i < 4; i++)
			{
				slots.Add(JsonData.Object("level", 10 * (i + 1), "archetype", 0));
			}
			crew["equipment_slots"] = slots;
			crew["equipment"] = new JsonArray(0, 0, 0, 0);
			foreach (var key in new[] { "icon", "portrait", "full_body", "traits", "skills", "equipment_slots" })
			{
				if (reward[key] != null)
				{
					crew[key] = reward[key].DeepClone();
				}
			}
			_player.Store.Put("crew", crew);
			given["instance"] = JsonData.Object("bucket", "crew", "id", JsonData.Long(crew, "id"));
			_crew.Add(crew);
		}

		// Marks the Character as changed (a handler changed one of its own fields).
		public void CharacterChanged()
		{
			_characterChanged = true;
		}

		// The updates of what changed: the Account's currencies, the Character's energy, its items and crew.
		public Actions AddTo(Actions actions)
		{
			if (_playerChanged)
			{
				var account = _player.Player;
				var update = JsonData.Object("id", JsonData.Long(account, "id"));
				foreach (var key in new[] { "money", "premium_earnable", "premium_purchasable", "honor", "shuttle_rental_tokens" })
				{
					if (account.ContainsKey(key))
					{
						update[key] = JsonData.Long(account, key);
					}
				}
				actions.Update("player", update);
			}
			if (_characterChanged || _items.Count > 0 || _crew.Count > 0)
			{
				var character = _player.Character;
				var update = JsonData.Object("id", JsonData.Long(character, "id"));
				if (_characterChanged)
				{
					update["replay_energy_overflow"] = JsonData.Long(character, "replay_energy_overflow");
				}
				if (_items.Count > 0)
				{
					update["items"] = JsonData.Array(_items);
				}
				if (_crew.Count > 0)
				{
					update["crew"] = JsonData.Array(_crew);
				}
				actions.Update("character", update);
			}
			return actions;
		}

		// eph rewards{loot}, as Rewards.EphemeralResponse reads it.
		public Actions AddLoot(Actions actions)
		{
			return actions.Ephemeral("rewards", JsonData.Object("loot", _loot));
		}
	}
}
