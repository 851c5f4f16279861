// Stand-in for the game server: shuttle missions. Shuttles sit in the player's shuttle adventures (type
// shuttle_adventure, "shuttles"); state 0 open, 1 in process, 2 completed. Starting one puts its crew on it for the
// adventure's completes_in_seconds (with a crew member borrowed from a squadron mate where a shuttle event lets it);
// completing it frees the crew and, on success, hands out its rewards.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class ShuttlesArea : IArea
	{
		const int Open = 0;
		const int InProcess = 1;
		const int Completed = 2;
		const int OnShuttle = 1;

		public void Register(GameServer server)
		{
			server.Router.Game("POST", "shuttle/start", Start);
			server.Router.Game("POST", "shuttle/complete", Complete);
			server.Router.Game("POST", "shuttle/speedup", Speedup);
			server.Router.Game("POST", "shuttle/speedup_with_ad", SpeedupWithAd);
			server.Router.Game("GET", "shuttle/rental_cost", RentalCost);
			server.Router.Game("GET", "shuttle/validate_allowed_shuttle", ValidateAllowedShuttle);
			server.Router.Game("POST", "shuttle/purchase_shuttle_bay", PurchaseShuttleBay);
			server.Router.Game("POST", "shuttle/redeem_token", RedeemToken);
		}

		static JsonObject FindShuttle(PlayerState player, long id, out JsonObject adventure)
		{
			foreach (var candidate in player.Store.All("shuttle_adventure"))
			{
				foreach (var node in JsonData.Arr(candidate, "shuttles") ?? new JsonArray())
				{
					var shuttle = node as JsonObject;
					if (shuttle != null && JsonData.Long(shuttle, "id") == id)
					{
						adventure = candidate;
						return shuttle;
					}
				}
			}
			adventure = null;
			return null;
		}

		static int CountInProcess(PlayerState player, bool rental)
		{
			int count = 0;
			foreach (var adventure in player.Store.All("shuttle_adventure"))
			{
				foreach (var node in JsonData.Arr(adventure, "shuttles") ?? new JsonArray())
				{
					var shuttle = (JsonObject)node;
					if (JsonData.Int(shuttle, "state") == InProcess && JsonData.Bool(shuttle, "is_rental") == rental)
					{
						count++;
					}
				}
			}
			return count;
		}

		// The adventure with the shuttle (which adds a new one to its list), then the shuttle as an update of its own.
		static Actions ShuttleUpdates(Actions actions, JsonObject adventure, JsonObject shuttle)
		{
			actions.Update("shuttle_adventure", JsonData.Object("id", JsonData.Long(adventure, "id"), "shuttles", JsonData.Array(new[] { shuttle })));
			actions.Update("shuttle", shuttle);
			return actions;
		}

		static JsonObject RentalRecord(PlayerState player)
		{
			return player.Store.First("shuttle_rental");
		}

		// Puts the crew on the shuttle (each slot's crew, owned and idle), taking a bay (or, for a rental, a rental token or
		// the rental cost) and the consumable item given.
		static Reply Start(Request request)
		{
			var player = request.Player;
			long id = request.Long("shuttle_id");
			JsonObject adventure;
			var shuttle = FindShuttle(player, id, out adventure);
			if (shuttle == null)
			{
				return Reply.Error(404, "shuttle_id", "There is no shuttle " + id + ".");
			}
			if (JsonData.Int(shuttle, "state") != Open)
			{
				return Reply.Error(400, "shuttle_id", "This shuttle is not open.");
			}
			var slots = JsonData.Arr(shuttle, "slots") ?? new JsonArray();
			var ids = request.Longs("crew_ids");
			ids.RemoveAll(i => i == 0);
			var sent = new List<long>(ids);
			var borrowed = EventsArea.Borrowed(request, JsonData.Long(adventure, "faction_id"), ids);
			Reply refusal;
			var crew = CrewDuty.Idle(player, ids, out refusal);
			if (crew == null)
			{
				return refusal;
			}
			if (crew.Count + borrowed.Count == 0 || crew.Count + borrowed.Count > slots.Count)
			{
				return Reply.Error(400, "crew_ids", "Send one crew member for each slot of the shuttle.");
			}
			bool rental = request.Bool("rental");
			var holdings = new Holdings(request);
			if (rental)
			{
				if (!holdings.Pay("shuttle_rental_tokens", 1) && !holdings.Pay(RentalCost(player)))
				{
					return Reply.NotEnoughCurrency();
				}
			}
			else if (CountInProcess(player, false) >= JsonData.Int(player.Character, "shuttle_bays"))
			{
				return Reply.Error(400, "shuttle_bays", "Every shuttle bay is in use.");
			}
			JsonObject usedItem = null;
			long itemId = request.Long("item_id");
			if (itemId != 0)
			{
				usedItem = player.Store.Get("item", itemId);
				if (usedItem == null || JsonData.Long(usedItem, "quantity") < 1)
				{
					return Reply.Error(400, "item_id", "There is no item " + itemId + ".");
				}
				usedItem["quantity"] = JsonData.Long(usedItem, "quantity") - 1;
			}
			shuttle["state"] = InProcess;
			shuttle["is_rental"] = rental;
			shuttle["expires_in"] = JsonData.Timer(request.Clock, Math.Max(1, JsonData.Double(adventure, "completes_in_seconds")));
			shuttle["displayed_percent_success"] = request.Get("displayed_percent_success", "");
			var crewIds = new JsonArray();
			foreach (var member in crew)
			{
				crewIds.Add(JsonData.Long(member, "id"));
			}
			var borrows = JsonData.Arr(player.Character, "crew_borrows") ?? new JsonArray();
			foreach (var member in borrowed)
			{
				crewIds.Add(JsonData.Long(member, "id"));
				member["active_status"] = OnShuttle;
				member["active_id"] = id;
				member["active_index"] = sent.IndexOf(JsonData.Long(member, "id"));
				borrows.Add(member);
			}
			player.Character["crew_borrows"] = borrows;
			shuttle["crew_ids"] = crewIds;
			var actions = holdings.AddTo(new Actions());
			ActivitiesArea.Progress(request, "shuttle_adventure", actions);
			foreach (var member in crew)
			{
				CrewDuty.Set(actions, member, OnShuttle, id, sent.IndexOf(JsonData.Long(member, "id")));
			}
			if (borrowed.Count > 0)
			{
				actions.Update("character", JsonData.Object("id", JsonData.Long(player.Character, "id"), "crew_borrows", borrows));
			}
			if (usedItem != null)
			{
				actions.Update("character", JsonData.Object("id", JsonData.Long(player.Character, "id"), "items", JsonData.Array(new[] { usedItem })));
			}
			return ShuttleUpdates(actions, adventure, shuttle).Reply();
		}

		static JsonObject RentalCost(PlayerState player)
		{
			var record = RentalRecord(player);
			return record == null ? null : JsonData.Object("currency", JsonData.Int(record, "currency"), "amount", JsonData.Int(record, "amount"));
		}

		// The mission's outcome: the success chance the player was shown ("85%"), against a roll fixed by the shuttle.
		static bool Succeeds(JsonObject shuttle)
		{
			var shown = (JsonData.Str(shuttle, "displayed_percent_success") ?? "").Trim().TrimEnd('%');
			double percent;
			if (!double.TryParse(shown, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out percent))
			{
				percent = 50;
			}
			return new Random((int)JsonData.Long(shuttle, "id")).Next(100) < percent;
		}

		// Frees the crew, hands out the rewards on success, and opens the shuttle again for its next mission.
		static Reply Finish(Request request, JsonObject adventure, JsonObject shuttle, Holdings holdings)
		{
			var player = request.Player;
			bool success = Succeeds(shuttle);
			var actions = new Actions();
			var crewIds = JsonData.Arr(shuttle, "crew_ids") ?? new JsonArray();
			var borrows = JsonData.Arr(player.Character, "crew_borrows");
			foreach (var node in crewIds)
			{
				var member = player.Store.Get("crew", node.GetValue<long>());
				if (member != null)
				{
					CrewDuty.Free(actions, member);
				}
				// a borrowed crew member goes back to its squadron mate
				for (int i = borrows == null ? 0 : borrows.Count - 1; i >= 0; i--)
				{
					if (JsonData.Long((JsonObject)borrows[i], "id") == node.GetValue<long>())
					{
						borrows.RemoveAt(i);
						actions.DeletePart("character", JsonData.Object("id", JsonData.Long(player.Character, "id"), "crew_borrows", new JsonArray(JsonData.Object("id", node.GetValue<long>()))));
					}
				}
			}
			var gameEvent = success ? EventsArea.RunningEvent(request, "shuttles") : null;
			foreach (var node in success ? JsonData.Arr(shuttle, "rewards") ?? new JsonArray() : new JsonArray())
			{
				var reward = (JsonObject)node;
				if (JsonData.Int(reward, "type") != EventsArea.EventPoints)
				{
					holdings.Give(reward);
				}
				else if (gameEvent != null)
				{
					// victory points count while the shuttle event runs
					EventsArea.AddVictoryPoints(request, gameEvent, -1, JsonData.Long(reward, "quantity"));
					holdings.Loot.Add(reward.DeepClone());
				}
			}
			Reopen(request, shuttle);
			holdings.AddTo(actions);
			if (gameEvent != null)
			{
				EventsArea.EventUpdate(actions, request, gameEvent);
			}
			ShuttleUpdates(actions, adventure, shuttle);
			holdings.AddLoot(actions);
			var message = success ? "The away team of " + JsonData.Str(shuttle, "name") + " succeeded." : "The away team of " + JsonData.Str(shuttle, "name") + " failed.";
			actions.Ephemeral("shuttle_results", JsonData.Object("success", success, "message", message, "crew", crewIds.DeepClone()));
			return actions.Reply();
		}

		// The shuttle is open for its next mission, a day from now.
		static void Reopen(Request request, JsonObject shuttle)
		{
			shuttle["state"] = Open;
			shuttle["is_rental"] = false;
			shuttle["expires_in"] = JsonData.Timer(request.Clock, 86400);
			shuttle.Remove("crew_ids");
			shuttle.Remove("displayed_percent_success");
		}

		// The call goes on with the shuttle shuttle_id (and its adventure) when it is on a mission or back from one.
		static Reply OnMission(Request request, Func<JsonObject, JsonObject, Reply> then)
		{
			long id = request.Long("shuttle_id");
			JsonObject adventure;
			var shuttle = FindShuttle(request.Player, id, out adventure);
			if (shuttle == null)
			{
				return Reply.Error(404, "shuttle_id", "There is no shuttle " + id + ".");
			}
			if (JsonData.Int(shuttle, "state") != InProcess && JsonData.Int(shuttle, "state") != Completed)
			{
				return Reply.Error(400, "shuttle_id", "This shuttle is not on a mission.");
			}
			return then(adventure, shuttle);
		}

		static Reply Complete(Request request)
		{
			return OnMission(request, (adventure, shuttle) =>
			{
				if (JsonData.Int(shuttle, "state") == InProcess && JsonData.SecondsLeft(shuttle, "expires_in", request.Clock) > 0)
				{
					return Reply.Error(400, "shuttle_id", "This shuttle is not back yet.");
				}
				return Finish(request, adventure, shuttle, new Holdings(request));
			});
		}

		// The cost of the time left, from the server config's shuttle_adventures prices (per minute, at least the minimum).
		public static int SpeedupCost(GameServer server, double seconds)
		{
			if (seconds <= 0)
			{
				return 0;
			}
			var config = JsonData.Obj(server.World.First("config"), "shuttle_adventures");
			int cost = (int)Math.Ceiling(Math.Ceiling(seconds / 60) * JsonData.Double(config, "speedup_cost_per_minute"));
			return Math.Max(JsonData.Int(config, "speedup_minimum_cost"), cost);
		}

		static Reply Speedup(Request request)
		{
			return OnMission(request, (adventure, shuttle) =>
			{
				var holdings = new Holdings(request);
				int cost = SpeedupCost(request.Server, JsonData.SecondsLeft(shuttle, "expires_in", request.Clock));
				if (!holdings.Pay("premium_purchasable", cost))
				{
					return Reply.NotEnoughCurrency();
				}
				return Finish(request, adventure, shuttle, holdings);
			});
		}

		// After a watched ad: the shuttle is back at once.
		static Reply SpeedupWithAd(Request request)
		{
			return OnMission(request, (adventure, shuttle) => VideoAdViews.Refusal(request, "stt_rewarded_shuttle") ?? Finish(request, adventure, shuttle, new Holdings(request)));
		}

		static Reply RentalCost(Request request)
		{
			var cost = RentalCost(request.Player);
			if (cost == null)
			{
				return Reply.System(404, "Rental shuttles are not offered.");
			}
			return new Actions().Ephemeral("rental_cost", cost).Reply();
		}

		// Allowed while fewer rentals are out than the rental record's max_in_progress.
		static Reply ValidateAllowedShuttle(Request request)
		{
			var record = RentalRecord(request.Player);
			int inProgress = CountInProcess(request.Player, true);
			if (record == null || inProgress >= JsonData.Int(record, "max_in_progress"))
			{
				return Reply.Error(400, "rentals_in_progress", "No more rental shuttles can be sent now.");
			}
			return new Actions().Ephemeral("allowed", true).Reply();
		}

		static Reply PurchaseShuttleBay(Request request)
		{
			var character = request.Player.Character;
			if (!JsonData.Bool(character, "can_purchase_shuttle_bay"))
			{
				return Reply.Error(400, "shuttle_bays", "No more shuttle bays can be bought.");
			}
			var holdings = new Holdings(request);
			if (!holdings.Pay(JsonData.Obj(character, "next_shuttle_bay_cost")))
			{
				return Reply.NotEnoughCurrency();
			}
			character["shuttle_bays"] = JsonData.Int(character, "shuttle_bays") + 1;
			// the next bay costs what the config's schedule asks for it; none listed: no more bays
			var next = NextBayCost(request.Server, JsonData.Int(character, "shuttle_bays") + 1);
			if (next != null)
			{
				character["next_shuttle_bay_cost"] = next.DeepClone();
			}
			character["can_purchase_shuttle_bay"] = next != null;
			var actions = holdings.AddTo(new Actions());
			actions.Update("character", JsonData.Object("id", JsonData.Long(character, "id"),
				"shuttle_bays", JsonData.Int(character, "shuttle_bays"),
				"next_shuttle_bay_cost", JsonData.Obj(character, "next_shuttle_bay_cost"),
				"can_purchase_shuttle_bay", JsonData.Bool(character, "can_purchase_shuttle_bay")));
			return actions.Reply();
		}

		static JsonObject NextBayCost(GameServer server, int bays)
		{
			var config = JsonData.Obj(server.World.First("config"), "shuttle_adventures");
			foreach (var node in JsonData.Arr(config, "shuttle_bay_costs") ?? new JsonArray())
			{
				if (JsonData.Int((JsonObject)node, "bays") == bays)
				{
					return JsonData.Obj((JsonObject)node, "cost");
				}
			}
			return null;
		}

		// Uses one faction token (an item): the adventure of that token offers a new open shuttle, like its first one.
		static Reply RedeemToken(Request request)
		{
			var player = request.Player;
			long itemId = request.Long("id");
			var item = player.Store.Get("item", itemId);
			if (item == null || JsonData.Long(item, "quantity") < 1)
			{
				return Reply.Error(404, "id", "There is no token " + itemId + ".");
			}
			long archetype = JsonData.Long(item, "archetype_id");
			var adventure = player.Store.Find("shuttle_adventure", a => JsonData.Long(a, "token_archetype_id") == archetype);
			var shuttles = JsonData.Arr(adventure, "shuttles");
			if (adventure == null || shuttles == null || shuttles.Count == 0)
			{
				return Reply.Error(400, "id", "This item opens no shuttle mission.");
			}
			long newId = 0;
			foreach (var other in player.Store.All("shuttle_adventure"))
			{
				foreach (var node in JsonData.Arr(other, "shuttles") ?? new JsonArray())
				{
					newId = Math.Max(newId, JsonData.Long((JsonObject)node, "id"));
				}
			}
			var shuttle = (JsonObject)shuttles[0].DeepClone();
			shuttle["id"] = newId + 1;
			Reopen(request, shuttle);
			shuttles.Add(shuttle);
			item["quantity"] = JsonData.Long(item, "quantity") - 1;
			var actions = new Actions();
			actions.Update("character", JsonData.Object("id", JsonData.Long(player.Character, "id"), "items", JsonData.Array(new[] { item })));
			ShuttleUpdates(actions, adventure, shuttle);
			actions.Ephemeral("shuttle", JsonData.Object("shuttle_id", JsonData.Long(shuttle, "id")));
			return actions.Reply();
		}
	}
}
