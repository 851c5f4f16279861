// Stand-in for the game server: what a reply takes and gives: a cost ({currency, amount}, as the client's Cost reads it)
// taken from the player's wallet, and rewards (as the client's Reward reads them: currency or item) added to it.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public static class RewardGrants
	{
		// Currency (the client's enum) -> the Account's key.
		static readonly Dictionary<int, string> sAccountKeys = new Dictionary<int, string>
		{
			{ 1, "money" },
			{ 2, "premium_earnable" },
			{ 3, "premium_purchasable" },
			{ 4, "honor" }
		};

		static readonly Dictionary<string, int> sSymbols = new Dictionary<string, int>
		{
			{ "nonpremium", 1 },
			{ "premium_earnable", 2 },
			{ "premium_purchasable", 3 },
			{ "honor", 4 },
			{ "pvp_tickets", 7 }
		};

		const int PvpTickets = 7;

		public static long Balance(PlayerState player, int currency)
		{
			string key;
			if (sAccountKeys.TryGetValue(currency, out key))
			{
				return JsonData.Long(player.Player, key);
			}
			if (currency == PvpTickets)
			{
				return JsonData.Long(JsonData.Obj(player.Character, "pvp_tickets"), "current");
			}
			return 0;
		}

		// Takes the cost; false (and nothing taken) when the player has too little.
		public static bool Pay(PlayerState player, JsonObject cost, Actions actions)
		{
			int currency = JsonData.Int(cost, "currency");
			long amount = JsonData.Long(cost, "amount");
			if (amount <= 0)
			{
				return true;
			}
			if (Balance(player, currency) < amount)
			{
				return false;
			}
			Add(player, currency, -amount, actions);
			return true;
		}

		public static void Add(PlayerState player, int currency, long amount, Actions actions)
		{
			string key;
			if (sAccountKeys.TryGetValue(currency, out key))
			{
				player.Player[key] = JsonData.Long(player.Player, key) + amount;
				actions.Update("player", JsonData.Object("id", JsonData.Long(player.Player, "id"), key, JsonData.Long(player.Player, key)));
			}
			else if (currency == PvpTickets)
			{
				var tickets = JsonData.Obj(player.Character, "pvp_tickets");
				if (tickets == null)
				{
					tickets = JsonData.Object("current", 0);
					player.Character["pvp_tickets"] = tickets;
				}
				tickets["current"] = JsonData.Long(tickets, "current") + amount;
				actions.Update("character", JsonData.Object("id", JsonData.Long(player.Character, "id"), "pvp_tickets", tickets));
			}
		}

		// Gives one reward: a currency (type 3, by symbol or id) or an item (type 2, id = archetype id).
		public static void Grant(PlayerState player, JsonObject reward, Actions actions)
		{
			var type = JsonData.Str(reward, "type");
			long quantity = JsonData.Long(reward, "quantity");
			if (type == "3" || type == "currency")
			{
				int currency;
				if (!sSymbols.TryGetValue(JsonData.Str(reward, "symbol") ?? "", out currency))
				{
					currency = JsonData.Int(reward, "id");
				}
				Add(player, currency, quantity, actions);
			}
			else if (type == "2" || type == "item")
			{
				long archetype = JsonData.Long(reward, "id");
				var item = player.Store.Find("item", i => JsonData.Long(i, "archetype_id") == archetype);
				if (item == null)
				{
					item = JsonData.Object("archetype_id", archetype, "symbol", JsonData.Str(reward, "symbol"), "name", JsonData.Str(reward, "name"), "rarity", JsonData.Int(reward, "rarity"), "icon", JsonData.Obj(reward, "icon"), "quantity", 0);
					player.Store.Put("item", item);
				}
				item["quantity"] = JsonData.Long(item, "quantity") + quantity;
				var items = new JsonArray();
				items.Add(item.DeepClone());
				actions.Update("character", JsonData.Object("id", JsonData.Long(player.Character, "id"), "items", items));
			}
		}

		// eph rewards{loot:[...]}, as Rewards.EphemeralResponse reads it.
		public static JsonObject Loot(IEnumerable<JsonObject> rewards)
		{
			return JsonData.Object("loot", JsonData.Array(rewards));
		}
	}
}
