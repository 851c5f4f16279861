// Stand-in for the game server: the gauntlet (crew contests). The player's gauntlet is a "gauntlet" object (the
// Character's gauntlets); opponents are the world's public players that have gauntlet crew. Joining takes five of the
// player's crew, a contest rolls each side's two contest skills three times (a crit doubles a roll) and the higher total
// wins the opponent's points, the end of the gauntlet (its timer) opens the rank rewards, and claiming them opens the next.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class GauntletArea : IArea
	{
		const int CrewCount = 5;
		const int OpponentCount = 3;
		const int BaseCritChance = 5;
		const int RollsPerSkill = 3;
		const int FatiguePerWin = 4;

		public void Register(GameServer server)
		{
			server.Router.Game("GET", "gauntlet/status", Status);
			server.Router.Game("GET", "gauntlet/top_rankings", TopRankings);
			server.Router.Game("GET", "gauntlet/your_rankings", YourRankings);
			server.Router.Game("POST", "gauntlet/enter_crew_contest_gauntlet", Enter);
			server.Router.Game("POST", "gauntlet/refresh_opponent_pool_and_revive_crew", RefreshOpponents);
			server.Router.Game("POST", "gauntlet/execute_crew_contest", ExecuteContest);
			server.Router.Game("POST", "gauntlet/revive_after_crew_contest_loss", Revive);
			server.Router.Game("POST", "gauntlet/claim_rank_rewards", ClaimRankRewards);
			server.Router.Game("*", "admin/end_players_gauntlet", EndGauntlet);
			server.Router.Game("*", "admin/expire_players_gauntlet", EndGauntlet);
			server.Router.Game("*", "admin/fill_daily_gauntlet", FillDailyGauntlet);
			server.Router.Game("*", "admin/seed_gauntlet", SeedGauntlet);
		}

		// gauntlet_id -1 (or none): the player's active gauntlet, the first.
		static JsonObject Find(Request request)
		{
			long id = request.Long("gauntlet_id", -1);
			var all = request.Player.Store.All("gauntlet");
			if (id < 0)
			{
				return all.Count > 0 ? all[0] : null;
			}
			return all.Find(g => JsonData.Long(g, "gauntlet_id") == id);
		}

		static Reply Unknown(Request request)
		{
			return Reply.Error(404, "gauntlet_id", "There is no gauntlet " + request.Get("gauntlet_id") + ".");
		}

		// The gauntlet gauntlet_id, brought up to date, when it is in that state; null and the refusal otherwise.
		static JsonObject InState(Request request, string state, string message, out Reply refusal)
		{
			var gauntlet = Find(request);
			refusal = null;
			if (gauntlet == null)
			{
				refusal = Unknown(request);
				return null;
			}
			Advance(request, gauntlet);
			if (JsonData.Str(gauntlet, "state") != state)
			{
				refusal = Reply.Error(400, "gauntlet_id", message);
				return null;
			}
			return gauntlet;
		}

		// A running gauntlet whose end has passed has ended, with rewards to claim.
		static void Advance(Request request, JsonObject gauntlet)
		{
			var state = JsonData.Str(gauntlet, "state");
			bool ended = JsonData.SecondsLeft(gauntlet, "seconds_to_end", request.Clock) <= 0;
			if (state == "STARTED" && ended)
			{
				gauntlet["state"] = "ENDED_WITH_REWARDS";
			}
			else if (state == "STARTED" && JsonData.SecondsLeft(gauntlet, "seconds_to_next_crew_refresh", request.Clock) <= 0)
			{
				// the crew refresh: every crew stands again, rested
				foreach (var crew in JsonData.Arr(JsonData.Obj(gauntlet, "contest_data"), "crew") ?? new JsonArray())
				{
					((JsonObject)crew)["disabled"] = false;
					((JsonObject)crew)["debuff"] = 0;
				}
				gauntlet["seconds_to_next_crew_refresh"] = JsonData.Timer(request.Clock, Math.Max(1, JsonData.Double(gauntlet, "crew_refresh_seconds")));
			}
			else if (state == "WAITING_FOR_PERMISSION" && (ended || JsonData.SecondsLeft(gauntlet, "seconds_to_join", request.Clock) <= 0))
			{
				gauntlet["state"] = "UNSTARTED";
			}
		}

		// The Character's gauntlets, replaced whole (the client's list has no ids to merge by).
		static Actions Gauntlets(Request request, Actions actions)
		{
			var list = new JsonArray();
			foreach (var gauntlet in request.Player.Store.All("gauntlet"))
			{
				Advance(request, gauntlet);
				list.Add(gauntlet.DeepClone());
			}
			return actions.Replace("character", JsonData.Object("id", JsonData.Long(request.Player.Character, "id"), "gauntlets", list));
		}

		static Reply Status(Request request)
		{
			if (Find(request) == null && request.Long("gauntlet_id", -1) >= 0)
			{
				return Unknown(request);
			}
			return Gauntlets(request, new Actions()).Reply();
		}

		// The player and the public players with a gauntlet score, by score.
		static List<JsonObject> Standings(Request request, JsonObject gauntlet)
		{
			var entries = new List<JsonObject>();
			var character = request.Player.Character;
			entries.Add(JsonData.Object("id", JsonData.Long(character, "id"), "dbid", request.Player.Dbid, "display_name", JsonData.Str(character, "display_name"),
				"level", JsonData.Int(character, "level"), "avatar", JsonData.Obj(JsonData.Obj(character, "crew_avatar"), "icon"), "score", JsonData.Int(gauntlet, "score")));
			foreach (var other in request.Server.World.All("public_player"))
			{
				if (JsonData.Arr(other, "gauntlet_crew") == null)
				{
					continue;
				}
				entries.Add(JsonData.Object("id", JsonData.Long(other, "dbid"), "dbid", JsonData.Long(other, "dbid"), "display_name", JsonData.Str(other, "display_name"),
					"level", JsonData.Int(other, "level"), "avatar", JsonData.Obj(JsonData.Obj(other, "crew_avatar"), "icon"), "score", JsonData.Int(other, "gauntlet_score")));
			}
			entries.Sort((a, b) => JsonData.Int(b, "score").CompareTo(JsonData.Int(a, "score")));
			for (int i = 0; i < entries.Count; i++)
			{
				entries[i]["rank"] = i + 1;
			}
			return entries;
		}

		static int RankOf(Request request, JsonObject gauntlet)
		{
			foreach (var entry in Standings(request, gauntlet))
			{
				if (JsonData.Long(entry, "dbid") == request.Player.Dbid)
				{
					return JsonData.Int(entry, "rank");
				}
			}
			return 0;
		}

		static Reply TopRankings(Request request)
		{
			var gauntlet = Find(request);
			if (gauntlet == null)
			{
				return Unknown(request);
			}
			var entries = Standings(request, gauntlet);
			return new Actions().Ephemeral("leaderboard", JsonData.Array(entries.GetRange(0, Math.Min(10, entries.Count)))).Reply();
		}

		// The player and the two above and below.
		static Reply YourRankings(Request request)
		{
			var gauntlet = Find(request);
			if (gauntlet == null)
			{
				return Unknown(request);
			}
			var entries = Standings(request, gauntlet);
			int mine = entries.FindIndex(e => JsonData.Long(e, "dbid") == request.Player.Dbid);
			int from = Math.Max(0, mine - 2);
			return new Actions().Ephemeral("leaderboard", JsonData.Array(entries.GetRange(from, Math.Min(entries.Count, mine + 3) - from))).Reply();
		}

		static JsonObject ContestCrew(JsonObject crew, JsonObject contestData)
		{
			var skills = new JsonArray();
			var owned = JsonData.Obj(crew, "skills");
			if (owned != null)
			{
				foreach (var pair in owned)
				{
					var skill = pair.Value as JsonObject;
					skills.Add(JsonData.Object("skill", pair.Key, "min", JsonData.Int(skill, "range_min"), "max", JsonData.Int(skill, "range_max")));
				}
			}
			int matches = 0;
			var traits = JsonData.Arr(contestData, "traits");
			var crewTraits = JsonData.Arr(crew, "traits");
			if (traits != null && crewTraits != null)
			{
				foreach (var trait in traits)
				{
					foreach (var own in crewTraits)
					{
						if (own != null && trait != null && own.ToString() == trait.ToString())
						{
							matches++;
						}
					}
				}
			}
			int critChance = BaseCritChance + matches * Math.Max(0, JsonData.Int(contestData, "crit_chance_per_trait"));
			return JsonData.Object("crew_id", JsonData.Long(crew, "id"), "archetype_symbol", JsonData.Str(crew, "symbol"), "skills", skills,
				"level", JsonData.Int(crew, "level"), "rarity", JsonData.Int(crew, "rarity"), "crit_chance", critChance, "debuff", 0, "disabled", false, "selected", false);
		}

		// The next opponents from the pool, each with one of their crew chosen; round counts the refreshes.
		static void DrawOpponents(Request request, JsonObject gauntlet)
		{
			int round = JsonData.Int(gauntlet, "opponent_round");
			gauntlet["opponent_round"] = round + 1;
			var pool = request.Server.World.FindAll("public_player", p => JsonData.Arr(p, "gauntlet_crew") != null);
			var standings = Standings(request, gauntlet);
			var opponents = new JsonArray();
			for (int i = 0; i < Math.Min(OpponentCount, pool.Count); i++)
			{
				var other = pool[(round + i) % pool.Count];
				var crew = (JsonArray)JsonData.Arr(other, "gauntlet_crew").DeepClone();
				int chosen = (round + i) % crew.Count;
				for (int c = 0; c < crew.Count; c++)
				{
					((JsonObject)crew[c])["selected"] = c == chosen;
				}
				var entry = standings.Find(e => JsonData.Long(e, "dbid") == JsonData.Long(other, "dbid"));
				var squad = request.Server.World.Get("squad", JsonData.Long(other, "squad_id"));
				var fleet = request.Server.World.Get("fleet", JsonData.Long(other, "fleet_id"));
				opponents.Add(JsonData.Object("player_id", JsonData.Long(other, "dbid"), "name", JsonData.Str(other, "display_name"), "level", JsonData.Int(other, "level"),
					"rank", JsonData.Int(entry, "rank"), "value", 10 + JsonData.Int(other, "gauntlet_score") / 10,
					"squad", JsonData.Str(squad, "name") ?? "", "fleet", JsonData.Str(fleet, "name") ?? "",
					"icon", JsonData.Obj(JsonData.Obj(other, "crew_avatar"), "icon"), "crew_contest_data", JsonData.Object("crew", crew)));
			}
			gauntlet["opponents"] = opponents;
		}

		static Reply Enter(Request request)
		{
			Reply refusal;
			var gauntlet = InState(request, "WAITING_FOR_PERMISSION", "This gauntlet cannot be joined now.", out refusal);
			if (gauntlet == null)
			{
				return refusal;
			}
			var ids = request.Longs("crew_ids");
			if (ids.Count != CrewCount || new HashSet<long>(ids).Count != CrewCount)
			{
				return Reply.Error(400, "crew_ids", "Choose " + CrewCount + " different crew.");
			}
			var contestData = JsonData.Obj(gauntlet, "contest_data");
			var chosen = new JsonArray();
			foreach (var id in ids)
			{
				var crew = request.Player.Store.Get("crew", id);
				if (crew == null)
				{
					return Reply.Error(400, "crew_ids", "There is no crew " + id + ".");
				}
				chosen.Add(ContestCrew(crew, contestData));
			}
			contestData["crew"] = chosen;
			gauntlet["state"] = "STARTED";
			gauntlet["seconds_to_next_crew_refresh"] = JsonData.Timer(request.Clock, Math.Max(1, JsonData.Double(gauntlet, "crew_refresh_seconds")));
			gauntlet["score"] = 0;
			gauntlet["consecutive_wins"] = 0;
			DrawOpponents(request, gauntlet);
			gauntlet["rank"] = RankOf(request, gauntlet);
			return Gauntlets(request, new Actions()).Reply();
		}

		// New opponents, and the player's defeated crew stand again; pay=true takes the refresh cost.
		static Reply RefreshOpponents(Request request)
		{
			Reply refusal;
			var gauntlet = InState(request, "STARTED", "This gauntlet is not running.", out refusal);
			if (gauntlet == null)
			{
				return refusal;
			}
			var holdings = new Holdings(request);
			if (request.Bool("pay") && !holdings.Pay(JsonData.Obj(gauntlet, "refresh_cost")))
			{
				return Reply.NotEnoughCurrency();
			}
			foreach (var crew in JsonData.Arr(JsonData.Obj(gauntlet, "contest_data"), "crew"))
			{
				((JsonObject)crew)["disabled"] = false;
			}
			DrawOpponents(request, gauntlet);
			return Gauntlets(request, holdings.AddTo(new Actions())).Reply();
		}

		static JsonObject FindContestCrew(JsonArray crew, long id)
		{
			if (crew == null)
			{
				return null;
			}
			foreach (var node in crew)
			{
				if (JsonData.Long((JsonObject)node, "crew_id") == id)
				{
					return (JsonObject)node;
				}
			}
			return null;
		}

		static JsonObject SkillOf(JsonObject crew, string skill)
		{
			foreach (var node in JsonData.Arr(crew, "skills") ?? new JsonArray())
			{
				if (JsonData.Str((JsonObject)node, "skill") == skill)
				{
					return (JsonObject)node;
				}
			}
			return null;
		}

		// Three rolls of each contest skill within its range (none: 0); a crit doubles a roll.
		static void Roll(Random random, JsonObject crew, JsonObject contestData, JsonArray rolls, JsonArray crits, out int total)
		{
			total = 0;
			foreach (var key in new[] { "primary_skill", "secondary_skill" })
			{
				var skill = SkillOf(crew, JsonData.Str(contestData, key));
				for (int i = 0; i < RollsPerSkill; i++)
				{
					int roll = skill == null ? 0 : random.Next(JsonData.Int(skill, "min"), Math.Max(JsonData.Int(skill, "min"), JsonData.Int(skill, "max")) + 1);
					bool crit = roll > 0 && random.Next(100) < JsonData.Int(crew, "crit_chance");
					if (crit)
					{
						roll *= 2;
					}
					rolls.Add(roll);
					crits.Add(crit);
					total += roll;
				}
			}
		}

		static Reply ExecuteContest(Request request)
		{
			Reply refusal;
			var gauntlet = InState(request, "STARTED", "This gauntlet is not running.", out refusal);
			if (gauntlet == null)
			{
				return refusal;
			}
			var contestData = JsonData.Obj(gauntlet, "contest_data");
			var crew = FindContestCrew(JsonData.Arr(contestData, "crew"), request.Long("crew_id"));
			if (crew == null)
			{
				return Reply.Error(400, "crew_id", "That crew is not in this gauntlet.");
			}
			if (JsonData.Bool(crew, "disabled"))
			{
				return Reply.Error(400, "crew_id", "That crew must be revived first.");
			}
			JsonObject opponent = null;
			foreach (var node in JsonData.Arr(gauntlet, "opponents") ?? new JsonArray())
			{
				if (JsonData.Long((JsonObject)node, "player_id") == request.Long("opponent_id"))
				{
					opponent = (JsonObject)node;
				}
			}
			var opponentCrew = opponent == null ? null : FindContestCrew(JsonData.Arr(JsonData.Obj(opponent, "crew_contest_data"), "crew"), request.Long("opponent_crew_id"));
			if (opponentCrew == null)
			{
				return Reply.Error(400, "opponent_id", "That opponent is not in your pool.");
			}
			// the crew contested stays the chosen one, as the client's later revive and heal look it up
			foreach (var node in JsonData.Arr(contestData, "crew"))
			{
				((JsonObject)node)["selected"] = ReferenceEquals(node, crew);
			}
			int contests = JsonData.Int(gauntlet, "contests");
			gauntlet["contests"] = contests + 1;
			var random = new Random((int)(JsonData.Long(gauntlet, "gauntlet_id") * 7919 + contests));
			var playerRolls = new JsonArray();
			var playerCrits = new JsonArray();
			var opponentRolls = new JsonArray();
			var opponentCrits = new JsonArray();
			int playerTotal;
			int opponentTotal;
			Roll(random, crew, contestData, playerRolls, playerCrits, out playerTotal);
			Roll(random, opponentCrew, contestData, opponentRolls, opponentCrits, out opponentTotal);
			bool win = playerTotal > opponentTotal;
			int value = JsonData.Int(opponent, "value");
			var other = request.Server.World.Get("public_player", request.Long("opponent_id"));
			var holdings = new Holdings(request);
			var contest = JsonData.Object("player_rolls", playerRolls, "opponent_rolls", opponentRolls, "player_crit_rolls", playerCrits, "opponent_crit_rolls", opponentCrits,
				"win", win, "value", win ? value : 0, "opponent_value", win ? 0 : value, "opponent_score", JsonData.Int(other, "gauntlet_score"));
			if (win)
			{
				gauntlet["score"] = JsonData.Int(gauntlet, "score") + value;
				gauntlet["consecutive_wins"] = JsonData.Int(gauntlet, "consecutive_wins") + 1;
				crew["debuff"] = JsonData.Int(crew, "debuff") + FatiguePerWin;
				holdings.Give(JsonData.Obj(gauntlet, "win_loot"));
				contest["loot_box_rarity"] = 1;
			}
			else
			{
				gauntlet["streak_before_loss"] = JsonData.Int(gauntlet, "consecutive_wins");
				gauntlet["consecutive_wins"] = 0;
				crew["disabled"] = true;
			}
			gauntlet["rank"] = RankOf(request, gauntlet);
			var actions = Gauntlets(request, holdings.AddTo(new Actions())).Ephemeral("contest", contest);
			return (holdings.Loot.Count > 0 ? holdings.AddLoot(actions) : actions).Reply();
		}

		// The crew stands again, rested, for revive_cost (revive_and_save_cost also gives back the streak it lost).
		static Reply Revive(Request request)
		{
			var gauntlet = Find(request);
			if (gauntlet == null)
			{
				return Unknown(request);
			}
			var crew = FindContestCrew(JsonData.Arr(JsonData.Obj(gauntlet, "contest_data"), "crew"), request.Long("crew_id"));
			if (crew == null)
			{
				return Reply.Error(400, "crew_id", "That crew is not in this gauntlet.");
			}
			bool saveStreak = request.Bool("save_streak");
			var holdings = new Holdings(request);
			if (!holdings.Pay(JsonData.Obj(gauntlet, saveStreak ? "revive_and_save_cost" : "revive_cost")))
			{
				return Reply.NotEnoughCurrency();
			}
			crew["disabled"] = false;
			crew["debuff"] = 0;
			if (saveStreak)
			{
				gauntlet["consecutive_wins"] = JsonData.Int(gauntlet, "streak_before_loss");
			}
			return Gauntlets(request, holdings.AddTo(new Actions())).Reply();
		}

		// Hands out the loot of the player's rank bracket (rank_loot, quantity times) and opens the next gauntlet.
		static Reply ClaimRankRewards(Request request)
		{
			var all = request.Player.Store.All("gauntlet");
			var gauntlet = all.Count > 0 ? all[0] : null;
			if (gauntlet == null)
			{
				return Reply.Error(404, "gauntlet_id", "There is no gauntlet.");
			}
			Advance(request, gauntlet);
			var state = JsonData.Str(gauntlet, "state");
			if (state != "ENDED_WITH_REWARDS" && state != "ENDED")
			{
				return Reply.Error(400, "gauntlet_id", "This gauntlet has not ended.");
			}
			var holdings = new Holdings(request);
			var description = JsonData.Object("first", 0, "last", 0, "loot_box_rarity", 0);
			int rank = JsonData.Int(gauntlet, "rank");
			if (state == "ENDED_WITH_REWARDS" && rank > 0)
			{
				foreach (var node in JsonData.Arr(JsonData.Obj(gauntlet, "contest_data"), "rank_rewards") ?? new JsonArray())
				{
					var bracket = (JsonObject)node;
					if (rank < JsonData.Int(bracket, "first") || rank > JsonData.Int(bracket, "last"))
					{
						continue;
					}
					description = JsonData.Object("first", JsonData.Int(bracket, "first"), "last", JsonData.Int(bracket, "last"), "loot_box_rarity", JsonData.Int(bracket, "loot_box_rarity"));
					var reward = JsonData.Obj(gauntlet, "rank_loot");
					for (int i = 0; reward != null && i < JsonData.Int(bracket, "quantity"); i++)
					{
						holdings.Give(reward);
					}
					break;
				}
			}
			OpenNext(request, gauntlet, 3600);
			var actions = Gauntlets(request, holdings.AddTo(new Actions()));
			return holdings.AddLoot(actions).Ephemeral("description", description).Reply();
		}

		// The next gauntlet, open to join for half an hour, ending after that many seconds.
		static void OpenNext(Request request, JsonObject gauntlet, double seconds)
		{
			gauntlet["gauntlet_id"] = JsonData.Long(gauntlet, "gauntlet_id") + 1;
			gauntlet["bracket_id"] = "daily_" + JsonData.Long(gauntlet, "gauntlet_id");
			gauntlet["state"] = "WAITING_FOR_PERMISSION";
			gauntlet["rank"] = 0;
			gauntlet["score"] = 0;
			gauntlet["consecutive_wins"] = 0;
			gauntlet["opponents"] = new JsonArray();
			JsonData.Obj(gauntlet, "contest_data")["crew"] = new JsonArray();
			gauntlet["seconds_to_join"] = JsonData.Timer(request.Clock, 1800);
			gauntlet["seconds_to_end"] = JsonData.Timer(request.Clock, seconds);
		}

		// Cheats: a daily gauntlet of that many days opens unless one is open to join or running (or has rewards to claim).
		static Reply FillDailyGauntlet(Request request)
		{
			foreach (var gauntlet in request.Player.Store.All("gauntlet"))
			{
				Advance(request, gauntlet);
				var state = JsonData.Str(gauntlet, "state");
				if (state == "UNSTARTED" || state == "ENDED")
				{
					OpenNext(request, gauntlet, Math.Max(1, request.Int("days", 1)) * 86400.0);
				}
			}
			return Gauntlets(request, new Actions()).Reply();
		}

		// Cheats: a running gauntlet gets fresh opponents from the pool.
		static Reply SeedGauntlet(Request request)
		{
			foreach (var gauntlet in request.Player.Store.All("gauntlet"))
			{
				Advance(request, gauntlet);
				if (JsonData.Str(gauntlet, "state") == "STARTED")
				{
					DrawOpponents(request, gauntlet);
				}
			}
			return Gauntlets(request, new Actions()).Reply();
		}

		// Cheats: the player's running gauntlet ends now.
		static Reply EndGauntlet(Request request)
		{
			foreach (var gauntlet in request.Player.Store.All("gauntlet"))
			{
				gauntlet["seconds_to_end"] = JsonData.Timer(request.Clock, 0);
			}
			return Gauntlets(request, new Actions()).Reply();
		}
	}
}
