// Stand-in for the game server: the admin paths that the cheat console and the admin buttons call (admin/*, sent as
// GET). Items and crew are given by archetype: the world's "item_archetype" (by id or symbol) and "crew_archetype"
// objects, or the player's own of that symbol or archetype id.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class AdminArea : IArea
	{
		// give_currency's names -> the Account's fields
		static readonly Dictionary<string, string> sCurrencies = new Dictionary<string, string>
		{
			{ "nonpremium", "money" },
			{ "premium_earnable", "premium_earnable" },
			{ "premium_purchasable", "premium_purchasable" },
			{ "honor", "honor" },
			{ "shuttle_rental_tokens", "shuttle_rental_tokens" }
		};

		static readonly HashSet<string> sRequestParams = new HashSet<string> { "client_api", "access_token", "serial" };

		public void Register(GameServer server)
		{
			server.Router.Game("*", "admin/give_currency", GiveCurrency);
			server.Router.Game("*", "admin/give_item", GiveItem);
			server.Router.Game("*", "admin/give_crew", GiveCrew);
			server.Router.Game("*", "admin/immortalize_owned_crew", ImmortalizeOwnedCrew);
			server.Router.Game("*", "admin/force_dirty_collections", ForceDirtyCollections);
			server.Router.Game("*", "admin/calculate_shuttle_speedup_cost", CalculateShuttleSpeedupCost);
			server.Router.Game("*", "admin/reset_video_ads", ResetVideoAds);
			server.Router.Game("*", "admin/give_character_xp", GiveCharacterXp);
		}

		// The Character's experience grows by xp.
		static Reply GiveCharacterXp(Request request)
		{
			var character = request.Player.Character;
			character["xp"] = JsonData.Long(character, "xp") + request.Long("xp");
			return new Actions().Update("character", JsonData.Object("id", JsonData.Long(character, "id"), "xp", JsonData.Long(character, "xp"))).Reply();
		}

		// <currency>=<amount>, one or more: upd player with the new balances; a balance may not go below 0.
		static Reply GiveCurrency(Request request)
		{
			var player = request.Player.Player;
			var change = new JsonObject();
			foreach (var name in request.Names)
			{
				if (sRequestParams.Contains(name))
				{
					continue;
				}
				string field;
				if (!sCurrencies.TryGetValue(name, out field))
				{
					return Reply.Error(400, name, "Unknown currency '" + name + "'.");
				}
				long amount;
				if (!long.TryParse(request.Get(name), out amount))
				{
					return Reply.Error(400, name, "The amount must be a whole number.");
				}
				long balance = JsonData.Long(player, field) + amount;
				if (balance < 0)
				{
					return Reply.NotEnoughCurrency();
				}
				change[field] = balance;
			}
			if (change.Count == 0)
			{
				return Reply.Error(400, "currency", "Name a currency and an amount.");
			}
			JsonData.Merge(player, change);
			change["id"] = JsonData.Long(player, "id");
			return new Actions().Update("player", change).Reply();
		}

		// archetype (symbol) [quantity] or archetype_id: an item adds to the player's stack (or starts one), a crew
		// archetype joins the roster as a new crew member, quantity times.
		static Reply GiveItem(Request request)
		{
			var symbol = request.Get("archetype");
			long archetypeId = request.Long("archetype_id");
			int quantity = request.Int("quantity", 1);
			if (string.IsNullOrEmpty(symbol) && archetypeId == 0)
			{
				return Reply.Error(400, "archetype", "Name an archetype.");
			}
			if (quantity < 1)
			{
				return Reply.Error(400, "quantity", "The quantity must be at least 1.");
			}
			Predicate<JsonObject> match = o => (!string.IsNullOrEmpty(symbol) && JsonData.Str(o, "symbol") == symbol)
				|| (archetypeId != 0 && JsonData.Long(o, "archetype_id") == archetypeId);
			var store = request.Player.Store;
			var item = store.Find("item", match);
			var itemArchetype = request.Server.World.Find("item_archetype", o => match(o) || (archetypeId != 0 && JsonData.Long(o, "id") == archetypeId));
			if (item != null || itemArchetype != null)
			{
				var holdings = new Holdings(request);
				holdings.GiveItems(item != null ? JsonData.Long(item, "archetype_id") : JsonData.Long(itemArchetype, "id"), quantity);
				return holdings.Reply();
			}
			var crewArchetype = store.Find("crew", match) ?? request.Server.World.Find("crew_archetype", match);
			if (crewArchetype != null)
			{
				return AddCrew(request, crewArchetype, quantity, 1, 1);
			}
			return Reply.Error(404, "archetype", "There is no archetype '" + (symbol ?? archetypeId.ToString()) + "'.");
		}

		// archetype (symbol), level, rarity: one new crew member.
		static Reply GiveCrew(Request request)
		{
			var symbol = request.Get("archetype");
			Predicate<JsonObject> match = o => JsonData.Str(o, "symbol") == symbol;
			var archetype = request.Player.Store.Find("crew", match) ?? request.Server.World.Find("crew_archetype", match);
			if (archetype == null)
			{
				return Reply.Error(404, "archetype", "There is no crew archetype '" + symbol + "'.");
			}
			return AddCrew(request, archetype, 1, Math.Max(1, request.Int("level", 1)), Math.Max(1, request.Int("rarity", 1)));
		}

		// New crew as an archetype starts: the level and rarity given (within its maximum), no experience, no equipment.
		static Reply AddCrew(Request request, JsonObject archetype, int count, int level, int rarity)
		{
			var character = request.Player.Character;
			var added = new JsonArray();
			for (int i = 0; i < count; i++)
			{
				var crew = (JsonObject)archetype.DeepClone();
				crew.Remove("id");
				crew["level"] = (long)Math.Min(level, Math.Max(1, JsonData.Int(archetype, "max_level")));
				crew["rarity"] = (long)Math.Min(rarity, Math.Max(1, JsonData.Int(archetype, "max_rarity")));
				crew["xp"] = 0L;
				crew["equipment_rank"] = 0L;
				crew["favorite"] = false;
				crew["active_status"] = 0L;
				crew["passive_status"] = 0L;
				crew["equipment"] = JsonData.Parse("[0,0,0,0]");
				var slots = JsonData.Arr(crew, "equipment_slots");
				if (slots != null)
				{
					foreach (var slot in slots)
					{
						var obj = slot as JsonObject;
						if (obj != null)
						{
							obj["archetype"] = 0L;
						}
					}
				}
				request.Player.Store.Put("crew", crew);
				added.Add(crew.DeepClone());
			}
			return new Actions().Update("character", JsonData.Object("id", JsonData.Long(character, "id"), "crew", added)).Reply();
		}

		// archetype_id: each owned crew of that archetype at its maximum level, rarity and equipment rank, every slot filled.
		static Reply ImmortalizeOwnedCrew(Request request)
		{
			long archetypeId = request.Long("archetype_id");
			var owned = request.Player.Store.FindAll("crew", c => JsonData.Long(c, "archetype_id") == archetypeId);
			if (owned.Count == 0)
			{
				return Reply.Error(404, "archetype_id", "No crew of archetype " + archetypeId + " is owned.");
			}
			var actions = new Actions();
			foreach (var crew in owned)
			{
				crew["level"] = JsonData.Long(crew, "max_level");
				crew["rarity"] = JsonData.Long(crew, "max_rarity");
				crew["equipment_rank"] = JsonData.Long(crew, "max_equipment_rank");
				if (crew.ContainsKey("max_xp"))
				{
					crew["xp"] = JsonData.Long(crew, "max_xp");
				}
				var equipment = JsonData.Arr(crew, "equipment");
				if (equipment != null)
				{
					// an empty slot gets the slot's item (its archetype), as equipping it would
					var slots = JsonData.Arr(crew, "equipment_slots");
					var filled = new string[equipment.Count];
					for (int i = 0; i < filled.Length; i++)
					{
						var value = equipment[i] as JsonValue;
						long held = value == null ? 0 : (long)JsonData.Double(JsonData.Object("v", value), "v");
						long slotItem = slots != null && i < slots.Count ? JsonData.Long(slots[i] as JsonObject, "archetype") : 0;
						filled[i] = (held != 0 ? held : (slotItem != 0 ? slotItem : 1)).ToString();
					}
					crew["equipment"] = JsonData.Parse("[" + string.Join(",", filled) + "]");
				}
				actions.Update("crew", crew);
			}
			return actions.Reply();
		}

		// The collections as they stand, sent again: upd character.cryo_collections.
		static Reply ForceDirtyCollections(Request request)
		{
			var collections = request.Player.Store.All("cryo_collection");
			return new Actions().Update("character", JsonData.Object("id", JsonData.Long(request.Player.Character, "id"), "cryo_collections", JsonData.Array(collections))).Reply();
		}

		// seconds, version: eph cost, from the config's shuttle speed-up prices (1: by the minute started, 2: by the hour).
		static Reply CalculateShuttleSpeedupCost(Request request)
		{
			var version = request.Get("version");
			if (version != "1" && version != "2")
			{
				return Reply.Error(400, "version", "The version is 1 or 2.");
			}
			double seconds = request.Double("seconds");
			var config = JsonData.Obj(request.Server.World.First("config"), "shuttle_adventures");
			long cost = 0;
			if (seconds > 0)
			{
				cost = version == "2"
					? (long)Math.Ceiling(Math.Ceiling(seconds / 3600) * JsonData.Double(config, "speedup_cost_per_hour"))
					: (long)Math.Ceiling(Math.Ceiling(seconds / 60) * JsonData.Double(config, "speedup_cost_per_minute"));
				cost = Math.Max(JsonData.Long(config, "speedup_minimum_cost"), cost);
			}
			return new Actions().Ephemeral("cost", cost).Reply();
		}

		// The player's video-ad views are forgotten (each campaign may be offered again at once).
		static Reply ResetVideoAds(Request request)
		{
			request.Player.Player["video_ad_views"] = new JsonObject();
			return Reply.Json(new JsonArray());
		}
	}
}
