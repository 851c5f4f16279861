// Stand-in for the game server: crew management. Favorite, rank up, dismiss (into buy-back when the player's
// environment has it, frozen in the vault when immortal), buy back, crew-limit purchase, fusion (two of a crew, or one
// with honorable citations), experience training, reroll (crew of one rarity traded for one of the world's
// crew_reroll_pool) and the stasis vault's collections (the player's cryo_collection objects, counted from the
// immortals, owned or frozen: the server keeps a copy of each frozen crew member as a "frozen_crew" object).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class CrewArea : IArea
	{
		// how long a dismissed crew member waits in buy-back
		const double BuyBackSeconds = 7 * 24 * 3600;

		public void Register(GameServer server)
		{
			server.Router.Game("POST", "crew/set_favorite", SetFavorite);
			server.Router.Game("POST", "crew/rank_up", RankUp);
			server.Router.Game("POST", "crew/sell", Sell);
			server.Router.Game("POST", "crew/sell_many", SellMany);
			server.Router.Game("POST", "crew/buy_back", BuyBack);
			server.Router.Game("POST", "crew/purchase_crew_limit_increase", PurchaseCrewLimitIncrease);
			server.Router.Game("POST", "crew/fuse", Fuse);
			server.Router.Game("POST", "crew/fuse_with_honorable_citations", FuseWithHonorableCitations);
			server.Router.Game("POST", "item/use_crew_experience_training", UseExperienceTraining);
			server.Router.Game("POST", "crew_reroll/reroll_crew", Reroll);
			server.Router.Game("POST", "cryo_collections/calculate_collections", CalculateCollections);
			server.Router.Game("POST", "cryo_collections/get_collection_info", CollectionInfo);
			server.Router.Game("POST", "cryo_collections/claim_milestone", ClaimMilestone);
		}

		static bool Busy(JsonObject crew)
		{
			return JsonData.Int(crew, "active_status") != 0 || JsonData.Int(crew, "passive_status") != 0;
		}

		static bool InBuyBack(JsonObject crew)
		{
			return JsonData.Bool(crew, "in_buy_back_state");
		}

		static bool SlotsFull(JsonObject crew)
		{
			var equipment = JsonData.Arr(crew, "equipment");
			if (equipment == null || equipment.Count == 0)
			{
				return false;
			}
			foreach (var slot in equipment)
			{
				if (slot == null || slot.GetValue<double>() == 0)
				{
					return false;
				}
			}
			return true;
		}

		static bool Immortal(JsonObject crew)
		{
			return JsonData.Int(crew, "rarity") >= JsonData.Int(crew, "max_rarity") && JsonData.Int(crew, "level") >= JsonData.Int(crew, "max_level")
				&& JsonData.Int(crew, "equipment_rank") >= JsonData.Int(crew, "max_equipment_rank") && SlotsFull(crew);
		}

		// The honor a crew member is worth: its rarity times the Character's honor_reward_by_rarity for its maximum rarity.
		static long HonorOf(Holdings holdings, JsonObject crew)
		{
			var byRarity = JsonData.Arr(holdings.Character, "honor_reward_by_rarity");
			int index = JsonData.Int(crew, "max_rarity") - 1;
			if (byRarity == null || index < 0 || index >= byRarity.Count)
			{
				return 0;
			}
			return JsonData.Int(crew, "rarity") * (long)byRarity[index].GetValue<double>();
		}

		static Reply SetFavorite(Request request)
		{
			var holdings = new Holdings(request);
			var crew = holdings.Crew(request.Long("id"));
			if (crew == null)
			{
				return Holdings.Unknown("id", "crew member", request.Long("id"));
			}
			crew["favorite"] = request.Bool("favorite");
			return new Actions().Update("crew", JsonData.Object("id", JsonData.Long(crew, "id"), "favorite", JsonData.Bool(crew, "favorite"))).Reply();
		}

		// With every equipment slot filled, the crew member goes up one equipment rank and the slots empty.
		static Reply RankUp(Request request)
		{
			var holdings = new Holdings(request);
			var crew = holdings.Crew(request.Long("id"));
			if (crew == null)
			{
				return Holdings.Unknown("id", "crew member", request.Long("id"));
			}
			if (JsonData.Int(crew, "equipment_rank") >= JsonData.Int(crew, "max_equipment_rank"))
			{
				return Holdings.Refused("id", JsonData.Str(crew, "name") + " is at the maximum rank.");
			}
			if (!SlotsFull(crew))
			{
				return Holdings.Refused("id", JsonData.Str(crew, "name") + " needs all equipment slots filled to rank up.");
			}
			crew["equipment_rank"] = JsonData.Int(crew, "equipment_rank") + 1;
			var emptied = new JsonArray();
			foreach (var slot in JsonData.Arr(crew, "equipment"))
			{
				emptied.Add(0);
			}
			crew["equipment"] = emptied;
			holdings.CrewChanged(crew);
			return holdings.Reply();
		}

		static Reply Sell(Request request)
		{
			var holdings = new Holdings(request);
			var refusal = SellOne(holdings, request.Long("id"));
			return refusal ?? holdings.Reply();
		}

		static Reply SellMany(Request request)
		{
			var holdings = new Holdings(request);
			var ids = request.Longs("ids");
			if (ids.Count == 0)
			{
				return Holdings.Refused("ids", "No crew to dismiss.");
			}
			foreach (var id in ids)
			{
				var crew = holdings.Crew(id);
				if (crew == null)
				{
					return Holdings.Unknown("ids", "crew member", id);
				}
				if (Busy(crew) || JsonData.Bool(crew, "favorite") || InBuyBack(crew))
				{
					return Holdings.Refused("ids", JsonData.Str(crew, "name") + " cannot be dismissed now.");
				}
			}
			foreach (var id in ids)
			{
				SellOne(holdings, id);
			}
			return holdings.Reply();
		}

		// A dismissed crew member gives its honor and waits in buy-back (or is gone, where the environment has no
		// buy-back); an immortal one is frozen into the vault (stored_immortals) and gives nothing.
		static Reply SellOne(Holdings holdings, long id)
		{
			var crew = holdings.Crew(id);
			if (crew == null || InBuyBack(crew))
			{
				return Holdings.Unknown("id", "crew member", id);
			}
			if (Busy(crew))
			{
				return Holdings.Refused("id", JsonData.Str(crew, "name") + " is busy.");
			}
			if (JsonData.Bool(crew, "favorite"))
			{
				return Holdings.Refused("id", JsonData.Str(crew, "name") + " is a favorite.");
			}
			if (Immortal(crew))
			{
				var stored = JsonData.Arr(holdings.Character, "stored_immortals") ?? new JsonArray();
				long archetype = JsonData.Long(crew, "archetype_id");
				JsonObject entry = null;
				foreach (var node in stored)
				{
					if (JsonData.Long(node as JsonObject, "id") == archetype)
					{
						entry = (JsonObject)node;
					}
				}
				if (entry == null)
				{
					entry = JsonData.Object("id", archetype, "quantity", 0);
					stored.Add(entry);
				}
				entry["quantity"] = JsonData.Int(entry, "quantity") + 1;
				holdings.SetCharacter("stored_immortals", stored.DeepClone());
				// the server keeps what it froze (the client knows only the archetype), for the collections' count
				holdings.Store.Put("frozen_crew", (JsonObject)crew.DeepClone());
				holdings.CrewGone(crew);
				return null;
			}
			long honor = HonorOf(holdings, crew);
			holdings.Give(JsonData.Object("type", Holdings.CurrencyReward, "symbol", "honor", "name", "Honor", "quantity", honor));
			if (JsonData.Bool(JsonData.Obj(holdings.Account, "environment"), "buy_back_enabled"))
			{
				crew["in_buy_back_state"] = true;
				crew["expires_in"] = JsonData.Timer(holdings.Clock, BuyBackSeconds);
				holdings.CrewChanged(crew);
			}
			else
			{
				holdings.CrewGone(crew);
			}
			return null;
		}

		// A crew member in buy-back returns to the roster for the honor it was dismissed for, if the roster has room.
		static Reply BuyBack(Request request)
		{
			var holdings = new Holdings(request);
			var crew = holdings.Crew(request.Long("id"));
			if (crew == null || !InBuyBack(crew))
			{
				return Holdings.Unknown("id", "crew member in buy-back", request.Long("id"));
			}
			int inRoster = request.Player.Store.FindAll("crew", c => !InBuyBack(c)).Count;
			if (inRoster >= JsonData.Int(holdings.Character, "crew_limit"))
			{
				return Holdings.Refused("id", "There is no room for more crew.");
			}
			if (!holdings.Pay("honor", HonorOf(holdings, crew)))
			{
				return Reply.NotEnoughCurrency();
			}
			crew["in_buy_back_state"] = false;
			crew["expires_in"] = null;
			holdings.CrewChanged(crew);
			return holdings.Reply();
		}

		static Reply PurchaseCrewLimitIncrease(Request request)
		{
			var holdings = new Holdings(request);
			var character = holdings.Character;
			if (!JsonData.Bool(character, "can_purchase_crew_limit_increase"))
			{
				return Holdings.Refused("crew_limit", "The crew limit cannot be raised any further.");
			}
			if (!holdings.Pay(JsonData.Obj(character, "next_crew_limit_increase_cost")))
			{
				return Reply.NotEnoughCurrency();
			}
			holdings.SetCharacter("crew_limit", JsonData.Int(character, "crew_limit") + JsonData.Int(character, "crew_limit_increase_per_purchase"));
			holdings.SetCharacter("next_crew_limit_increase_cost", character["next_crew_limit_increase_cost"].DeepClone());
			return holdings.Reply();
		}

		// Two crew become one: the first keeps its id with the rarities added (up to its maximum) and the higher level;
		// the other is gone. Crew of different archetypes (a cross fuse) answer which one remains.
		static Reply Fuse(Request request)
		{
			var holdings = new Holdings(request);
			var crew = holdings.Crew(request.Long("id"));
			var other = holdings.Crew(request.Long("other_id"));
			if (crew == null || InBuyBack(crew))
			{
				return Holdings.Unknown("id", "crew member", request.Long("id"));
			}
			if (other == null || other == crew || InBuyBack(other))
			{
				return Holdings.Unknown("other_id", "crew member", request.Long("other_id"));
			}
			if (JsonData.Int(crew, "rarity") >= JsonData.Int(crew, "max_rarity"))
			{
				return Holdings.Refused("id", JsonData.Str(crew, "name") + " is at the maximum rarity.");
			}
			if (Busy(other) || JsonData.Bool(other, "favorite"))
			{
				return Holdings.Refused("other_id", JsonData.Str(other, "name") + " cannot be fused now.");
			}
			crew["rarity"] = Math.Min(JsonData.Int(crew, "rarity") + JsonData.Int(other, "rarity"), JsonData.Int(crew, "max_rarity"));
			crew["level"] = Math.Max(JsonData.Int(crew, "level"), JsonData.Int(other, "level"));
			holdings.CrewChanged(crew);
			holdings.CrewGone(other);
			var actions = holdings.Actions();
			if (JsonData.Long(crew, "archetype_id") != JsonData.Long(other, "archetype_id"))
			{
				actions.Ephemeral("cross_fuse_result", JsonData.Object("crew_id", JsonData.Long(crew, "id")));
			}
			return actions.Reply();
		}

		// One rarity up for the crew member's fuse_item_cost honorable citations of its maximum rarity.
		static Reply FuseWithHonorableCitations(Request request)
		{
			var holdings = new Holdings(request);
			var crew = holdings.Crew(request.Long("id"));
			if (crew == null || InBuyBack(crew))
			{
				return Holdings.Unknown("id", "crew member", request.Long("id"));
			}
			if (JsonData.Int(crew, "rarity") >= JsonData.Int(crew, "max_rarity"))
			{
				return Holdings.Refused("id", JsonData.Str(crew, "name") + " is at the maximum rarity.");
			}
			int cost = Math.Max(1, crew.ContainsKey("fuse_item_cost") ? JsonData.Int(crew, "fuse_item_cost") : 1);
			var citation = request.Player.Store.Find("item", i => JsonData.Int(i, "type") == 10 && JsonData.Int(i, "rarity") == JsonData.Int(crew, "max_rarity"));
			if (citation == null || JsonData.Long(citation, "quantity") < cost)
			{
				return Holdings.Refused("id", "Not enough honorable citations.");
			}
			holdings.ChangeQuantity(citation, -cost);
			crew["rarity"] = JsonData.Int(crew, "rarity") + 1;
			holdings.CrewChanged(crew);
			return holdings.Reply();
		}

		// The training item's crew_xp (its world item_archetype record) times the quantity, up to the crew's max_xp; past
		// the next level's xp the crew member levels up, as the crew level table says.
		static Reply UseExperienceTraining(Request request)
		{
			var holdings = new Holdings(request);
			var item = holdings.Item(request.Long("id"));
			var crew = holdings.Crew(request.Long("crew_id"));
			int quantity = Math.Max(1, request.Int("quantity", 1));
			if (item == null || JsonData.Int(item, "type") != 7)
			{
				return Holdings.Unknown("id", "training item", request.Long("id"));
			}
			if (crew == null || InBuyBack(crew))
			{
				return Holdings.Unknown("crew_id", "crew member", request.Long("crew_id"));
			}
			if (JsonData.Long(item, "quantity") < quantity)
			{
				return Holdings.Refused("quantity", "Not enough " + JsonData.Str(item, "name") + ".");
			}
			if (JsonData.Long(crew, "xp") >= JsonData.Long(crew, "max_xp"))
			{
				return Holdings.Refused("crew_id", JsonData.Str(crew, "name") + " cannot gain more experience.");
			}
			long gained = JsonData.Long(holdings.Archetype(JsonData.Long(item, "archetype_id")), "crew_xp") * quantity;
			crew["xp"] = Math.Min(JsonData.Long(crew, "xp") + gained, JsonData.Long(crew, "max_xp"));
			holdings.LevelUp(crew, "crew");
			holdings.ChangeQuantity(item, -quantity);
			holdings.CrewChanged(crew);
			return holdings.Reply();
		}

		// crew_ids (the Character's reroll description's crew_required of that rarity, idle, no favorites) go for one
		// new crew member of that rarity from the world's crew_reroll_pool: the first not among those given up (with
		// guarantee_owned, the first whose archetype the player still holds).
		static Reply Reroll(Request request)
		{
			var holdings = new Holdings(request);
			int rarity = request.Int("rarity");
			var ids = request.Longs("crew_ids");
			JsonObject description = null;
			foreach (var node in JsonData.Arr(holdings.Character, "reroll_descriptions") ?? new JsonArray())
			{
				if (JsonData.Int(node as JsonObject, "rarity") == rarity)
				{
					description = (JsonObject)node;
				}
			}
			if (description == null)
			{
				return Holdings.Refused("rarity", "Crew of rarity " + rarity + " cannot be rerolled.");
			}
			if (ids.Count != JsonData.Int(description, "crew_required"))
			{
				return Holdings.Refused("crew_ids", "A reroll takes " + JsonData.Int(description, "crew_required") + " crew.");
			}
			var given = new List<JsonObject>();
			foreach (var id in ids)
			{
				var crew = holdings.Crew(id);
				if (crew == null || InBuyBack(crew) || given.Contains(crew))
				{
					return Holdings.Unknown("crew_ids", "crew member", id);
				}
				if (JsonData.Int(crew, "max_rarity") != rarity || Busy(crew) || JsonData.Bool(crew, "favorite") || Immortal(crew))
				{
					return Holdings.Refused("crew_ids", JsonData.Str(crew, "name") + " cannot be rerolled.");
				}
				given.Add(crew);
			}
			bool guarantee = request.Bool("guarantee_owned");
			JsonObject chosen = null;
			foreach (var entry in request.Server.World.All("crew_reroll_pool"))
			{
				long archetype = JsonData.Long(entry, "archetype_id");
				if (JsonData.Int(entry, "max_rarity") != rarity || given.Exists(c => JsonData.Long(c, "archetype_id") == archetype))
				{
					continue;
				}
				bool owned = request.Player.Store.Find("crew", c => !given.Contains(c) && JsonData.Long(c, "archetype_id") == archetype) != null;
				if (!guarantee || owned)
				{
					chosen = entry;
					break;
				}
			}
			if (chosen == null)
			{
				return Holdings.Refused("rarity", "No crew of rarity " + rarity + " to reroll into.");
			}
			foreach (var crew in given)
			{
				holdings.CrewGone(crew);
			}
			var reward = (JsonObject)chosen.DeepClone();
			reward.Remove("id");
			reward["type"] = Holdings.CrewReward;
			reward["quantity"] = 1;
			holdings.Give(reward);
			return holdings.Reply();
		}

		// The player's collections (cryo_collection objects: milestones, the index of the one to claim) with their
		// progress counted again: the immortal crew (owned or frozen in the vault) whose traits or archetype they name.
		static Reply CalculateCollections(Request request)
		{
			var collections = request.Player.Store.All("cryo_collection");
			foreach (var collection in collections)
			{
				Refresh(request, collection);
			}
			return CollectionsReply(request, collections, new Actions());
		}

		static Reply CollectionInfo(Request request)
		{
			var collection = FindCollection(request, request.Int("type_id"));
			if (collection == null)
			{
				return Holdings.Unknown("type_id", "collection", request.Int("type_id"));
			}
			Refresh(request, collection);
			return CollectionsReply(request, new List<JsonObject> { collection }, new Actions());
		}

		// The reached milestone's rewards; the collection moves on to its next milestone ({goal: 0} after the last).
		static Reply ClaimMilestone(Request request)
		{
			var holdings = new Holdings(request);
			var collection = FindCollection(request, request.Int("type_id"));
			if (collection == null)
			{
				return Holdings.Unknown("type_id", "collection", request.Int("type_id"));
			}
			Refresh(request, collection);
			var milestone = JsonData.Obj(collection, "milestone");
			if (JsonData.Int(milestone, "goal") == 0 || JsonData.Int(collection, "progress") < JsonData.Int(milestone, "goal"))
			{
				return Holdings.Refused("type_id", "The milestone is not reached yet.");
			}
			holdings.GiveAll(JsonData.Arr(milestone, "rewards"));
			collection["claimable_milestone_index"] = JsonData.Int(collection, "claimable_milestone_index") + 1;
			Refresh(request, collection);
			// the next milestone replaces the one claimed (an update would merge their rewards by id): all collections go
			var actions = holdings.Actions();
			actions.Replace("character", JsonData.Object("id", JsonData.Long(request.Player.Character, "id"), "cryo_collections", JsonData.Array(request.Player.Store.All("cryo_collection"))));
			return actions.Reply();
		}

		static JsonObject FindCollection(Request request, int typeId)
		{
			return request.Player.Store.Find("cryo_collection", c => JsonData.Int(c, "type_id") == typeId);
		}

		static void Refresh(Request request, JsonObject collection)
		{
			var milestones = JsonData.Arr(collection, "milestones") ?? new JsonArray();
			int index = JsonData.Int(collection, "claimable_milestone_index");
			collection["progress"] = ImmortalsIn(request, collection);
			collection["milestone"] = index < milestones.Count ? milestones[index].DeepClone() : JsonData.Object("goal", 0, "rewards", new JsonArray());
		}

		static Reply CollectionsReply(Request request, List<JsonObject> collections, Actions actions)
		{
			actions.Update("character", JsonData.Object("id", JsonData.Long(request.Player.Character, "id"), "cryo_collections", JsonData.Array(collections)));
			return actions.Reply();
		}

		static int ImmortalsIn(Request request, JsonObject definition)
		{
			var traits = new List<string>();
			foreach (var trait in JsonData.Arr(definition, "traits") ?? new JsonArray())
			{
				traits.Add(trait.GetValue<string>());
			}
			var extra = new List<long>();
			foreach (var archetype in JsonData.Arr(definition, "extra_crew") ?? new JsonArray())
			{
				extra.Add((long)archetype.GetValue<double>());
			}
			var counted = new List<long>();
			foreach (var crew in request.Player.Store.All("crew"))
			{
				if (Immortal(crew) && !counted.Contains(JsonData.Long(crew, "archetype_id")) && InCollection(crew, traits, extra))
				{
					counted.Add(JsonData.Long(crew, "archetype_id"));
				}
			}
			foreach (var crew in request.Player.Store.All("frozen_crew"))
			{
				if (!counted.Contains(JsonData.Long(crew, "archetype_id")) && InCollection(crew, traits, extra))
				{
					counted.Add(JsonData.Long(crew, "archetype_id"));
				}
			}
			return counted.Count;
		}

		static bool InCollection(JsonObject crew, List<string> traits, List<long> extra)
		{
			if (extra.Contains(JsonData.Long(crew, "archetype_id")))
			{
				return true;
			}
			foreach (var key in new[] { "traits", "traits_hidden" })
			{
				foreach (var trait in JsonData.Arr(crew, key) ?? new JsonArray())
				{
					if (traits.Contains(trait.GetValue<string>()))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
