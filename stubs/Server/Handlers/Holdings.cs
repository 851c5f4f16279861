// Stand-in for the game server: what one crew, item, ship or battle call changes in the player's holdings (wallet,
// items by archetype, crew, ships, the Character's own fields) and the reply that shows it: upd player / character /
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

		readonly Request _request;
		readonly List<string> _playerKeys = new List<string>();
		readonly List<string> _characterKeys = new List<string>();
		readonly List<JsonObject> _items = new List<JsonObject>();
		readonly List<long> _goneItems = new List<long>();
		readonly List<JsonObject> _newCrew = new List<JsonObject>();
		readonly List<JsonObject> _crew = new List<JsonObject>();
		readonly List<long> _goneCrew = new List<long>();
		readonly List<JsonObject> _ships = new List<JsonObject>();
		readonly JsonArray _loot = new JsonArray();

		public Holdings(Request request)
		{
			_request = request;
		}

		public ServerClock Clock
		{
			get { return _request.Clock; }
		}

		public Store Store
		{
			get { return _request.Player.Store; }
		}

		public JsonObject Account
		{
			get { return _request.Player.Player; }
		}

		public JsonObject Character
		{
			get { return _request.Player.Character; }
		}

		public JsonArray Loot
		{
			get { return _loot; }
		}

		// The Account's key of a currency: the client's Currency number (a Cost's "currency") or a reward's symbol.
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
				default:
					return null;
			}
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
			if (key == null || JsonData.Long(Account, key) < amount)
			{
				return false;
			}
			SetAccount(key, JsonData.Long(Account, key) - amount);
			return true;
		}

		public void GiveCurrency(string currency, long amount)
		{
			var key = CurrencyKey(currency);
			if (key != null)
			{
				SetAccount(key, JsonData.Long(Account, key) + amount);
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
			return _request.Server.World.Get("item_archetype", archetypeId);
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

		// Adds to the player's stack of an archetype (a new stack from the world's archetype record when they have none).
		public JsonObject GiveItems(long archetypeId, long quantity)
		{
			var item = Store.Find("item", i => JsonData.Long(i, "archetype_id") == archetypeId);
			if (item == null)
			{
				var archetype = Archetype(archetypeId);
				item = JsonData.Object("type", JsonData.Int(archetype, "type"), "symbol", JsonData.Str(archetype, "symbol"),
					"name", JsonData.Str(archetype, "name"), "flavor", JsonData.Str(archetype, "flavor"), "archetype_id", archetypeId,
					"quantity", 0, "rarity", JsonData.Int(archetype, "rarity"));
				if (archetype != null && archetype["icon"] != null)
				{
					item["icon"] = archetype["icon"].DeepClone();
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

		// A reward {type, id, symbol, name, rarity, quantity...} as the loot shows it, and added to the holdings.
		public void Give(JsonObject reward)
		{
			var given = (JsonObject)reward.DeepClone();
			long quantity = Math.Max(1, JsonData.Long(reward, "quantity"));
			given["quantity"] = quantity;
			int type = JsonData.Int(reward, "type");
			if (type == CurrencyReward)
			{
				GiveCurrency(JsonData.Str(reward, "symbol"), quantity);
			}
			else if (type == ItemReward)
			{
				var item = GiveItems(JsonData.Long(reward, "id"), quantity);
				given["instance"] = JsonData.Object("bucket", "item", "id", JsonData.Long(item, "id"));
			}
			else if (type == CrewReward)
			{
				var crew = NewCrew(reward);
				given["instance"] = JsonData.Object("bucket", "crew", "id", JsonData.Long(crew, "id"));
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
				if (reward is JsonObject)
				{
					Give((JsonObject)reward);
				}
			}
		}

		// A new crew member from a record (a crew reward or a pool entry): a copy of it under a new id, unequipped.
		public JsonObject NewCrew(JsonObject record)
		{
			var crew = (JsonObject)record.DeepClone();
			crew.Remove("id");
			crew.Remove("type");
			crew.Remove("quantity");
			if (!crew.ContainsKey("archetype_id"))
			{
				crew["archetype_id"] = JsonData.Long(record, "id");
			}
			foreach (var key in new[] { "level", "rarity", "max_rarity" })
			{
				if (!crew.ContainsKey(key))
				{
					crew[key] = 1;
				}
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

		// The updates of what changed, in the order the client applies them: the Account, the Character (its fields,
		// new crew, changed items), each changed crew and ship, then what is gone; then the loot, if any.
		public Actions Actions()
		{
			var actions = new Actions();
			if (_playerKeys.Count > 0)
			{
				var update = JsonData.Object("id", JsonData.Long(Account, "id"));
				foreach (var key in _playerKeys)
				{
					update[key] = JsonData.Node(Account[key]);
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
			if (_loot.Count > 0)
			{
				actions.Ephemeral("rewards", JsonData.Object("loot", _loot));
			}
			return actions;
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
