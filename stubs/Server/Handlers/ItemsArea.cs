// Stand-in for the game server: items. Archetypes (world item_archetype records, with their recipes), equipping a
// crew slot, crafting from a recipe (with build_all, the missing components first), the replicator (fuel valued by
// the config's replicator_config, a daily limit of Account.replicator_limit) and selling.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class ItemsArea : IArea
	{
		const int EquipmentType = 2;
		const int ComponentType = 3;

		public void Register(GameServer server)
		{
			server.Router.Game("GET", "item/archetypes", Archetypes);
			server.Router.Game("POST", "item/equip", Equip);
			server.Router.Game("POST", "item/craft", Craft);
			server.Router.Game("POST", "item/replicate", Replicate);
			server.Router.Game("POST", "item/sell", Sell);
		}

		// upd item_archetype_cache{archetypes}: the world's records of the ids asked for (those it knows).
		static Reply Archetypes(Request request)
		{
			var archetypes = new List<JsonObject>();
			foreach (var id in request.Longs("ids"))
			{
				var archetype = request.Server.World.Get("item_archetype", id);
				if (archetype != null)
				{
					archetypes.Add(archetype);
				}
			}
			return new Actions().Update("item_archetype_cache", JsonData.Object("id", 1, "archetypes", JsonData.Array(archetypes))).Reply();
		}

		// One item of the slot's archetype goes into an empty slot the crew member's level has reached.
		static Reply Equip(Request request)
		{
			var holdings = new Holdings(request);
			var crew = holdings.Crew(request.Long("crew_id"));
			var item = holdings.Item(request.Long("item_id"));
			int index = request.Int("index", -1);
			if (crew == null)
			{
				return Holdings.Unknown("crew_id", "crew member", request.Long("crew_id"));
			}
			if (item == null || JsonData.Long(item, "quantity") <= 0)
			{
				return Holdings.Unknown("item_id", "item", request.Long("item_id"));
			}
			var slots = JsonData.Arr(crew, "equipment_slots");
			var equipment = JsonData.Arr(crew, "equipment");
			if (slots == null || equipment == null || index < 0 || index >= slots.Count || index >= equipment.Count)
			{
				return Holdings.Refused("index", "There is no equipment slot " + index + ".");
			}
			var slot = slots[index] as JsonObject;
			if (JsonData.Long(slot, "archetype") != JsonData.Long(item, "archetype_id"))
			{
				return Holdings.Refused("item_id", JsonData.Str(item, "name") + " does not go into that slot.");
			}
			if (JsonData.Int(slot, "level") > JsonData.Int(crew, "level"))
			{
				return Holdings.Refused("index", "That slot opens at level " + JsonData.Int(slot, "level") + ".");
			}
			if (equipment[index] != null && equipment[index].GetValue<double>() != 0)
			{
				return Holdings.Refused("index", "That slot is already filled.");
			}
			equipment[index] = JsonData.Long(item, "archetype_id");
			holdings.ChangeQuantity(item, -1);
			holdings.CrewChanged(crew);
			return holdings.Reply();
		}

		// The recipe's components are used up, the craft cost (the config's cost by rarity, in credits) is paid, and
		// one of the archetype is added; with build_all, the components the player lacks are crafted first.
		static Reply Craft(Request request)
		{
			var holdings = new Holdings(request);
			long archetypeId = request.Long("archetype_id");
			var archetype = holdings.Archetype(archetypeId);
			if (archetype == null || JsonData.Obj(archetype, "recipe") == null)
			{
				return Holdings.Unknown("archetype_id", "recipe for archetype", archetypeId);
			}
			var config = request.Server.World.First("config");
			var planned = new Dictionary<long, long>();
			long cost = 0;
			string missing = Plan(request, config, archetypeId, 1, request.Bool("build_all"), planned, ref cost, 0);
			if (missing != null)
			{
				return Holdings.Refused("archetype_id", "Missing components: " + missing + ".");
			}
			if (!holdings.Pay("money", cost))
			{
				return Reply.NotEnoughCurrency();
			}
			foreach (var use in planned)
			{
				if (use.Value > 0)
				{
					holdings.TakeItems(use.Key, use.Value);
				}
			}
			holdings.GiveItems(archetypeId, 1);
			return holdings.Reply();
		}

		// What crafting count of an archetype uses from the inventory (planned: archetype -> count used so far), adding
		// the craft costs; returns the name of what is missing, or null.
		static string Plan(Request request, JsonObject config, long archetypeId, long count, bool buildAll, Dictionary<long, long> planned, ref long cost, int depth)
		{
			var archetype = request.Server.World.Get("item_archetype", archetypeId);
			var demands = JsonData.Arr(JsonData.Obj(archetype, "recipe"), "demands");
			if (demands == null || depth > 8)
			{
				return JsonData.Str(archetype, "name") ?? archetypeId.ToString();
			}
			cost += CraftCost(config, archetype) * count;
			var holdings = new Holdings(request);
			foreach (var node in demands)
			{
				var demand = node as JsonObject;
				long component = JsonData.Long(demand, "archetype_id");
				long needed = JsonData.Long(demand, "count") * count;
				long used;
				planned.TryGetValue(component, out used);
				long available = Math.Max(0, holdings.CountOf(component) - used);
				long fromInventory = Math.Min(available, needed);
				planned[component] = used + fromInventory;
				if (fromInventory < needed)
				{
					if (!buildAll)
					{
						return JsonData.Str(request.Server.World.Get("item_archetype", component), "name") ?? component.ToString();
					}
					var lacking = Plan(request, config, component, needed - fromInventory, true, planned, ref cost, depth + 1);
					if (lacking != null)
					{
						return lacking;
					}
				}
			}
			return null;
		}

		static long CraftCost(JsonObject config, JsonObject archetype)
		{
			var craft = JsonData.Obj(config, "craft_config");
			var table = JsonData.Arr(craft, JsonData.Int(archetype, "type") == ComponentType ? "cost_by_rarity_for_component" : "cost_by_rarity_for_equipment");
			int rarity = JsonData.Int(archetype, "rarity");
			return table != null && rarity >= 0 && rarity < table.Count ? (long)table[rarity].GetValue<double>() : 0;
		}

		// fuel[archetype_id]=quantity from the inventory, worth at least the target's fuel cost (the config's
		// replicator_config fuel_values and fuel_costs by item type and rarity), plus the currency cost by rarity, for
		// one of the target; one of the Account's replicator uses today.
		static Reply Replicate(Request request)
		{
			var holdings = new Holdings(request);
			var account = holdings.Account;
			long archetypeId = request.Long("archetype_id");
			var target = holdings.Archetype(archetypeId);
			if (target == null)
			{
				return Holdings.Unknown("archetype_id", "archetype", archetypeId);
			}
			if (JsonData.Int(account, "replicator_uses_today") >= JsonData.Int(account, "replicator_limit"))
			{
				return Holdings.Refused("archetype_id", "The replicator has been used as often as it may be today.");
			}
			var replicator = JsonData.Obj(request.Server.World.First("config"), "replicator_config");
			long needed = FuelEntry(JsonData.Arr(replicator, "fuel_costs"), JsonData.Int(target, "type"), JsonData.Int(target, "rarity"));
			if (needed <= 0)
			{
				return Holdings.Refused("archetype_id", JsonData.Str(target, "name") + " cannot be replicated.");
			}
			long value = 0;
			var fuel = request.Map("fuel");
			foreach (var entry in fuel)
			{
				long fuelArchetype;
				long quantity;
				if (!long.TryParse(entry.Key, out fuelArchetype) || !long.TryParse(entry.Value, out quantity) || quantity < 0)
				{
					return Holdings.Refused("fuel", "Unreadable fuel " + entry.Key + ".");
				}
				if (quantity == 0)
				{
					continue;
				}
				var item = holdings.ItemOf(fuelArchetype);
				if (item == null || holdings.CountOf(fuelArchetype) < quantity)
				{
					return Holdings.Refused("fuel", "Not enough of item " + fuelArchetype + " for fuel.");
				}
				long each = FuelEntry(JsonData.Arr(replicator, "fuel_values"), JsonData.Int(item, "type"), JsonData.Int(item, "rarity"));
				if (each <= 0)
				{
					return Holdings.Refused("fuel", JsonData.Str(item, "name") + " is no fuel.");
				}
				value += each * quantity;
			}
			if (value < needed)
			{
				return Holdings.Refused("fuel", "The fuel tank is not full.");
			}
			var currency = JsonData.Arr(replicator, "currency_cost_by_rarity");
			int rarity = JsonData.Int(target, "rarity");
			long price = currency != null && rarity >= 0 && rarity < currency.Count ? (long)currency[rarity].GetValue<double>() : 0;
			if (!holdings.Pay("money", price))
			{
				return Reply.NotEnoughCurrency();
			}
			foreach (var entry in fuel)
			{
				holdings.TakeItems(long.Parse(entry.Key), long.Parse(entry.Value));
			}
			holdings.SetAccount("replicator_uses_today", JsonData.Int(account, "replicator_uses_today") + 1);
			holdings.Give(JsonData.Object("type", Holdings.ItemReward, "id", archetypeId, "symbol", JsonData.Str(target, "symbol"),
				"name", JsonData.Str(target, "name"), "rarity", rarity, "item_type", JsonData.Int(target, "type"), "icon", target["icon"], "quantity", 1));
			return holdings.Reply();
		}

		static long FuelEntry(JsonArray table, int type, int rarity)
		{
			foreach (var node in table ?? new JsonArray())
			{
				var entry = node as JsonObject;
				if (JsonData.Int(entry, "type") == type && JsonData.Int(entry, "rarity") == rarity)
				{
					return JsonData.Long(entry, "value");
				}
			}
			return 0;
		}

		// The quantity leaves the inventory.
		static Reply Sell(Request request)
		{
			var holdings = new Holdings(request);
			var item = holdings.Item(request.Long("id"));
			long quantity = request.Long("quantity", 1);
			if (item == null)
			{
				return Holdings.Unknown("id", "item", request.Long("id"));
			}
			if (quantity <= 0 || quantity > JsonData.Long(item, "quantity"))
			{
				return Holdings.Refused("quantity", "There are not that many " + JsonData.Str(item, "name") + ".");
			}
			holdings.ChangeQuantity(item, -quantity);
			return holdings.Reply();
		}
	}
}
