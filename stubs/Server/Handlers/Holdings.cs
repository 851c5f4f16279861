// Stand-in for the game server: what one call changes in the player's holdings (wallet, items by archetype, crew, ships,
// the Character's own fields): a cost taken ({currency, amount}, as the client's Cost reads it), rewards handed out (as
// the client's Reward reads them: type, id, symbol, quantity...), and the reply that shows it: upd player / character /
// crew / ship, delete character{items|crew:[{id}]} for what is gone, eph rewards{loot}.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class Holdings
	{
		// Reward.Type as the client numbers it
		public const int CrewReward = 1;
		public const int ItemReward = 2;
		public const int CurrencyReward = 3;
		public const int FactionReward = 4;

		// the Account's currencies; pvp tickets ({current}) and chronitons ("energy") are the Character's
		static readonly string[] sWallet = { "money", "premium_earnable", "premium_purchasable", "honor", "shuttle_rental_tokens" };
		const string PvpTickets = "pvp_tickets";
		const string Chronitons = "energy";
		// a new item stack from a reward that names no item_type: equipment
		const int EquipmentType = 2;

		readonly PlayerState _player;
		readonly GameServer _server;
		readonly List<string> _playerKeys = new List<string>();
		readonly List<string> _characterKeys = new List<string>();
		readonly List<JsonObject> _items = new List<JsonObject>();
		readonly List<long> _goneItems = new List<long>();
		readonly List<JsonObject> _newCrew = new List<JsonObject>();
		readonly List<JsonObject> _crew = new List<JsonObject>();
		readonly List<long> _goneCrew = new List<long>();
		readonly List<JsonObject> _ships = new List<JsonObject>();
		readonly List<JsonObject> _factions = new List<JsonObject>();
		readonly JsonArray _loot = new JsonArray();
		readonly JsonArray _levelLoot = new JsonArray();
		long _characterXp;

		public Holdings(Request request) : this(request.Player, request.Server)
		{
		}

		public Holdings(PlayerState player, GameServer server)
		{
			_player = player;
			_server = server;
		}

		public ServerClock Clock
		{
			get { return _server.Clock; }
		}

		public Store Store
		{
			get { return _player.Store; }
		}

		public JsonObject Account
		{
			get { return _player.Player; }
		}

		public JsonObject Character
		{
			get { return _player.Character; }
		}

		public JsonArray Loot
		{
			get { return _loot; }
		}

		// The wallet's key of a currency: the client's Currency number (a Cost's "currency") or a reward's symbol.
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
				case "7":
				case PvpTickets:
					return PvpTickets;
				case "11":
				case "shuttle_rental_tokens":
					return "shuttle_rental_tokens";
				default:
					return null;
			}
		}

		long Balance(string key)
		{
			return key == PvpTickets ? JsonData.Long(JsonData.Obj(Character, PvpTickets), "current") : JsonData.Long(Account, key);
		}

		void AddToWallet(string key, long amount)
		{
			if (key != PvpTickets)
			{
				SetAccount(key, JsonData.Long(Account, key) + amount);
				return;
			}
			var tickets = JsonData.Obj(Character, PvpTickets);
			if (tickets == null)
			{
				tickets = JsonData.Object("current", 0);
				Character[PvpTickets] = tickets;
			}
			tickets["current"] = JsonData.Long(tickets, "current") + amount;
			CharacterChanged(PvpTickets);
		}

		// Takes a cost {currency, amount}; false (nothing taken) when the wallet holds less.
		public bool Pay(JsonObject cost)
		{
			if (cost == null || JsonData.Long(cost, "amount") <= 0)
			{
				return true;
			}
			return Pay(JsonData.Str(cost, "currency"), JsonData.Long(cost, "amount"));
		}

		public bool Pay(string currency, long amount)
		{
			var key = CurrencyKey(currency);
			if (key == null || Balance(key) < amount)
			{
				return false;
			}
			AddToWallet(key, -amount);
			return true;
		}

		public void GiveCurrency(string currency, long amount)
		{
			if (currency == Chronitons)
			{
				Energy.Add(Character, (int)amount);
				CharacterChanged("replay_energy_overflow");
				CharacterChanged("seconds_from_replay_energy_basis");
				return;
			}
			var key = CurrencyKey(currency);
			if (key != null)
			{
				AddToWallet(key, amount);
			}
		}

		public void SetAccount(string key, JsonNode value)
		{
			Account[key] = value;
			if (!_playerKeys.Contains(key))
			{
				_playerKeys.Add(key);
			}
		}

		public void SetCharacter(string key, JsonNode value)
		{
			Character[key] = value;
			CharacterChanged(key);
		}

		// A field of the Character that the caller changed in place goes into the reply.
		public void CharacterChanged(string key)
		{
			if (!_characterKeys.Contains(key))
			{
				_characterKeys.Add(key);
			}
		}

		public JsonObject Crew(long id)
		{
			return Store.Get("crew", id);
		}

		public JsonObject Ship(long id)
		{
			return Store.Get("ship", id);
		}

		public JsonObject Item(long id)
		{
			return Store.Get("item", id);
		}

		// A world item_archetype record by its id.
		public JsonObject Archetype(long archetypeId)
		{
			return _server.World.Get("item_archetype", archetypeId);
		}

		public JsonObject ItemOf(long archetypeId)
		{
			return Store.Find("item", i => JsonData.Long(i, "archetype_id") == archetypeId && JsonData.Long(i, "quantity") > 0);
		}

		public long CountOf(long archetypeId)
		{
			long count = 0;
			foreach (var item in Store.FindAll("item", i => JsonData.Long(i, "archetype_id") == archetypeId))
			{
				count += JsonData.Long(item, "quantity");
			}
			return count;
		}

		// Takes that many of an archetype from the player's stacks; false (nothing taken) when they hold fewer.
		public bool TakeItems(long archetypeId, long quantity)
		{
			if (CountOf(archetypeId) < quantity)
			{
				return false;
			}
			foreach (var item in Store.FindAll("item", i => JsonData.Long(i, "archetype_id") == archetypeId))
			{
				long taken = Math.Min(quantity, JsonData.Long(item, "quantity"));
				quantity -= taken;
				ChangeQuantity(item, -taken);
				if (quantity == 0)
				{
					break;
				}
			}
			return true;
		}

		// Adds to the player's stack of an archetype; a new stack takes the world's archetype record (or, for one the
		// world does not list, the reward's own fields).
		public JsonObject GiveItems(long archetypeId, long quantity, JsonObject reward = null)
		{
			var item = Store.Find("item", i => JsonData.Long(i, "archetype_id") == archetypeId);
			if (item == null)
			{
				var archetype = Archetype(archetypeId);
				var source = archetype ?? reward;
				int type = JsonData.Int(archetype, "type");
				if (archetype == null && reward != null)
				{
					type = reward.ContainsKey("item_type") ? JsonData.Int(reward, "item_type") : EquipmentType;
				}
				item = JsonData.Object("type", type, "symbol", JsonData.Str(source, "symbol"), "name", JsonData.Str(source, "name"),
					"flavor", JsonData.Str(source, "flavor"), "archetype_id", archetypeId, "quantity", 0, "rarity", JsonData.Int(source, "rarity"));
				if (source != null && source["icon"] != null)
				{
					item["icon"] = source["icon"].DeepClone();
				}
				Store.Put("item", item);
			}
			ChangeQuantity(item, quantity);
			return item;
		}

		public void ChangeQuantity(JsonObject item, long delta)
		{
			long quantity = JsonData.Long(item, "quantity") + delta;
			long id = JsonData.Long(item, "id");
			if (quantity > 0)
			{
				item["quantity"] = quantity;
				if (!_items.Contains(item))
				{
					_items.Add(item);
				}
				return;
			}
			Store.Remove("item", id);
			_items.Remove(item);
			if (!_goneItems.Contains(id))
			{
				_goneItems.Add(id);
			}
		}

		static int TypeOf(JsonObject reward)
		{
			switch (JsonData.Str(reward, "type"))
			{
				case "crew":
					return CrewReward;
				case "item":
					return ItemReward;
				case "currency":
					return CurrencyReward;
				default:
					return JsonData.Int(reward, "type");
			}
		}

		// A reward (its quantity times factor) added to the holdings, and to the loot as the reply shows it: a currency
		// (by symbol, else by its id as the Currency number), an item (id = archetype id), a new crew member or a
		// faction's reputation (faction_id).
		public void Give(JsonObject reward, int factor = 1)
		{
			if (reward == null)
			{
				return;
			}
			var given = (JsonObject)reward.DeepClone();
			long quantity = Math.Max(1, JsonData.Long(reward, "quantity")) * factor;
			given["quantity"] = quantity;
			int type = TypeOf(reward);
			if (type == CurrencyReward)
			{
				var symbol = JsonData.Str(reward, "symbol");
				GiveCurrency(symbol == Chronitons || CurrencyKey(symbol) != null ? symbol : JsonData.Str(reward, "id"), quantity);
			}
			else if (type == ItemReward)
			{
				var item = GiveItems(JsonData.Long(reward, "id"), quantity, reward);
				given["instance"] = JsonData.Object("bucket", "item", "id", JsonData.Long(item, "id"));
			}
			else if (type == CrewReward)
			{
				var crew = NewCrew(reward);
				given["instance"] = JsonData.Object("bucket", "crew", "id", JsonData.Long(crew, "id"));
			}
			else if (type == FactionReward)
			{
				var faction = Store.Get("faction", JsonData.Long(reward, "faction_id"));
				if (faction != null)
				{
					faction["reputation"] = JsonData.Long(faction, "reputation") + quantity;
					if (!_factions.Contains(faction))
					{
						_factions.Add(faction);
					}
				}
			}
			_loot.Add(given);
		}

		public void GiveAll(JsonArray rewards)
		{
			if (rewards == null)
			{
				return;
			}
			foreach (var reward in rewards)
			{
				Give(reward as JsonObject);
			}
		}

		// The level an object's xp reaches by the world's level_table of that symbol (the xp each level starts at, from
		// level 1), up to its max_level: its level and the xp its level starts and the next one starts at. The levels gained.
		public int LevelUp(JsonObject holder, string table)
		{
			var levels = JsonData.Arr(_server.World.Find("level_table", t => JsonData.Str(t, "symbol") == table), "xp");
			if (levels == null || levels.Count == 0)
			{
				return 0;
			}
			int before = Math.Max(1, JsonData.Int(holder, "level"));
			int max = Math.Min(levels.Count, holder.ContainsKey("max_level") ? JsonData.Int(holder, "max_level") : levels.Count);
			long xp = JsonData.Long(holder, "xp");
			int level = before;
			while (level < max && xp >= levels[level].GetValue<long>())
			{
				level++;
			}
			holder["level"] = level;
			holder["xp_for_current_level"] = levels[level - 1].GetValue<long>();
			holder["xp_for_next_level"] = levels[Math.Min(level, max - 1)].GetValue<long>();
			return level - before;
		}

		// The captain's experience (a reward's character_xp): the Character's xp and level by the "character" table; each
		// level gained hands out the table's level_up_rewards, which the reply shows as level_rewards.
		public void GiveCharacterXp(long xp)
		{
			if (xp <= 0)
			{
				return;
			}
			_characterXp += xp;
			Character["xp"] = JsonData.Long(Character, "xp") + xp;
			int gained = LevelUp(Character, "character");
			foreach (var key in new[] { "level", "xp", "xp_for_current_level", "xp_for_next_level" })
			{
				CharacterChanged(key);
			}
			var table = _server.World.Find("level_table", t => JsonData.Str(t, "symbol") == "character");
			for (int i = 0; i < gained; i++)
			{
				int given = _loot.Count;
				GiveAll(JsonData.Arr(table, "level_up_rewards"));
				while (_loot.Count > given)
				{
					var reward = _loot[given];
					_loot.RemoveAt(given);
					_levelLoot.Add(reward);
				}
			}
		}

		// A new crew member from a record (a crew reward or a pool entry): a copy of it under a new id, unequipped, with
		// what a reward does not name: level 1 of 100, the reward's rarity as its maximum, four empty equipment slots.
		public JsonObject NewCrew(JsonObject record)
		{
			var crew = (JsonObject)record.DeepClone();
			foreach (var key in new[] { "id", "type", "quantity", "full_name" })
			{
				crew.Remove(key);
			}
			int rarity = Math.Max(1, JsonData.Int(record, "rarity"));
			crew["rarity"] = rarity;
			if (!crew.ContainsKey("archetype_id"))
			{
				crew["archetype_id"] = JsonData.Long(record, "id");
			}
			if (!crew.ContainsKey("max_rarity"))
			{
				crew["max_rarity"] = rarity;
			}
			if (!crew.ContainsKey("level"))
			{
				crew["level"] = 1;
			}
			if (!crew.ContainsKey("max_level"))
			{
				crew["max_level"] = 100;
			}
			if (!crew.ContainsKey("equipment_slots"))
			{
				var slots = new JsonArray();
				for (int i = 0; i < 4; i++)
				{
					slots.Add(JsonData.Object("level", 10 * (i + 1), "archetype", 0));
				}
				crew["equipment_slots"] = slots;
			}
			if (!crew.ContainsKey("equipment"))
			{
				crew["equipment"] = new JsonArray(0, 0, 0, 0);
			}
			crew["favorite"] = false;
			crew["active_status"] = 0;
			crew["passive_status"] = 0;
			Store.Put("crew", crew);
			_newCrew.Add(crew);
			return crew;
		}

		public void CrewChanged(JsonObject crew)
		{
			if (!_crew.Contains(crew) && !_newCrew.Contains(crew))
			{
				_crew.Add(crew);
			}
		}

		public void CrewGone(JsonObject crew)
		{
			long id = JsonData.Long(crew, "id");
			Store.Remove("crew", id);
			_crew.Remove(crew);
			_goneCrew.Add(id);
		}

		public void ShipChanged(JsonObject ship)
		{
			if (!_ships.Contains(ship))
			{
				_ships.Add(ship);
			}
		}

		// The updates of what changed, in the order the client applies them: the Account (with the whole wallet when a
		// currency changed), the Character (its fields, new crew, changed items), each changed crew and ship, then what
		// is gone.
		public Actions AddTo(Actions actions)
		{
			if (_playerKeys.Count > 0)
			{
				var update = JsonData.Object("id", JsonData.Long(Account, "id"));
				foreach (var key in _playerKeys)
				{
					update[key] = JsonData.Node(Account[key]);
				}
				if (_playerKeys.Exists(k => Array.IndexOf(sWallet, k) >= 0))
				{
					foreach (var key in sWallet)
					{
						if (Account.ContainsKey(key))
						{
							update[key] = JsonData.Long(Account, key);
						}
					}
				}
				actions.Update("player", update);
			}
			if (_characterKeys.Count > 0 || _items.Count > 0 || _newCrew.Count > 0)
			{
				var update = JsonData.Object("id", JsonData.Long(Character, "id"));
				foreach (var key in _characterKeys)
				{
					update[key] = JsonData.Node(Character[key]);
				}
				if (_items.Count > 0)
				{
					update["items"] = JsonData.Array(_items);
				}
				if (_newCrew.Count > 0)
				{
					update["crew"] = JsonData.Array(_newCrew);
				}
				actions.Update("character", update);
			}
			foreach (var crew in _crew)
			{
				actions.Update("crew", crew);
			}
			foreach (var ship in _ships)
			{
				actions.Update("ship", ship);
			}
			foreach (var faction in _factions)
			{
				actions.Update("faction", JsonData.Object("id", JsonData.Long(faction, "id"), "reputation", JsonData.Long(faction, "reputation")));
			}
			if (_goneItems.Count > 0 || _goneCrew.Count > 0)
			{
				var gone = JsonData.Object("id", JsonData.Long(Character, "id"));
				if (_goneItems.Count > 0)
				{
					gone["items"] = Ids(_goneItems);
				}
				if (_goneCrew.Count > 0)
				{
					gone["crew"] = Ids(_goneCrew);
				}
				actions.DeletePart("character", gone);
			}
			return actions;
		}

		// eph rewards{loot, character_xp}, as Rewards.EphemeralResponse reads it (and level_rewards for a level-up).
		public Actions AddLoot(Actions actions)
		{
			var rewards = JsonData.Object("loot", _loot);
			if (_characterXp > 0)
			{
				rewards["character_xp"] = _characterXp;
			}
			actions.Ephemeral("rewards", rewards);
			return _levelLoot.Count > 0 ? actions.Ephemeral("level_rewards", JsonData.Object("loot", _levelLoot)) : actions;
		}

		// The updates, then the loot if any.
		public Actions Actions()
		{
			var actions = AddTo(new Actions());
			return _loot.Count > 0 || _characterXp > 0 ? AddLoot(actions) : actions;
		}

		public Reply Reply()
		{
			return Actions().Reply();
		}

		static JsonArray Ids(List<long> ids)
		{
			var list = new JsonArray();
			foreach (var id in ids)
			{
				list.Add(JsonData.Object("id", id));
			}
			return list;
		}

		// A refusal for an id the player does not hold: {"error":{field:[message]}}.
		public static Reply Unknown(string field, string what, long id)
		{
			return global::Stubs.Server.Reply.Error(404, field, "There is no " + what + " " + id + ".");
		}

		public static Reply Refused(string field, string message)
		{
			return global::Stubs.Server.Reply.Error(400, field, message);
		}
	}
}
