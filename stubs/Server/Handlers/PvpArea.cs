// Stand-in for the game server: the PvP arena. The player's divisions are "pvp_division" objects (their ship setup and
// "player_rank"), their month reward tiers "pvp_rewards"; the other players of a division are the world's public players
// with a pvp entry for it (rank and ship). A battle against one is made from the two ships; its result is the battle's.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class PvpArea : IArea
	{
		const long MonthSeconds = 30L * 24 * 3600;

		public void Register(GameServer server)
		{
			server.Router.Game("GET", "pvp/reward_timer", RewardTimer);
			server.Router.Game("GET", "pvp/opponents", Opponents);
			server.Router.Game("GET", "pvp/rewards", Rewards);
			server.Router.Game("GET", "pvp/player_rank", PlayerRank);
			server.Router.Game("GET", "pvp/rankings", Rankings);
			server.Router.Game("GET", "pvp/your_rankings", YourRankings);
			server.Router.Game("POST", "pvp/set_ship_setup", SetShipSetup);
			server.Router.Game("POST", "ship_battle/create_for_id", CreateForId);
		}

		static JsonObject Division(Request request)
		{
			return request.Player.Store.Get("pvp_division", request.Long("division_id"));
		}

		static Reply Unknown(Request request)
		{
			return Reply.Error(404, "division_id", "There is no division " + request.Get("division_id") + ".");
		}

		// upd character.pvp_timer; a month that has passed rolls on to the next.
		static Reply RewardTimer(Request request)
		{
			var character = request.Player.Character;
			var timer = JsonData.Obj(character, "pvp_timer");
			if (timer == null)
			{
				timer = JsonData.Object("supports_rewarding", true, "pvp_allowed", true, "changes_in", JsonData.Timer(request.Clock, MonthSeconds));
				character["pvp_timer"] = timer;
			}
			else if (JsonData.SecondsLeft(timer, "changes_in", request.Clock) <= 0)
			{
				timer["changes_in"] = JsonData.Timer(request.Clock, MonthSeconds);
			}
			return new Actions().Update("character", JsonData.Object("id", JsonData.Long(character, "id"), "pvp_timer", timer)).Reply();
		}

		static JsonObject PvpEntry(JsonObject other, long divisionId)
		{
			return JsonData.Obj(JsonData.Obj(other, "pvp"), divisionId.ToString());
		}

		// The division's players by rank: the public players in it and the player (rank 0: unranked, last).
		static List<JsonObject> Standings(Request request, JsonObject division)
		{
			long divisionId = JsonData.Long(division, "id");
			var entries = new List<JsonObject>();
			var character = request.Player.Character;
			int mine = JsonData.Int(division, "player_rank");
			entries.Add(JsonData.Object("id", JsonData.Long(character, "id"), "player_id", request.Player.Dbid, "rank", mine, "level", JsonData.Int(character, "level"),
				"name", JsonData.Str(character, "display_name"), "icon", JsonData.Obj(JsonData.Obj(character, "crew_avatar"), "icon")));
			foreach (var other in request.Server.World.All("public_player"))
			{
				var entry = PvpEntry(other, divisionId);
				if (entry == null)
				{
					continue;
				}
				entries.Add(JsonData.Object("id", JsonData.Long(other, "dbid"), "player_id", JsonData.Long(other, "dbid"), "rank", JsonData.Int(entry, "rank"), "level", JsonData.Int(other, "level"),
					"name", JsonData.Str(other, "display_name"), "icon", JsonData.Obj(JsonData.Obj(other, "crew_avatar"), "icon")));
			}
			entries.Sort((a, b) => Order(a).CompareTo(Order(b)));
			return entries;
		}

		static int Order(JsonObject entry)
		{
			int rank = JsonData.Int(entry, "rank");
			return rank > 0 ? rank : int.MaxValue;
		}

		// eph pvp_opponents: the division's other players, ranked just above the player first.
		static Reply Opponents(Request request)
		{
			var division = Division(request);
			if (division == null)
			{
				return Unknown(request);
			}
			long divisionId = JsonData.Long(division, "id");
			int mine = JsonData.Int(division, "player_rank");
			var opponents = new List<JsonObject>();
			foreach (var other in request.Server.World.All("public_player"))
			{
				var entry = PvpEntry(other, divisionId);
				if (entry == null)
				{
					continue;
				}
				var opponent = (JsonObject)(JsonData.Obj(entry, "ship") ?? new JsonObject()).DeepClone();
				opponent["id"] = JsonData.Long(other, "dbid");
				opponent["player_id"] = JsonData.Long(other, "dbid");
				opponent["rank"] = JsonData.Int(entry, "rank");
				opponent["name"] = JsonData.Str(other, "display_name");
				opponent["icon"] = JsonData.Node(JsonData.Obj(JsonData.Obj(other, "crew_avatar"), "icon"));
				opponents.Add(opponent);
			}
			opponents.Sort((a, b) => Distance(a, mine).CompareTo(Distance(b, mine)));
			return new Actions().Ephemeral("pvp_opponents", JsonData.Array(opponents)).Reply();
		}

		static int Distance(JsonObject opponent, int mine)
		{
			int rank = JsonData.Int(opponent, "rank");
			int from = mine > 0 ? mine : int.MaxValue / 2;
			return rank < from ? from - rank : int.MaxValue / 2 + rank;
		}

		static Reply Rewards(Request request)
		{
			var division = Division(request);
			if (division == null)
			{
				return Unknown(request);
			}
			var rewards = request.Player.Store.Get("pvp_rewards", JsonData.Long(division, "id"));
			var months = JsonData.Arr(rewards, "reward_tiers_by_month") ?? new JsonArray();
			return new Actions().Update("pvp_division", JsonData.Object("id", JsonData.Long(division, "id"), "reward_tiers_by_month", months)).Reply();
		}

		static Reply PlayerRank(Request request)
		{
			var division = Division(request);
			if (division == null)
			{
				return Unknown(request);
			}
			// the division's size: its players here, or as many as its ranks show
			var standings = Standings(request, division);
			int total = standings.Count;
			foreach (var entry in standings)
			{
				total = Math.Max(total, JsonData.Int(entry, "rank"));
			}
			return new Actions().Update("pvp_division", JsonData.Object("id", JsonData.Long(division, "id"), "rank", JsonData.Int(division, "player_rank"), "total", total)).Reply();
		}

		static Reply Rankings(Request request)
		{
			var division = Division(request);
			if (division == null)
			{
				return Unknown(request);
			}
			var ranked = Standings(request, division).FindAll(e => JsonData.Int(e, "rank") > 0);
			return new Actions().Ephemeral("pvp", JsonData.Object("id", JsonData.Long(division, "id"), "rankings", JsonData.Array(ranked))).Reply();
		}

		// The player and the two above and below.
		static Reply YourRankings(Request request)
		{
			var division = Division(request);
			if (division == null)
			{
				return Unknown(request);
			}
			var entries = Standings(request, division);
			int mine = entries.FindIndex(e => JsonData.Long(e, "player_id") == request.Player.Dbid);
			int from = Math.Max(0, mine - 2);
			var around = entries.GetRange(from, Math.Min(entries.Count, mine + 3) - from);
			return new Actions().Ephemeral("pvp", JsonData.Object("id", JsonData.Long(division, "id"), "rankings", JsonData.Array(around))).Reply();
		}

		// The ship (of a rarity the division allows) and the crew at its battle stations, in order.
		static Reply SetShipSetup(Request request)
		{
			var division = Division(request);
			if (division == null)
			{
				return Unknown(request);
			}
			var ship = request.Player.Store.Get("ship", request.Long("ship_id"));
			if (ship == null)
			{
				return Reply.Error(400, "ship_id", "There is no ship " + request.Get("ship_id") + ".");
			}
			int rarity = JsonData.Int(ship, "rarity");
			if (rarity < JsonData.Int(division, "min_ship_rarity") || rarity > JsonData.Int(division, "max_ship_rarity"))
			{
				return Reply.Error(400, "ship_id", "That ship cannot fight in this division.");
			}
			var slots = new JsonArray();
			foreach (var id in request.Longs("roster_ids"))
			{
				var crew = request.Player.Store.Get("crew", id);
				if (crew == null)
				{
					return Reply.Error(400, "roster_ids", "There is no crew " + id + ".");
				}
				if (JsonData.Int(crew, "max_rarity") > JsonData.Int(division, "max_crew_rarity"))
				{
					return Reply.Error(400, "roster_ids", "That crew cannot fight in this division.");
				}
				slots.Add(id);
			}
			var setup = JsonData.Object("ship_id", JsonData.Long(ship, "id"), "slots", slots);
			division["setup"] = setup;
			return new Actions().Update("pvp_division", JsonData.Object("id", JsonData.Long(division, "id"), "setup", setup)).Reply();
		}

		// A ship as a battle unit (UnitSpec): its shields, hull and stats.
		static JsonObject Unit(JsonObject ship, string model, int seed)
		{
			return JsonData.Object("model", model, "max_shields", JsonData.Double(ship, "shields"), "max_hull", JsonData.Double(ship, "hull"), "seed", seed,
				"shields", JsonData.Double(ship, "shields"), "hull", JsonData.Double(ship, "hull"), "icon", JsonData.Obj(ship, "icon") ?? JsonData.Obj(ship, "ship_icon"),
				"stats", ShipBattleArea.Stats(ship), "actions", JsonData.Arr(ship, "actions") ?? new JsonArray());
		}

		// eph ship_battle: the division's setup ship against the opponent's; it takes a PvP ticket.
		static Reply CreateForId(Request request)
		{
			var division = Division(request);
			if (division == null)
			{
				return Unknown(request);
			}
			var other = request.Server.World.Get("public_player", request.Long("opponent_id"));
			var entry = other == null ? null : PvpEntry(other, JsonData.Long(division, "id"));
			if (entry == null)
			{
				return Reply.Error(400, "opponent_id", "That opponent is not in this division.");
			}
			var ship = request.Player.Store.Get("ship", JsonData.Long(JsonData.Obj(division, "setup"), "ship_id"));
			if (ship == null)
			{
				return Reply.Error(400, "division_id", "Set up a ship for this division first.");
			}
			var holdings = new Holdings(request);
			if (!holdings.Pay("pvp_tickets", 1))
			{
				return Reply.NotEnoughCurrency();
			}
			var enemyShip = JsonData.Obj(entry, "ship") ?? new JsonObject();
			var battle = JsonData.Object("type", "Pvp", "context_id", JsonData.Long(division, "id"), "opponent_name", JsonData.Str(other, "display_name"),
				"opponent_icon", JsonData.Obj(JsonData.Obj(other, "crew_avatar"), "icon"),
				"player", Unit(ship, JsonData.Str(ship, "model") ?? JsonData.Str(ship, "symbol"), 1),
				"enemy", Unit(enemyShip, JsonData.Str(enemyShip, "model") ?? "enemy", 2),
				"config", new JsonObject(), "time_limit", 180);
			ShipBattleArea.Begin(request.Player, battle, JsonData.Object("division_id", JsonData.Long(division, "id"), "opponent_id", JsonData.Long(other, "dbid")));
			return holdings.AddTo(new Actions()).Ephemeral("ship_battle", battle).Reply();
		}

		// The end of an arena battle (ship_battle/complete): a winner ranked below the beaten player takes their rank and
		// the beaten player the winner's. eph pvp{won, division_id}; upd pvp_division rank.
		public static Reply Complete(Request request, JsonObject source, bool won)
		{
			var division = request.Player.Store.Get("pvp_division", JsonData.Long(source, "division_id"));
			var other = request.Server.World.Get("public_player", JsonData.Long(source, "opponent_id"));
			var entry = other == null || division == null ? null : PvpEntry(other, JsonData.Long(division, "id"));
			var actions = new Actions();
			if (won && entry != null)
			{
				int mine = JsonData.Int(division, "player_rank");
				int theirs = JsonData.Int(entry, "rank");
				if (theirs > 0 && (mine <= 0 || theirs < mine))
				{
					division["player_rank"] = theirs;
					entry["rank"] = mine;
				}
			}
			if (division != null)
			{
				actions.Update("pvp_division", JsonData.Object("id", JsonData.Long(division, "id"), "rank", JsonData.Int(division, "player_rank")));
			}
			return actions
				.Ephemeral("pvp", JsonData.Object("won", won, "division_id", JsonData.Long(source, "division_id")))
				.Ephemeral("rewards", JsonData.Object("loot", new JsonArray()))
				.Reply();
		}
	}
}
