// Stand-in for the game server: events (type event, the Character's "events", found by instance_id), one after another
// on the server's clock, each sent with its status: victory points, threshold and rank rewards, the leaderboards (the
// event's own board of public players, with the player placed by score), the resolution once it has ended, what its
// content type offers: skirmish runs and battles for intel, expeditions, gather pools; and the crew a squadron shares.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class EventsArea : IArea
	{
		// Reward.Type.Event: victory points of the event
		public const int EventPoints = 11;
		const int StatusOver = 0;
		const int StatusComing = 1;
		const int StatusRunning = 2;
		const int StatusToClaim = 3;
		// ShipBattle.BattleType.Skirmish; the battle log's actor 0 (the player) and its entry types Hit, HullRegen, RepairHull
		const int SkirmishBattle = 3;
		const int LogHit = 1;
		const int LogHullRegen = 5;
		const int LogRepairHull = 6;

		public void Register(GameServer server)
		{
			server.Router.Game("GET", "event/refresh", Refresh);
			server.Router.Game("GET", "event/refresh_current_phase", RefreshCurrentPhase);
			server.Router.Game("GET", "event/refresh_victory_points", RefreshVictoryPoints);
			server.Router.Game("GET", "event/leaderboard", Leaderboard);
			server.Router.Game("GET", "event/squadron_leaderboard", SquadronLeaderboard);
			server.Router.Game("POST", "event/claim_threshold_rewards", ClaimThresholdRewards);
			server.Router.Game("POST", "event/claim_rank_rewards", ClaimRankRewards);
			server.Router.Game("POST", "event/prepare_for_resolution", PrepareForResolution);
			server.Router.Game("POST", "event/start_expedition", StartExpedition);
			server.Router.Game("POST", "event/speedup_expedition_attempt", SpeedupExpeditionAttempt);
			server.Router.Game("POST", "event/skirmish_difficulty", SkirmishDifficulty);
			server.Router.Game("POST", "event/skirmish_claim_loot", SkirmishClaimLoot);
			server.Router.Game("POST", "event/skirmish_reroll_loot", SkirmishRerollLoot);
			server.Router.Game("POST", "event/skirmish_hull_repair", SkirmishHullRepair);
			server.Router.Game("POST", "event/reset_skirmish_progression", ResetSkirmishProgression);
			server.Router.Game("POST", "ship_battle/start_for_event", StartForEvent);
			server.Router.Game("POST", "ship_battle/start_for_event_cheat", StartForEvent);
			server.Router.Game("*", "admin/give_intel", GiveIntel);
			server.Router.Game("GET", "gather/refresh", GatherRefresh);
			server.Router.Game("POST", "gather/complete", GatherComplete);
			server.Router.Game("POST", "crew/share", CrewShare);
			server.Router.Game("GET", "crew/borrowable_crew", BorrowableCrew);
			server.Router.Game("*", "admin/start_event_now", StartEventNow);
			server.Router.Game("*", "admin/end_event_now", EndEventNow);
			server.Router.Game("*", "admin/give_event_victory_points", GiveEventVictoryPoints);
		}

		static JsonObject FindEvent(Request request, out Reply refusal)
		{
			long instance = request.Long("instance_id");
			var found = request.Player.Store.Find("event", e => JsonData.Long(e, "instance_id") == instance);
			refusal = found == null ? Reply.Error(404, "instance_id", "There is no event " + instance + ".") : null;
			return found;
		}

		static bool HasEnded(Request request, JsonObject gameEvent)
		{
			return JsonData.SecondsLeft(gameEvent, "seconds_to_end", request.Clock) <= 0;
		}

		// The event instance_id once it has ended; null and the refusal otherwise.
		static JsonObject EndedEvent(Request request, out Reply refusal)
		{
			var gameEvent = FindEvent(request, out refusal);
			if (gameEvent != null && !HasEnded(request, gameEvent))
			{
				refusal = Reply.Error(400, "instance_id", "The event has not ended yet.");
				return null;
			}
			return gameEvent;
		}

		// The threshold fields the client shows, from the victory points and the points claimed up to.
		public static void UpdateThresholds(JsonObject gameEvent)
		{
			long points = JsonData.Long(gameEvent, "victory_points");
			long claimed = JsonData.Long(gameEvent, "claimed_threshold_reward_points");
			long last = 0;
			long next = -1;
			var nextRewards = new JsonArray();
			var unclaimed = new JsonArray();
			foreach (var node in JsonData.Arr(gameEvent, "threshold_rewards") ?? new JsonArray())
			{
				var threshold = (JsonObject)node;
				long at = JsonData.Long(threshold, "points");
				var rewards = JsonData.Arr(threshold, "rewards") ?? new JsonArray();
				if (at <= points)
				{
					last = Math.Max(last, at);
					if (at > claimed)
					{
						foreach (var reward in rewards)
						{
							unclaimed.Add(reward.DeepClone());
						}
					}
				}
				else if (next < 0)
				{
					next = at;
					foreach (var reward in rewards)
					{
						nextRewards.Add(reward.DeepClone());
					}
				}
			}
			gameEvent["last_threshold_points"] = last;
			gameEvent["next_threshold_points"] = next < 0 ? last : next;
			gameEvent["next_threshold_rewards"] = nextRewards;
			gameEvent["unclaimed_threshold_rewards"] = unclaimed;
		}

		// The client shows the event of the highest status first: an ended event whose rank rewards wait to be claimed,
		// then the running one, then those to come; last those over.
		static int Status(JsonObject gameEvent, ServerClock clock)
		{
			if (JsonData.SecondsLeft(gameEvent, "seconds_to_start", clock) > 0)
			{
				return StatusComing;
			}
			if (JsonData.SecondsLeft(gameEvent, "seconds_to_end", clock) > 0)
			{
				return StatusRunning;
			}
			return JsonData.Long(gameEvent, "victory_points") > 0 && !JsonData.Bool(gameEvent, "rank_rewards_claimed") ? StatusToClaim : StatusOver;
		}

		// The phase open now: once the open one's seconds_to_end has passed, the next. An expedition's phase left behind
		// moves from its future_phases to its completed_phases (the stars earned in it, of its mission's total_stars).
		static bool OpenPhase(JsonObject gameEvent, PlayerState player, ServerClock clock)
		{
			var phases = JsonData.Arr(gameEvent, "phases") ?? new JsonArray();
			int was = JsonData.Int(gameEvent, "opened_phase");
			int opened = was;
			for (; opened < phases.Count - 1 && phases[opened]["seconds_to_end"] != null && JsonData.SecondsLeft((JsonObject)phases[opened], "seconds_to_end", clock) <= 0; opened++)
			{
				var content = JsonData.Obj(gameEvent, "content");
				var completed = JsonData.Arr(content, "completed_phases");
				var future = JsonData.Arr(content, "future_phases");
				if (JsonData.Str(content, "content_type") != "expedition" || completed == null || future == null)
				{
					continue;
				}
				int stars = JsonData.Int(content, "total_stars");
				foreach (var node in completed)
				{
					stars -= JsonData.Int((JsonObject)node, "stars");
				}
				var mission = player.Store.Get("mission", JsonData.Long(content, "mission_id"));
				completed.Add(JsonData.Object("phase", opened, "stars", stars, "total_stars", JsonData.Int(mission, "total_stars")));
				if (future.Count > 0 && JsonData.Int((JsonObject)future[0], "phase") == opened + 1)
				{
					MissionsArea.AddQuests(mission, JsonData.Arr((JsonObject)future[0], "quests"));
					future.RemoveAt(0);
				}
			}
			gameEvent["opened_phase"] = opened;
			return opened != was;
		}

		// The event as the client reads it (without the board, loot and rules the server keeps), with its status.
		public static JsonObject Shown(JsonObject gameEvent, PlayerState player, ServerClock clock)
		{
			OpenPhase(gameEvent, player, clock);
			UpdateThresholds(gameEvent);
			var shown = (JsonObject)gameEvent.DeepClone();
			shown["status"] = Status(gameEvent, clock);
			shown.Remove("leaderboard");
			shown.Remove("squadron_leaderboard");
			shown.Remove("rank_rewards_claimed");
			var content = JsonData.Obj(shown, "content");
			if (content != null)
			{
				content.Remove("loot");
				content.Remove("loot_options");
				content.Remove("loot_taken");
				content.Remove("completed_adventures");
				foreach (var node in JsonData.Arr(content, "future_phases") ?? new JsonArray())
				{
					((JsonObject)node).Remove("quests");
				}
				var intel = JsonData.Obj(content, "currency");
				if (intel != null)
				{
					intel["seconds_from_basis"] = intel.ContainsKey("basis_at") ? clock.Seconds - JsonData.Double(intel, "basis_at") : -1;
					intel.Remove("basis_at");
				}
				foreach (var node in JsonData.Arr(content, "battles") ?? new JsonArray())
				{
					foreach (var battle in JsonData.Arr((JsonObject)node, "battles") ?? new JsonArray())
					{
						((JsonObject)battle).Remove("loot");
					}
				}
			}
			return shown;
		}

		// The event merges into the client's; replace: it replaces the client's lists (a claim or a done adventure
		// leaves them shorter).
		public static Actions EventUpdate(Actions actions, Request request, JsonObject gameEvent, bool replace = false)
		{
			var shown = Shown(gameEvent, request.Player, request.Clock);
			return replace ? actions.Replace("event", shown) : actions.Update("event", shown);
		}

		// All the player's events, as the Character lists them (the client orders them by status again); an event whose
		// phase moved on is replaced as well, its lists shorter.
		static Actions AllEvents(Actions actions, Request request)
		{
			var events = new List<JsonObject>();
			var moved = new List<JsonObject>();
			foreach (var gameEvent in request.Player.Store.All("event"))
			{
				if (OpenPhase(gameEvent, request.Player, request.Clock))
				{
					moved.Add(gameEvent);
				}
				events.Add(Shown(gameEvent, request.Player, request.Clock));
			}
			actions.Update("character", JsonData.Object("id", JsonData.Long(request.Player.Character, "id"), "events", JsonData.Array(events)));
			foreach (var gameEvent in moved)
			{
				EventUpdate(actions, request, gameEvent, true);
			}
			return actions;
		}

		static Reply Refresh(Request request)
		{
			return AllEvents(new Actions(), request).Reply();
		}

		static Reply RefreshCurrentPhase(Request request)
		{
			Reply refusal;
			var gameEvent = FindEvent(request, out refusal);
			return gameEvent == null ? refusal : EventUpdate(new Actions(), request, gameEvent, OpenPhase(gameEvent, request.Player, request.Clock)).Reply();
		}

		static Reply RefreshVictoryPoints(Request request)
		{
			Reply refusal;
			var gameEvent = FindEvent(request, out refusal);
			if (gameEvent == null)
			{
				return refusal;
			}
			UpdateThresholds(gameEvent);
			var update = JsonData.Object("id", JsonData.Long(gameEvent, "id"));
			foreach (var key in new[] { "victory_points", "bonus_victory_points", "claimed_threshold_reward_points", "last_threshold_points", "next_threshold_points", "next_threshold_rewards", "unclaimed_threshold_rewards" })
			{
				if (gameEvent[key] != null)
				{
					update[key] = gameEvent[key].DeepClone();
				}
			}
			return new Actions().Update("event", update).Reply();
		}

		// The board: the event's other entries (public players by dbid: their name, level, face and player id) and the
		// player once it has victory points, best score first, ranked 1..n.
		static List<JsonObject> SoloBoard(Request request, JsonObject gameEvent)
		{
			var board = new List<JsonObject>();
			foreach (var node in JsonData.Arr(gameEvent, "leaderboard") ?? new JsonArray())
			{
				var entry = (JsonObject)node.DeepClone();
				var other = request.Server.World.Get("public_player", JsonData.Long(entry, "dbid"));
				if (other != null)
				{
					entry["pid"] = JsonData.Long(other, "dbid");
					entry["display_name"] = JsonData.Str(other, "display_name");
					entry["level"] = JsonData.Int(other, "level");
					var portrait = JsonData.Obj(JsonData.Obj(other, "crew_avatar"), "portrait");
					entry["avatar"] = portrait == null ? null : portrait.DeepClone();
					entry["squad_id"] = JsonData.Long(other, "squad_id");
				}
				board.Add(entry);
			}
			var character = request.Player.Character;
			if (JsonData.Long(gameEvent, "victory_points") > 0)
			{
				board.Add(JsonData.Object("dbid", request.Player.Dbid, "pid", JsonData.Long(request.Player.Player, "id"), "display_name", JsonData.Str(character, "display_name"),
					"level", JsonData.Int(character, "level"), "score", JsonData.Long(gameEvent, "victory_points"),
					"squad_id", JsonData.Long(JsonData.Obj(request.Player.Player, "squad"), "id")));
			}
			return Ranked(board);
		}

		// The squadrons' board: the event's squadron entries and the player's squadron (its members' points: the player's,
		// once it has some).
		static List<JsonObject> SquadronBoard(Request request, JsonObject gameEvent)
		{
			var board = new List<JsonObject>();
			foreach (var node in JsonData.Arr(gameEvent, "squadron_leaderboard") ?? new JsonArray())
			{
				board.Add((JsonObject)node.DeepClone());
			}
			var squad = JsonData.Obj(request.Player.Player, "squad");
			long squadId = JsonData.Long(squad, "id");
			if (squadId != 0 && JsonData.Long(gameEvent, "victory_points") > 0 && !board.Exists(e => JsonData.Long(e, "squad_id") == squadId))
			{
				board.Add(JsonData.Object("squad_id", squadId, "name", JsonData.Str(squad, "name") ?? "Squadron " + squadId, "score", JsonData.Long(gameEvent, "victory_points")));
			}
			return Ranked(board);
		}

		static List<JsonObject> Ranked(List<JsonObject> board)
		{
			board.Sort((a, b) => JsonData.Long(b, "score").CompareTo(JsonData.Long(a, "score")));
			for (int i = 0; i < board.Count; i++)
			{
				board[i]["rank"] = i + 1;
			}
			return board;
		}

		// type top: the first max entries; centered: max entries around the one that is ours.
		static List<JsonObject> Window(List<JsonObject> board, Predicate<JsonObject> ours, int max, string type)
		{
			if (max <= 0)
			{
				max = board.Count;
			}
			int start = 0;
			if (type == "centered")
			{
				int at = board.FindIndex(ours);
				if (at < 0)
				{
					return new List<JsonObject>();
				}
				start = Math.Max(0, Math.Min(at - max / 2, board.Count - max));
			}
			return board.GetRange(start, Math.Min(max, board.Count - start));
		}

		static Reply Leaderboard(Request request)
		{
			Reply refusal;
			var gameEvent = FindEvent(request, out refusal);
			if (gameEvent == null)
			{
				return refusal;
			}
			long dbid = request.Player.Dbid;
			var entries = Window(SoloBoard(request, gameEvent), e => JsonData.Long(e, "dbid") == dbid, request.Int("max"), request.Get("type"));
			return new Actions().Ephemeral("leaderboard", JsonData.Array(entries)).Reply();
		}

		static Reply SquadronLeaderboard(Request request)
		{
			Reply refusal;
			var gameEvent = FindEvent(request, out refusal);
			if (gameEvent == null)
			{
				return refusal;
			}
			long squadId = JsonData.Long(JsonData.Obj(request.Player.Player, "squad"), "id");
			var entries = Window(SquadronBoard(request, gameEvent), e => squadId != 0 && JsonData.Long(e, "squad_id") == squadId, request.Int("max"), request.Get("type"));
			return new Actions().Ephemeral("leaderboard", JsonData.Array(entries)).Reply();
		}

		// Hands out the rewards of every threshold the victory points reach that is not yet claimed.
		static Reply ClaimThresholdRewards(Request request)
		{
			Reply refusal;
			var gameEvent = FindEvent(request, out refusal);
			if (gameEvent == null)
			{
				return refusal;
			}
			long points = JsonData.Long(gameEvent, "victory_points");
			long claimed = JsonData.Long(gameEvent, "claimed_threshold_reward_points");
			var holdings = new Holdings(request);
			foreach (var node in JsonData.Arr(gameEvent, "threshold_rewards") ?? new JsonArray())
			{
				long at = JsonData.Long((JsonObject)node, "points");
				if (at > claimed && at <= points)
				{
					holdings.GiveAll(JsonData.Arr((JsonObject)node, "rewards"));
					gameEvent["claimed_threshold_reward_points"] = Math.Max(JsonData.Long(gameEvent, "claimed_threshold_reward_points"), at);
				}
			}
			if (holdings.Loot.Count == 0)
			{
				return Reply.Error(400, "instance_id", "There are no threshold rewards to claim.");
			}
			var actions = holdings.AddTo(new Actions());
			return holdings.AddLoot(EventUpdate(actions, request, gameEvent, true)).Reply();
		}

		static int SoloRank(Request request, JsonObject gameEvent)
		{
			long dbid = request.Player.Dbid;
			var own = SoloBoard(request, gameEvent).Find(e => JsonData.Long(e, "dbid") == dbid);
			return own == null ? 0 : JsonData.Int(own, "rank");
		}

		static int SquadRank(Request request, JsonObject gameEvent)
		{
			long squadId = JsonData.Long(JsonData.Obj(request.Player.Player, "squad"), "id");
			if (squadId == 0)
			{
				return 0;
			}
			var own = SquadronBoard(request, gameEvent).Find(e => JsonData.Long(e, "squad_id") == squadId);
			return own == null ? 0 : JsonData.Int(own, "rank");
		}

		static JsonArray BracketRewards(JsonObject gameEvent, string key, int rank)
		{
			foreach (var node in JsonData.Arr(gameEvent, key) ?? new JsonArray())
			{
				var bracket = (JsonObject)node;
				int last = JsonData.Int(bracket, "last");
				if (rank > 0 && rank >= JsonData.Int(bracket, "first") && (last == -1 || rank <= last))
				{
					return JsonData.Arr(bracket, "rewards");
				}
			}
			return null;
		}

		// Once the event has ended: the rewards of the player's rank and of its squadron's, once.
		static Reply ClaimRankRewards(Request request)
		{
			Reply refusal;
			var gameEvent = EndedEvent(request, out refusal);
			if (gameEvent == null)
			{
				return refusal;
			}
			if (JsonData.Bool(gameEvent, "rank_rewards_claimed"))
			{
				return Reply.Error(400, "instance_id", "The rank rewards are claimed already.");
			}
			var holdings = new Holdings(request);
			holdings.GiveAll(BracketRewards(gameEvent, "ranked_brackets", SoloRank(request, gameEvent)));
			holdings.GiveAll(BracketRewards(gameEvent, "squadron_ranked_brackets", SquadRank(request, gameEvent)));
			gameEvent["rank_rewards_claimed"] = true;
			return holdings.AddLoot(AllEvents(holdings.AddTo(new Actions()), request)).Reply();
		}

		// eph final_rank, final_squad_rank, no_squad_reason, winning_faction_id: where the ended event left the player.
		static Reply PrepareForResolution(Request request)
		{
			Reply refusal;
			var gameEvent = EndedEvent(request, out refusal);
			if (gameEvent == null)
			{
				return refusal;
			}
			int squadRank = SquadRank(request, gameEvent);
			return new Actions()
				.Ephemeral("final_rank", SoloRank(request, gameEvent))
				.Ephemeral("final_squad_rank", squadRank)
				.Ephemeral("no_squad_reason", squadRank == 0 ? "You were not in a squadron for this event." : null)
				.Ephemeral("winning_faction_id", JsonData.Int(gameEvent, "winning_faction_id"))
				.Reply();
		}

		// The content of a running event of that content type, in the phase the client names.
		static JsonObject Content(Request request, string type, out JsonObject gameEvent, out Reply refusal)
		{
			gameEvent = FindEvent(request, out refusal);
			if (gameEvent == null)
			{
				return null;
			}
			var content = JsonData.Obj(gameEvent, "content");
			if (content == null || JsonData.Str(content, "content_type") != type)
			{
				refusal = Reply.Error(400, "instance_id", "This event has no " + type + ".");
				return null;
			}
			if (HasEnded(request, gameEvent) || JsonData.SecondsLeft(gameEvent, "seconds_to_start", request.Clock) > 0)
			{
				refusal = Reply.Error(400, "instance_id", "This event is not running.");
				return null;
			}
			OpenPhase(gameEvent, request.Player, request.Clock);
			if (request.Has("phase") && request.Int("phase") != JsonData.Int(gameEvent, "opened_phase"))
			{
				refusal = Reply.Error(400, "phase", "That phase is not open.");
				return null;
			}
			return content;
		}

		// An attempt of the expedition starts (one event ticket): it runs for the content's attempt_seconds, on its mission
		// as the phases opened so far left it.
		static Reply StartExpedition(Request request)
		{
			JsonObject gameEvent;
			Reply refusal;
			var content = Content(request, "expedition", out gameEvent, out refusal);
			if (content == null)
			{
				return refusal;
			}
			var character = request.Player.Character;
			var tickets = JsonData.Obj(character, "event_tickets");
			// once reset_in has come the tickets are back up to their max (as the client counts them), for a day more
			if (tickets.ContainsKey("reset_in") && JsonData.SecondsLeft(tickets, "reset_in", request.Clock) <= 0)
			{
				tickets["current"] = Math.Max(JsonData.Int(tickets, "current"), JsonData.Int(tickets, "max"));
				tickets["reset_in"] = JsonData.Timer(request.Clock, 86400);
			}
			if (JsonData.Int(tickets, "current") < 1)
			{
				return Reply.NotEnoughCurrency();
			}
			tickets["current"] = JsonData.Int(tickets, "current") - 1;
			content["attempt_ends_in"] = JsonData.Timer(request.Clock, Math.Max(1, JsonData.Double(content, "attempt_seconds")));
			var mission = request.Player.Store.Get("mission", JsonData.Long(content, "mission_id"));
			var actions = new Actions().Update("character", JsonData.Object("id", JsonData.Long(character, "id"), "event_tickets", tickets, "accepted_missions", JsonData.Array(new[] { mission })));
			return EventUpdate(actions, request, gameEvent).Reply();
		}

		// The running attempt ends now.
		static Reply SpeedupExpeditionAttempt(Request request)
		{
			JsonObject gameEvent;
			Reply refusal;
			var content = Content(request, "expedition", out gameEvent, out refusal);
			if (content == null)
			{
				return refusal;
			}
			if (JsonData.SecondsLeft(content, "attempt_ends_in", request.Clock) <= 0)
			{
				return Reply.Error(400, "instance_id", "No attempt is running.");
			}
			content["attempt_ends_in"] = 0;
			return EventUpdate(new Actions(), request, gameEvent).Reply();
		}

		// The event's intel (a Chargeable): one more every rate seconds up to max, and an overflow above max. The server
		// keeps when it began to refill (basis_at, unix seconds; none when full), which the client reads as seconds_from_basis.
		static int IntelBalance(JsonObject intel, ServerClock clock)
		{
			int max = JsonData.Int(intel, "max");
			if (!intel.ContainsKey("basis_at"))
			{
				return max + JsonData.Int(intel, "overflow");
			}
			return Math.Min(max, (int)((clock.Seconds - JsonData.Double(intel, "basis_at")) / JsonData.Int(intel, "rate")));
		}

		// The intel at that balance: above max as overflow, else refilling from it (the time towards the next one kept).
		static void SetIntel(JsonObject intel, int balance, ServerClock clock)
		{
			int max = JsonData.Int(intel, "max");
			int rate = JsonData.Int(intel, "rate");
			double partial = intel.ContainsKey("basis_at") && IntelBalance(intel, clock) < max ? (clock.Seconds - JsonData.Double(intel, "basis_at")) % rate : 0;
			if (balance >= max)
			{
				intel["overflow"] = balance - max;
				intel.Remove("basis_at");
				return;
			}
			intel["overflow"] = 0;
			intel["basis_at"] = clock.Seconds - balance * rate - partial;
		}

		// Cheat: instance_id, amount: the skirmish event's intel grows by the amount.
		static Reply GiveIntel(Request request)
		{
			JsonObject gameEvent;
			Reply refusal;
			var content = Content(request, "skirmish", out gameEvent, out refusal);
			var intel = JsonData.Obj(content, "currency");
			if (content == null || intel == null)
			{
				return refusal ?? Reply.Error(400, "instance_id", "This event has no intel.");
			}
			SetIntel(intel, IntelBalance(intel, request.Clock) + request.Int("amount"), request.Clock);
			return EventUpdate(new Actions(), request, gameEvent).Reply();
		}

		// A run at that difficulty starts (its start_cost in the event's intel), from the first battle with the hull of the
		// difficulty's ship and its hull bonus.
		static Reply SkirmishDifficulty(Request request)
		{
			JsonObject gameEvent;
			Reply refusal;
			var content = Content(request, "skirmish", out gameEvent, out refusal);
			if (content == null)
			{
				return refusal;
			}
			var difficulty = request.Get("difficulty");
			var config = JsonData.Obj(JsonData.Obj(content, "configs"), difficulty ?? "");
			if (config == null)
			{
				return Reply.Error(400, "difficulty", "There is no difficulty '" + difficulty + "'.");
			}
			var ship = request.Player.Store.Get("ship", JsonData.Long(config, "current_ship_id"));
			if (ship == null)
			{
				return Reply.Error(400, "difficulty", "No ship is chosen for this difficulty.");
			}
			var intel = JsonData.Obj(content, "currency");
			int balance = IntelBalance(intel, request.Clock);
			int cost = JsonData.Int(content, "start_cost");
			if (balance < cost)
			{
				return Reply.NotEnoughCurrency();
			}
			SetIntel(intel, balance - cost, request.Clock);
			content["current_difficulty"] = difficulty;
			content["max_hull"] = JsonData.Int(ship, "hull") + JsonData.Int(config, "hull_bonus");
			NewRun(content, "battling");
			return EventUpdate(new Actions(), request, gameEvent).Reply();
		}

		// A run (of the difficulty chosen last) from the first battle with a whole hull; progress "available": none under way.
		static void NewRun(JsonObject content, string progress)
		{
			content["progress"] = progress;
			content["battle_index"] = 0;
			content["hull"] = JsonData.Int(content, "max_hull");
			content.Remove("loot");
			content.Remove("loot_options");
			content.Remove("loot_taken");
		}

		// The battle's loot is dealt with: the run moves on to the next battle.
		static void NextBattle(JsonObject content)
		{
			content.Remove("loot");
			content.Remove("loot_options");
			content["progress"] = "battling";
			content["battle_index"] = JsonData.Int(content, "battle_index") + 1;
		}

		// The battle the running skirmish is at (its opponent, vp, traits and loot), or null.
		static JsonObject CurrentBattle(JsonObject content)
		{
			foreach (var node in JsonData.Arr(content, "battles") ?? new JsonArray())
			{
				var battles = JsonData.Arr((JsonObject)node, "battles");
				int index = JsonData.Int(content, "battle_index");
				if (JsonData.Str((JsonObject)node, "difficulty") == JsonData.Str(content, "current_difficulty") && index < battles.Count)
				{
					return (JsonObject)battles[index];
				}
			}
			return null;
		}

		// ship_battle/start_for_event (and its cheat): the running skirmish's current battle, the difficulty's ship (with
		// the run's hull, and the crew at its event battle stations or roster_ids) against the battle's opponent.
		static Reply StartForEvent(Request request)
		{
			JsonObject gameEvent;
			Reply refusal;
			var content = Content(request, "skirmish", out gameEvent, out refusal);
			if (content == null)
			{
				return refusal;
			}
			var battle = CurrentBattle(content);
			var config = JsonData.Obj(JsonData.Obj(content, "configs"), JsonData.Str(content, "current_difficulty") ?? "");
			var ship = request.Player.Store.Get("ship", JsonData.Long(config, "current_ship_id"));
			if ((JsonData.Str(content, "progress") != "battling" && !JsonData.Bool(content, "loot_taken")) || battle == null || ship == null)
			{
				return Reply.Error(400, "instance_id", "No skirmish battle is waiting.");
			}
			content["progress"] = "battling";
			content.Remove("loot_taken");
			content.Remove("loot_options");
			var roster = new List<JsonObject>();
			if (request.Has("roster_ids") && request.Longs("roster_ids").Count > 0)
			{
				foreach (var id in request.Longs("roster_ids"))
				{
					roster.Add(request.Player.Store.Get("crew", id));
				}
			}
			else
			{
				foreach (var node in JsonData.Arr(config, "battle_stations") ?? new JsonArray())
				{
					roster.Add(request.Player.Store.Get("crew", JsonData.Long((JsonObject)node, "crew_id")));
				}
			}
			roster.RemoveAll(c => c == null);
			var player = ShipBattleArea.PlayerUnit(ship, roster);
			player["max_hull"] = JsonData.Int(content, "max_hull");
			player["hull"] = JsonData.Int(content, "hull");
			var opponent = JsonData.Obj(battle, "opponent");
			var started = JsonData.Object("type", SkirmishBattle, "context_id", JsonData.Long(gameEvent, "instance_id"),
				"opponent_name", JsonData.Str(opponent, "name"), "opponent_icon", opponent["icon"], "player", player,
				"enemy", ShipBattleArea.PlayerUnit(opponent, new List<JsonObject>()), "time_limit", ShipBattleArea.DefaultTimeLimit,
				"config", ShipBattleArea.BattleConfig(request));
			ShipBattleArea.Begin(request.Player, started, JsonData.Object("instance_id", JsonData.Long(gameEvent, "instance_id")));
			return new Actions().Ephemeral("ship_battle", started).Reply();
		}

		// ship_battle/complete of a skirmish battle. A win: the battle's victory points, the hull left (less the hull damage
		// the log shows the player's ship took, plus what it repaired), and its loot to take (progress "success"), or, after
		// the last battle, its loot handed out (progress "complete"). A loss ends the run (progress "failure").
		public static Reply CompleteSkirmishBattle(Request request, JsonObject source, bool won)
		{
			var gameEvent = request.Player.Store.Find("event", e => JsonData.Long(e, "instance_id") == JsonData.Long(source, "instance_id"));
			var content = JsonData.Obj(gameEvent, "content");
			var battle = CurrentBattle(content);
			var holdings = new Holdings(request);
			if (battle == null)
			{
				return holdings.Actions().Ephemeral("rewards", JsonData.Object("loot", new JsonArray())).Reply();
			}
			if (!won)
			{
				content["progress"] = "failure";
				content["hull"] = 0;
				return EventUpdate(holdings.Actions(), request, gameEvent).Ephemeral("rewards", JsonData.Object("loot", new JsonArray())).Reply();
			}
			long points = JsonData.Long(battle, "vp");
			AddVictoryPoints(request, gameEvent, -1, points);
			holdings.Loot.Add(JsonData.Object("type", EventPoints, "symbol", "event_vp", "name", "Victory Points", "quantity", points));
			content["hull"] = Math.Max(1, Math.Min(JsonData.Int(content, "max_hull"), JsonData.Int(content, "hull") - HullLost(request.File("log"))));
			var loot = JsonData.Arr(battle, "loot") ?? new JsonArray();
			var dealt = loot.Count > 0 ? (JsonArray)loot[0].DeepClone() : new JsonArray();
			if (CurrentBattleIsLast(content))
			{
				holdings.GiveAll(dealt);
				content["progress"] = "complete";
			}
			else
			{
				content["progress"] = "success";
				content["loot"] = dealt;
				var options = new JsonArray();
				for (int i = 1; i < loot.Count; i++)
				{
					options.Add(loot[i].DeepClone());
				}
				content["loot_options"] = options;
			}
			return holdings.AddLoot(EventUpdate(holdings.AddTo(new Actions()), request, gameEvent)).Reply();
		}

		static bool CurrentBattleIsLast(JsonObject content)
		{
			foreach (var node in JsonData.Arr(content, "battles") ?? new JsonArray())
			{
				if (JsonData.Str((JsonObject)node, "difficulty") == JsonData.Str(content, "current_difficulty"))
				{
					return JsonData.Int(content, "battle_index") >= JsonData.Arr((JsonObject)node, "battles").Count - 1;
				}
			}
			return true;
		}

		// The hull the player's ship lost in a battle by its log: the hull damage of its hits, less its repairs and regeneration.
		static int HullLost(UploadedFile log)
		{
			var entries = log == null ? null : JsonData.Parse(log.Text) as JsonArray;
			int lost = 0;
			foreach (var node in entries ?? new JsonArray())
			{
				var entry = node as JsonObject;
				if (entry == null || JsonData.Int(entry, "a") != 0)
				{
					continue;
				}
				switch (JsonData.Int(entry, "e"))
				{
					case LogHit:
						lost += JsonData.Int(entry, "hd");
						break;
					case LogHullRegen:
						lost -= JsonData.Int(entry, "h");
						break;
					case LogRepairHull:
						lost -= JsonData.Int(entry, "r");
						break;
				}
			}
			return lost;
		}

		// The loot of the running skirmish's won battle, with the event and its content; null and the refusal when there
		// is none to take.
		static JsonArray BattleLoot(Request request, out JsonObject gameEvent, out JsonObject content, out Reply refusal)
		{
			content = Content(request, "skirmish", out gameEvent, out refusal);
			var loot = JsonData.Arr(content, "loot");
			if (content != null && (loot == null || JsonData.Str(content, "progress") != "success"))
			{
				refusal = Reply.Error(400, "instance_id", "There is no battle loot to take.");
			}
			return refusal == null ? loot : null;
		}

		// After a won battle: its loot is handed out (loot_taken: a reroll may follow until the next battle starts)
		// and the run moves on to the next battle, still in progress success.
		static Reply SkirmishClaimLoot(Request request)
		{
			JsonObject gameEvent;
			JsonObject content;
			Reply refusal;
			var loot = BattleLoot(request, out gameEvent, out content, out refusal);
			if (loot == null)
			{
				return refusal;
			}
			var holdings = new Holdings(request);
			holdings.GiveAll(loot);
			content.Remove("loot");
			content["loot_taken"] = true;
			content["battle_index"] = JsonData.Int(content, "battle_index") + 1;
			return holdings.AddLoot(EventUpdate(holdings.AddTo(new Actions()), request, gameEvent)).Reply();
		}

		// After the loot is taken: the next of its loot_options is handed out as well (reroll_cost dilithium, one of
		// rerolls_available).
		static Reply SkirmishRerollLoot(Request request)
		{
			JsonObject gameEvent;
			Reply refusal;
			var content = Content(request, "skirmish", out gameEvent, out refusal);
			if (content == null)
			{
				return refusal;
			}
			var options = JsonData.Arr(content, "loot_options");
			if (!JsonData.Bool(content, "loot_taken") || JsonData.Int(content, "rerolls_available") <= 0 || options == null || options.Count == 0)
			{
				return Reply.Error(400, "instance_id", "No reroll is left.");
			}
			var holdings = new Holdings(request);
			if (!holdings.Pay("premium_purchasable", JsonData.Int(content, "reroll_cost")))
			{
				return Reply.NotEnoughCurrency();
			}
			var next = (JsonArray)options[0];
			options.RemoveAt(0);
			content["rerolls_available"] = JsonData.Int(content, "rerolls_available") - 1;
			holdings.GiveAll(next);
			return holdings.AddLoot(EventUpdate(holdings.AddTo(new Actions()), request, gameEvent)).Reply();
		}

		// After a won battle, instead of its loot: the hull gets back exp_hull_repair, and the run moves on.
		static Reply SkirmishHullRepair(Request request)
		{
			JsonObject gameEvent;
			JsonObject content;
			Reply refusal;
			if (BattleLoot(request, out gameEvent, out content, out refusal) == null)
			{
				return refusal;
			}
			content["hull"] = Math.Min(JsonData.Int(content, "max_hull"), JsonData.Int(content, "hull") + JsonData.Int(content, "exp_hull_repair"));
			NextBattle(content);
			return EventUpdate(new Actions(), request, gameEvent).Reply();
		}

		// The run is given up: none under way, the difficulty chosen last kept for the next.
		static Reply ResetSkirmishProgression(Request request)
		{
			JsonObject gameEvent;
			Reply refusal;
			var content = Content(request, "skirmish", out gameEvent, out refusal);
			if (content == null)
			{
				return refusal;
			}
			NewRun(content, "available");
			return EventUpdate(new Actions(), request, gameEvent).Reply();
		}

		// A star the mission of a running expedition earns counts for it (total_stars), and the victory points among the
		// mastery level's rewards for the event.
		public static void ExpeditionStar(Request request, JsonObject mission, JsonObject level, Actions actions)
		{
			long missionId = JsonData.Long(mission, "id");
			foreach (var gameEvent in request.Player.Store.All("event"))
			{
				var content = JsonData.Obj(gameEvent, "content");
				if (JsonData.Str(content, "content_type") != "expedition" || JsonData.Long(content, "mission_id") != missionId || Status(gameEvent, request.Clock) != StatusRunning)
				{
					continue;
				}
				content["total_stars"] = JsonData.Int(content, "total_stars") + 1;
				foreach (var node in JsonData.Arr(level, "rewards") ?? new JsonArray())
				{
					if (JsonData.Int((JsonObject)node, "type") == EventPoints)
					{
						AddVictoryPoints(request, gameEvent, -1, JsonData.Long((JsonObject)node, "quantity"));
					}
				}
				EventUpdate(actions, request, gameEvent);
			}
		}

		static JsonObject Pool(JsonObject content, long poolId)
		{
			foreach (var node in JsonData.Arr(content, "gather_pools") ?? new JsonArray())
			{
				if (JsonData.Long((JsonObject)node, "id") == poolId)
				{
					return (JsonObject)node;
				}
			}
			return null;
		}

		// The pool's completed adventures are offered again (for the content's refresh_cost).
		static Reply GatherRefresh(Request request)
		{
			JsonObject gameEvent;
			Reply refusal;
			var content = Content(request, "gather", out gameEvent, out refusal);
			if (content == null)
			{
				return refusal;
			}
			var pool = Pool(content, request.Long("pool_id"));
			if (pool == null)
			{
				return Reply.Error(404, "pool_id", "There is no pool " + request.Get("pool_id") + ".");
			}
			var holdings = new Holdings(request);
			if (!holdings.Pay(JsonData.Obj(content, "refresh_cost")))
			{
				return Reply.NotEnoughCurrency();
			}
			var done = JsonData.Arr(pool, "completed_adventures");
			var adventures = JsonData.Arr(pool, "adventures");
			if (done != null && adventures != null)
			{
				foreach (var node in done)
				{
					adventures.Add(node.DeepClone());
				}
				pool.Remove("completed_adventures");
			}
			return EventUpdate(holdings.AddTo(new Actions()), request, gameEvent, true).Reply();
		}

		// An adventure whose demands the player's items meet: they are used up, the pool's rewards (its golden ones for a
		// golden adventure) are handed out, victory points to the event, and the adventure leaves the pool.
		static Reply GatherComplete(Request request)
		{
			JsonObject gameEvent;
			Reply refusal;
			var content = Content(request, "gather", out gameEvent, out refusal);
			if (content == null)
			{
				return refusal;
			}
			var pool = Pool(content, request.Long("pool_id"));
			var adventures = JsonData.Arr(pool, "adventures");
			JsonObject adventure = null;
			foreach (var node in adventures ?? new JsonArray())
			{
				if (JsonData.Long((JsonObject)node, "id") == request.Long("adventure_id"))
				{
					adventure = (JsonObject)node;
				}
			}
			if (adventure == null)
			{
				return Reply.Error(404, "adventure_id", "There is no adventure " + request.Get("adventure_id") + " in that pool.");
			}
			var demands = new List<JsonObject>();
			var used = new List<JsonObject>();
			foreach (var node in JsonData.Arr(adventure, "demands") ?? new JsonArray())
			{
				var demand = (JsonObject)node;
				long archetype = JsonData.Long(demand, "archetype_id");
				var item = request.Player.Store.Find("item", i => JsonData.Long(i, "archetype_id") == archetype);
				if (item == null || JsonData.Long(item, "quantity") < JsonData.Long(demand, "count"))
				{
					return Reply.Error(400, "adventure_id", "The items this adventure needs are missing.");
				}
				demands.Add(demand);
				used.Add(item);
			}
			for (int i = 0; i < used.Count; i++)
			{
				used[i]["quantity"] = JsonData.Long(used[i], "quantity") - JsonData.Long(demands[i], "count");
			}
			var holdings = new Holdings(request);
			var rewards = JsonData.Arr(pool, JsonData.Bool(adventure, "golden_octopus") ? "golden_octopus_rewards" : "rewards") ?? new JsonArray();
			foreach (var node in rewards)
			{
				var reward = (JsonObject)node;
				if (JsonData.Int(reward, "type") == EventPoints)
				{
					AddVictoryPoints(request, gameEvent, JsonData.Int(pool, "goal_index"), JsonData.Long(reward, "quantity"), holdings);
					holdings.Loot.Add(reward.DeepClone());
				}
				else
				{
					holdings.Give(reward);
				}
			}
			adventures.Remove(adventure);
			var done = JsonData.Arr(pool, "completed_adventures");
			if (done == null)
			{
				done = new JsonArray();
				pool["completed_adventures"] = done;
			}
			done.Add(adventure);
			var actions = holdings.AddTo(new Actions());
			if (used.Count > 0)
			{
				actions.Update("character", JsonData.Object("id", JsonData.Long(request.Player.Character, "id"), "items", JsonData.Array(used)));
			}
			return holdings.AddLoot(EventUpdate(actions, request, gameEvent, true)).Reply();
		}

		// Victory points count for the event and for that goal of its open phase, whose rewards go to the holdings as its
		// points pass each of their thresholds.
		public static void AddVictoryPoints(Request request, JsonObject gameEvent, int goalIndex, long points, Holdings holdings = null)
		{
			OpenPhase(gameEvent, request.Player, request.Clock);
			gameEvent["victory_points"] = JsonData.Long(gameEvent, "victory_points") + points;
			var phases = JsonData.Arr(gameEvent, "phases");
			int opened = JsonData.Int(gameEvent, "opened_phase");
			var phase = phases != null && opened >= 0 && opened < phases.Count ? (JsonObject)phases[opened] : null;
			var goals = JsonData.Arr(phase, "goals");
			if (phase == null)
			{
				return;
			}
			phase["victory_points"] = JsonData.Long(phase, "victory_points") + points;
			if (goals != null && goalIndex >= 0 && goalIndex < goals.Count)
			{
				var goal = (JsonObject)goals[goalIndex];
				long before = JsonData.Long(goal, "victory_points");
				goal["victory_points"] = before + points;
				foreach (var node in JsonData.Arr(goal, "rewards") ?? new JsonArray())
				{
					long at = JsonData.Long((JsonObject)node, "points");
					if (at > before && at <= before + points)
					{
						holdings.GiveAll(JsonData.Arr((JsonObject)node, "rewards"));
					}
				}
			}
		}

		// The crew member the player shares with its squadron (the one shared before, share_id, no longer is).
		static Reply CrewShare(Request request)
		{
			long id = request.Long("id");
			if (request.Player.Store.Get("crew", id) == null)
			{
				return Reply.Error(404, "id", "There is no crew " + id + ".");
			}
			var character = request.Player.Character;
			var shares = new JsonArray { JsonData.Object("id", id) };
			character["crew_shares"] = shares;
			return new Actions().Replace("character", JsonData.Object("id", JsonData.Long(character, "id"), "crew_shares", shares)).Reply();
		}

		// The crew the player's squadron mates share (borrowable_crew records, shared_by a public player of its squadron).
		static List<JsonObject> SharedCrew(Request request)
		{
			long squadId = JsonData.Long(JsonData.Obj(request.Player.Player, "squad"), "id");
			return request.Player.Store.FindAll("borrowable_crew", c =>
			{
				var mate = request.Server.World.Get("public_player", JsonData.Long(c, "shared_by"));
				return squadId != 0 && JsonData.Long(mate, "squad_id") == squadId;
			});
		}

		static Reply BorrowableCrew(Request request)
		{
			return new Actions().Ephemeral("borrowable_crew", JsonData.Array(SharedCrew(request))).Reply();
		}

		// The player's event of that content type under way, if any.
		public static JsonObject RunningEvent(Request request, string contentType)
		{
			return request.Player.Store.Find("event", e => Status(e, request.Clock) == StatusRunning && JsonData.Str(JsonData.Obj(e, "content"), "content_type") == contentType);
		}

		// Of the crew ids sent on a shuttle of that faction, those the player borrows: shared by its squadron mates, while a
		// running shuttle event lets that faction's shuttles borrow (allow_borrow). They leave the ids.
		public static List<JsonObject> Borrowed(Request request, long factionId, List<long> ids)
		{
			var borrowed = new List<JsonObject>();
			long token = JsonData.Long(request.Player.Store.Get("faction", factionId), "shuttle_token_id");
			var running = RunningEvent(request, "shuttles");
			foreach (var node in JsonData.Arr(JsonData.Obj(running, "content"), "shuttles") ?? new JsonArray())
			{
				if (JsonData.Long((JsonObject)node, "token") != token || !JsonData.Bool((JsonObject)node, "allow_borrow"))
				{
					continue;
				}
				foreach (var crew in SharedCrew(request))
				{
					if (ids.Remove(JsonData.Long(crew, "id")))
					{
						borrowed.Add((JsonObject)crew.DeepClone());
					}
				}
			}
			return borrowed;
		}

		// Cheats: the event instance_id changes so, and the client is told.
		static Reply ChangeEvent(Request request, Action<JsonObject> change)
		{
			Reply refusal;
			var gameEvent = FindEvent(request, out refusal);
			if (gameEvent == null)
			{
				return refusal;
			}
			change(gameEvent);
			return EventUpdate(new Actions(), request, gameEvent).Reply();
		}

		static Reply StartEventNow(Request request)
		{
			return ChangeEvent(request, e => e["seconds_to_start"] = 0);
		}

		static Reply EndEventNow(Request request)
		{
			return ChangeEvent(request, e => e["seconds_to_end"] = 0);
		}

		static Reply GiveEventVictoryPoints(Request request)
		{
			return ChangeEvent(request, e => AddVictoryPoints(request, e, -1, request.Long("points")));
		}
	}
}
