// Stand-in for the game server: fleets and squadrons. Fleets and squads are world objects ("fleet", "squad"); their
// members are the world's public players of that fleet_id/squad_id and the player whose Account names the fleet (its
// "fleet"/"squad", as BasicFleetInfo reads them). Leaders and officers manage; a fleet's past event ranks are
// "fleet_event_result" objects.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class FleetArea : IArea
	{
		public const string Leader = "LEADER";
		public const string Officer = "OFFICER";
		public const string Member = "MEMBER";
		const string FleetInvite = "SOCIAL.FLEET.INVITE";
		// FleetError codes the client reads
		const int NotEligible = 205;
		const int RequestSubmitted = 206;

		public void Register(GameServer server)
		{
			var r = server.Router;
			r.Game("GET", "fleet/refresh", Refresh);
			r.Game("GET", "fleet/details", Details);
			r.Game("GET", "fleet/details_with_squad", DetailsWithSquad);
			r.Game("GET", "fleet/members_with_rank", MembersWithRank);
			r.Game("GET", "fleet/complete_member_info", CompleteMemberInfo);
			r.Game("GET", "fleet/squad_eligible_members", SquadEligibleMembers);
			r.Game("GET", "fleet/squads", Squads);
			r.Game("GET", "fleet/squad_leader", SquadLeader);
			r.Game("GET", "fleet/search", Search);
			r.Game("GET", "fleet/search_players", SearchPlayers);
			r.Game("GET", "fleet/check_name", CheckName);
			r.Game("POST", "fleet/create", Create);
			r.Game("POST", "fleet/create_squad", CreateSquad);
			r.Game("POST", "fleet/join", Join);
			r.Game("POST", "fleet/auto_join", AutoJoin);
			r.Game("POST", "fleet/join_squad", JoinSquad);
			r.Game("POST", "fleet/invite_by_dbid", InviteByDbid);
			r.Game("POST", "fleet/invite_by_email", InviteByEmail);
			r.Game("POST", "fleet/kick_or_leave", KickOrLeave);
			r.Game("POST", "fleet/disband", Disband);
			r.Game("POST", "fleet/promote_officer", request => SetRank(request, Officer));
			r.Game("POST", "fleet/demote_officer", request => SetRank(request, Member));
			r.Game("POST", "fleet/promote_leader", request => SetRank(request, Leader));
			r.Game("POST", "fleet/set_motd", request => Change(request, "motd", request.Get("motd")));
			r.Game("POST", "fleet/update_description", request => Change(request, "description", request.Get("description")));
			r.Game("POST", "fleet/update_settings", UpdateSettings);
			r.Game("POST", "fleet/change_enrollment_state", request => Change(request, "enrollment", (request.Get("enrollment") ?? "").ToUpperInvariant()));
			r.Game("GET", "fleet/leaderboard", LeaderboardOfEvent);
			r.Game("GET", "fleet/refresh_activities", RefreshActivities);
			r.Game("GET", "fleet/activity_contributions", ActivityContributions);
			r.Game("POST", "fleet/claim_activity", ClaimActivity);
			r.Game("POST", "fleet/claim_all_activities", ClaimAllActivities);
		}

		// ---- who is where

		public static long FleetId(PlayerState player)
		{
			return JsonData.Long(JsonData.Obj(player.Player, "fleet"), "id");
		}

		public static long SquadId(PlayerState player)
		{
			return JsonData.Long(JsonData.Obj(player.Player, "squad"), "id");
		}

		static string RankOf(PlayerState player)
		{
			return JsonData.Str(JsonData.Obj(player.Player, "fleet"), "rank");
		}

		static JsonObject FleetOf(Request request, string key)
		{
			return request.Server.World.Get("fleet", request.Long(key));
		}

		static Reply Refused(int code, string message)
		{
			return Reply.Json(400, JsonData.Object("code", code, "message", message));
		}

		static Reply UnknownFleet(Request request, string key)
		{
			return Reply.Error(404, key, "There is no fleet " + request.Get(key) + ".");
		}

		// The public players in a fleet (or a squad).
		static List<JsonObject> Others(Request request, string key, long id)
		{
			return request.Server.World.FindAll("public_player", p => id > 0 && JsonData.Long(p, key) == id);
		}

		// As PlayerBasic and FleetMember read it.
		public static JsonObject MemberOf(JsonObject other)
		{
			var avatar = JsonData.Obj(other, "crew_avatar");
			return JsonData.Object("id", JsonData.Long(other, "dbid"), "dbid", JsonData.Long(other, "dbid"), "pid", JsonData.Long(other, "dbid"),
				"display_name", JsonData.Str(other, "display_name"), "avatar", JsonData.Obj(avatar, "icon"), "level", JsonData.Int(other, "level"),
				"last_active", JsonData.Long(other, "last_active_ago"), "crew_avatar", avatar, "rank", JsonData.Str(other, "fleet_rank") ?? Member,
				"squad_rank", JsonData.Str(other, "squad_rank") ?? (JsonData.Long(other, "squad_id") > 0 ? Member : ""), "squad_id", JsonData.Long(other, "squad_id"),
				"daily_activity", JsonData.Int(other, "daily_activity"), "event_rank", JsonData.Int(other, "event_rank"));
		}

		static JsonObject MemberOf(PlayerState player)
		{
			var character = player.Character;
			var avatar = JsonData.Obj(character, "crew_avatar");
			var squad = JsonData.Obj(player.Player, "squad");
			return JsonData.Object("id", player.Dbid, "dbid", player.Dbid, "pid", player.Dbid, "display_name", JsonData.Str(character, "display_name"),
				"avatar", JsonData.Obj(avatar, "icon"), "level", JsonData.Int(character, "level"), "last_active", 0, "crew_avatar", avatar,
				"rank", RankOf(player) ?? Member, "squad_rank", JsonData.Str(squad, "rank") ?? "", "squad_id", SquadId(player), "daily_activity", 0, "event_rank", 0);
		}

		static List<JsonObject> Members(Request request, long fleetId)
		{
			var members = new List<JsonObject>();
			if (FleetId(request.Player) == fleetId)
			{
				members.Add(MemberOf(request.Player));
			}
			foreach (var other in Others(request, "fleet_id", fleetId))
			{
				members.Add(MemberOf(other));
			}
			return members;
		}

		static List<JsonObject> SquadMembers(Request request, long squadId)
		{
			return Members(request, JsonData.Long(request.Server.World.Get("squad", squadId), "fleet_id")).FindAll(m => JsonData.Long(m, "squad_id") == squadId);
		}

		// ---- the shapes the client reads

		// BasicFleetInfo, as the Account's fleet/squad keeps it, for the player of that rank.
		static JsonObject Basic(JsonObject fleet, string rank, long leader, long epoch)
		{
			return JsonData.Object("id", JsonData.Long(fleet, "id"), "slabel", JsonData.Str(fleet, "name"), "rank", rank, "epoch_time", epoch,
				"enrollment", JsonData.Str(fleet, "enrollment"), "nicon_index", JsonData.Int(fleet, "icon_index"), "nmin_level", JsonData.Int(fleet, "min_level"),
				"nleader_player_dbid", leader, "nstarbase_level", Math.Max(1, JsonData.Int(fleet, "starbase_level")));
		}

		static long LeaderOf(List<JsonObject> members)
		{
			var leader = members.Find(m => JsonData.Str(m, "rank") == Leader);
			return JsonData.Long(leader, "dbid");
		}

		// FleetDetails: the basic info, its text, size and leader.
		public static JsonObject Details(Request request, JsonObject fleet)
		{
			var members = Members(request, JsonData.Long(fleet, "id"));
			long leader = LeaderOf(members);
			var details = Basic(fleet, null, leader, 0);
			details.Remove("rank");
			details["description"] = JsonData.Str(fleet, "description") ?? "";
			details["motd"] = JsonData.Str(fleet, "motd") ?? "";
			details["rlevel"] = JsonData.Int(fleet, "rlevel");
			details["cursize"] = members.Count;
			details["maxsize"] = Math.Max(1, JsonData.Int(fleet, "maxsize"));
			details["created"] = JsonData.Long(fleet, "created");
			var leaderEntry = members.Find(m => JsonData.Long(m, "dbid") == leader);
			if (leaderEntry != null)
			{
				details["leader"] = leaderEntry.DeepClone();
			}
			return details;
		}

		static JsonObject SquadDetails(Request request, JsonObject squad)
		{
			var members = SquadMembers(request, JsonData.Long(squad, "id"));
			var leader = members.Find(m => JsonData.Str(m, "squad_rank") == Leader);
			var details = Basic(squad, null, JsonData.Long(leader, "dbid"), 0);
			details.Remove("rank");
			details["description"] = JsonData.Str(squad, "description") ?? "";
			details["cursize"] = members.Count;
			details["maxsize"] = 5;
			if (leader != null)
			{
				details["leader"] = leader.DeepClone();
			}
			return details;
		}

		// The Account's fleet and squad, from the world's fleet and squad the player is in.
		static Actions AccountFleet(Request request, Actions actions)
		{
			var player = request.Player;
			var fleet = request.Server.World.Get("fleet", FleetId(player));
			var stored = JsonData.Obj(player.Player, "fleet");
			if (fleet == null)
			{
				player.Player["fleet"] = JsonData.Object("id", 0);
				player.Player["squad"] = JsonData.Object("id", 0);
			}
			else
			{
				player.Player["fleet"] = Basic(fleet, RankOf(player) ?? Member, LeaderOf(Members(request, JsonData.Long(fleet, "id"))), JsonData.Long(stored, "epoch_time"));
				var squad = request.Server.World.Get("squad", SquadId(player));
				if (squad == null || JsonData.Long(squad, "fleet_id") != JsonData.Long(fleet, "id"))
				{
					player.Player["squad"] = JsonData.Object("id", 0);
				}
				else
				{
					var squadInfo = JsonData.Obj(player.Player, "squad");
					var members = SquadMembers(request, JsonData.Long(squad, "id"));
					player.Player["squad"] = Basic(squad, JsonData.Str(squadInfo, "rank") ?? Member, JsonData.Long(members.Find(m => JsonData.Str(m, "squad_rank") == Leader), "dbid"), 0);
				}
			}
			return actions.Update("player", JsonData.Object("id", JsonData.Long(player.Player, "id"), "fleet", player.Player["fleet"], "squad", player.Player["squad"]));
		}

		// ---- reading

		static Reply Refresh(Request request)
		{
			return AccountFleet(request, new Actions()).Reply();
		}

		static Reply Details(Request request)
		{
			var fleet = FleetOf(request, "guild_id");
			if (fleet == null)
			{
				return UnknownFleet(request, "guild_id");
			}
			return new Actions().Ephemeral("fleet", Details(request, fleet)).Reply();
		}

		static Reply DetailsWithSquad(Request request)
		{
			var fleet = FleetOf(request, "fleet_id");
			if (fleet == null)
			{
				return UnknownFleet(request, "fleet_id");
			}
			var actions = new Actions().Ephemeral("fleet", Details(request, fleet));
			var squad = request.Server.World.Get("squad", request.Long("squad_id"));
			if (squad != null)
			{
				actions.Ephemeral("squad", SquadDetails(request, squad));
			}
			return actions.Reply();
		}

		// eph fleet{members}: of that rank (rank 0: every member), per_page at most.
		static Reply MembersWithRank(Request request)
		{
			var fleet = FleetOf(request, "guild_id");
			if (fleet == null)
			{
				return UnknownFleet(request, "guild_id");
			}
			string[] ranks = { null, Leader, Officer, Member };
			int rank = request.Int("rank");
			var members = Members(request, JsonData.Long(fleet, "id")).FindAll(m => rank <= 0 || rank >= ranks.Length || JsonData.Str(m, "rank") == ranks[rank]);
			int perPage = request.Int("per_page", 50);
			return new Actions().Ephemeral("fleet", JsonData.Object("members", JsonData.Array(members.GetRange(0, Math.Min(members.Count, Math.Max(1, perPage)))))).Reply();
		}

		static Reply CompleteMemberInfo(Request request)
		{
			var fleet = FleetOf(request, "guild_id");
			if (fleet == null)
			{
				return UnknownFleet(request, "guild_id");
			}
			var squads = new List<JsonObject>();
			foreach (var squad in request.Server.World.FindAll("squad", s => JsonData.Long(s, "fleet_id") == JsonData.Long(fleet, "id")))
			{
				squads.Add(SquadDetails(request, squad));
			}
			// read at the top (GetFleetAllMembersAllSquadsResponse)
			return new Actions().Ephemeral("members", JsonData.Array(Members(request, JsonData.Long(fleet, "id")))).Ephemeral("squads", JsonData.Array(squads)).Reply();
		}

		// The fleet's members in no squad.
		static Reply SquadEligibleMembers(Request request)
		{
			var fleet = FleetOf(request, "fleet_id");
			if (fleet == null)
			{
				return UnknownFleet(request, "fleet_id");
			}
			var members = Members(request, JsonData.Long(fleet, "id")).FindAll(m => JsonData.Long(m, "squad_id") == 0);
			return new Actions().Ephemeral("fleet", JsonData.Object("members", JsonData.Array(members))).Reply();
		}

		static Reply Squads(Request request)
		{
			var fleet = FleetOf(request, "fleet_id");
			if (fleet == null)
			{
				return UnknownFleet(request, "fleet_id");
			}
			var squads = new List<JsonObject>();
			foreach (var squad in request.Server.World.FindAll("squad", s => JsonData.Long(s, "fleet_id") == JsonData.Long(fleet, "id")))
			{
				squads.Add(SquadDetails(request, squad));
			}
			return new Actions().Ephemeral("squads", JsonData.Array(squads)).Reply();
		}

		// eph squad: the squad of that member (dbid), with its leader.
		static Reply SquadLeader(Request request)
		{
			long dbid = request.Long("dbid");
			long squadId = dbid == request.Player.Dbid ? SquadId(request.Player) : JsonData.Long(request.Server.World.Get("public_player", dbid), "squad_id");
			var squad = request.Server.World.Get("squad", squadId);
			if (squad == null)
			{
				return new Actions().Ephemeral("squad", JsonData.Object("id", 0)).Reply();
			}
			return new Actions().Ephemeral("squad", SquadDetails(request, squad)).Reply();
		}

		// eph fleets: those whose name holds the term, of the enrollments asked for.
		static Reply Search(Request request)
		{
			var term = (request.Get("term") ?? "").Trim();
			var enrollments = request.List("enrollments");
			var found = new List<JsonObject>();
			foreach (var fleet in request.Server.World.All("fleet"))
			{
				var name = JsonData.Str(fleet, "name") ?? "";
				if (term.Length > 0 && name.IndexOf(term, StringComparison.OrdinalIgnoreCase) < 0)
				{
					continue;
				}
				if (enrollments.Count > 0 && !enrollments.Contains(JsonData.Str(fleet, "enrollment")))
				{
					continue;
				}
				found.Add(Details(request, fleet));
			}
			int perPage = Math.Max(1, request.Int("per_page", 20));
			int from = Math.Min(found.Count, request.Int("page") * perPage);
			return new Actions().Ephemeral("fleets", JsonData.Array(found.GetRange(from, Math.Min(perPage, found.Count - from)))).Reply();
		}

		// eph leaderboard: the public players whose name holds the text.
		static Reply SearchPlayers(Request request)
		{
			var name = (request.Get("name") ?? "").Trim();
			var found = new List<JsonObject>();
			foreach (var other in request.Server.World.All("public_player"))
			{
				if (name.Length == 0 || (JsonData.Str(other, "display_name") ?? "").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					found.Add(MemberOf(other));
				}
			}
			return new Actions().Ephemeral("leaderboard", JsonData.Array(found)).Reply();
		}

		static bool NameTaken(Request request, string name)
		{
			return request.Server.World.Find("fleet", f => string.Equals(JsonData.Str(f, "name"), name, StringComparison.OrdinalIgnoreCase)) != null
				|| request.Server.World.Find("squad", s => string.Equals(JsonData.Str(s, "name"), name, StringComparison.OrdinalIgnoreCase)) != null;
		}

		static Reply CheckName(Request request)
		{
			var name = (request.Get("name") ?? "").Trim();
			if (name.Length == 0)
			{
				return Reply.Error(400, "name", "Enter a name.");
			}
			if (NameTaken(request, name))
			{
				return Reply.Error(400, "name", "That name is taken.");
			}
			return Reply.Empty();
		}

		// ---- joining and leaving

		static void Enter(Request request, JsonObject fleet, string rank)
		{
			request.Player.Player["fleet"] = JsonData.Object("id", JsonData.Long(fleet, "id"), "rank", rank, "epoch_time", (long)request.Clock.Seconds);
			request.Player.Player["squad"] = JsonData.Object("id", 0);
		}

		static Reply Create(Request request)
		{
			var name = (request.Get("name") ?? "").Trim();
			if (FleetId(request.Player) > 0)
			{
				return Refused(NotEligible, "Leave your fleet first.");
			}
			if (name.Length == 0 || NameTaken(request, name))
			{
				return Reply.Error(400, "name", "That name is taken.");
			}
			int icon;
			int.TryParse(request.Get("icon"), out icon);
			var fleet = request.Server.World.Put("fleet", JsonData.Object("name", name, "description", request.Get("description") ?? "", "motd", "",
				"enrollment", (request.Get("enrollment") ?? "OPEN").ToUpperInvariant(), "icon_index", icon, "min_level", request.Int("min_level"),
				"starbase_level", 1, "created", (long)request.Clock.Seconds, "maxsize", 50, "rlevel", 1));
			Enter(request, fleet, Leader);
			return AccountFleet(request, new Actions()).Reply();
		}

		// OPEN: the player joins; RESTRICTED: the request is submitted (code 206); CLOSED or below the level: not eligible.
		static Reply JoinFleet(Request request, JsonObject fleet)
		{
			if (FleetId(request.Player) > 0)
			{
				return Refused(NotEligible, "Leave your fleet first.");
			}
			if (JsonData.Int(request.Player.Character, "level") < JsonData.Int(fleet, "min_level"))
			{
				return Refused(NotEligible, "Your level is below this fleet's minimum.");
			}
			var enrollment = JsonData.Str(fleet, "enrollment");
			if (enrollment == "RESTRICTED")
			{
				request.Server.World.Put("fleet_request", JsonData.Object("fleet_id", JsonData.Long(fleet, "id"), "dbid", request.Player.Dbid));
				return Refused(RequestSubmitted, "Your request to join was sent to the fleet's officers.");
			}
			if (enrollment != "OPEN")
			{
				return Refused(NotEligible, "This fleet is closed.");
			}
			Enter(request, fleet, Member);
			return AccountFleet(request, new Actions()).Reply();
		}

		static Reply Join(Request request)
		{
			var fleet = FleetOf(request, "fleet_id");
			return fleet == null ? UnknownFleet(request, "fleet_id") : JoinFleet(request, fleet);
		}

		// The first open fleet the player's level allows.
		static Reply AutoJoin(Request request)
		{
			int level = JsonData.Int(request.Player.Character, "level");
			var fleet = request.Server.World.Find("fleet", f => JsonData.Str(f, "enrollment") == "OPEN" && JsonData.Int(f, "min_level") <= level);
			return fleet == null ? Refused(NotEligible, "No open fleet takes you now.") : JoinFleet(request, fleet);
		}

		// Accepting a fleet invitation joins its fleet whatever its enrollment (the mail area calls this).
		public static Reply AcceptInvitation(Request request, long fleetId, Actions actions)
		{
			var fleet = request.Server.World.Get("fleet", fleetId);
			if (fleet == null)
			{
				return UnknownFleet(request, "id");
			}
			if (FleetId(request.Player) > 0)
			{
				return Refused(NotEligible, "Leave your fleet first.");
			}
			Enter(request, fleet, Member);
			AccountFleet(request, actions);
			return null;
		}

		static Reply JoinSquad(Request request)
		{
			var squad = request.Server.World.Get("squad", request.Long("squad_id"));
			if (squad == null || JsonData.Long(squad, "fleet_id") != FleetId(request.Player))
			{
				return Reply.Error(404, "squad_id", "There is no squadron " + request.Get("squad_id") + " in your fleet.");
			}
			if (SquadMembers(request, JsonData.Long(squad, "id")).Count >= 5)
			{
				return Refused(NotEligible, "That squadron is full.");
			}
			request.Player.Player["squad"] = JsonData.Object("id", JsonData.Long(squad, "id"), "rank", Member);
			return AccountFleet(request, new Actions()).Reply();
		}

		static Reply CreateSquad(Request request)
		{
			var fleet = FleetOf(request, "fleet_id");
			if (fleet == null || JsonData.Long(fleet, "id") != FleetId(request.Player))
			{
				return UnknownFleet(request, "fleet_id");
			}
			var name = (request.Get("name") ?? "").Trim();
			if (name.Length == 0 || NameTaken(request, name))
			{
				return Reply.Error(400, "name", "That name is taken.");
			}
			int icon;
			int.TryParse(request.Get("icon"), out icon);
			var squad = request.Server.World.Put("squad", JsonData.Object("fleet_id", JsonData.Long(fleet, "id"), "name", name, "description", request.Get("description") ?? "",
				"icon_index", icon, "enrollment", (request.Get("enrollment") ?? "OPEN").ToUpperInvariant()));
			request.Player.Player["squad"] = JsonData.Object("id", JsonData.Long(squad, "id"), "rank", Leader);
			return AccountFleet(request, new Actions()).Reply();
		}

		// guild_id: a fleet or a squad of the player's; the player's own dbid leaves it, another's kicks them (leaders and officers).
		static Reply KickOrLeave(Request request)
		{
			long id = request.Long("guild_id");
			long dbid = request.Long("dbid");
			bool squad = id != FleetId(request.Player) && id == SquadId(request.Player);
			if (id == 0 || (!squad && id != FleetId(request.Player)))
			{
				return Reply.Error(400, "guild_id", "You are not in " + id + ".");
			}
			if (dbid == request.Player.Dbid)
			{
				if (squad)
				{
					request.Player.Player["squad"] = JsonData.Object("id", 0);
				}
				else
				{
					request.Player.Player["fleet"] = JsonData.Object("id", 0);
					request.Player.Player["squad"] = JsonData.Object("id", 0);
				}
				return AccountFleet(request, new Actions()).Reply();
			}
			var other = request.Server.World.Get("public_player", dbid);
			bool allowed = squad ? JsonData.Str(JsonData.Obj(request.Player.Player, "squad"), "rank") == Leader : (RankOf(request.Player) == Leader || RankOf(request.Player) == Officer);
			if (other == null || JsonData.Long(other, squad ? "squad_id" : "fleet_id") != id)
			{
				return Reply.Error(400, "dbid", "That player is not a member.");
			}
			if (!allowed)
			{
				return Reply.Error(403, "dbid", "Only leaders and officers can dismiss members.");
			}
			other["squad_id"] = 0;
			other.Remove("squad_rank");
			if (!squad)
			{
				other["fleet_id"] = 0;
				other.Remove("fleet_rank");
			}
			return AccountFleet(request, new Actions()).Reply();
		}

		// The leader ends the fleet (or the squad): every member leaves it.
		static Reply Disband(Request request)
		{
			long id = request.Long("guild_id");
			bool squad = id != FleetId(request.Player) && id == SquadId(request.Player);
			string rank = squad ? JsonData.Str(JsonData.Obj(request.Player.Player, "squad"), "rank") : RankOf(request.Player);
			if (id == 0 || (!squad && id != FleetId(request.Player)))
			{
				return Reply.Error(400, "guild_id", "You are not in " + id + ".");
			}
			if (rank != Leader)
			{
				return Reply.Error(403, "guild_id", "Only the leader can disband.");
			}
			foreach (var other in Others(request, squad ? "squad_id" : "fleet_id", id))
			{
				other["squad_id"] = 0;
				other.Remove("squad_rank");
				if (!squad)
				{
					other["fleet_id"] = 0;
					other.Remove("fleet_rank");
				}
			}
			request.Server.World.Remove(squad ? "squad" : "fleet", id);
			request.Player.Player["squad"] = JsonData.Object("id", 0);
			if (!squad)
			{
				request.Player.Player["fleet"] = JsonData.Object("id", 0);
				foreach (var s in request.Server.World.FindAll("squad", s => JsonData.Long(s, "fleet_id") == id))
				{
					request.Server.World.Remove("squad", JsonData.Long(s, "id"));
				}
			}
			return AccountFleet(request, new Actions()).Reply();
		}

		// ---- managing

		// promote_officer / demote_officer (fleet leader), promote_leader (a fleet's or a squad's leader hands over; they become officer/member).
		static Reply SetRank(Request request, string rank)
		{
			long id = request.Long("guild_id");
			bool squad = rank == Leader && id != FleetId(request.Player) && id == SquadId(request.Player);
			var other = request.Server.World.Get("public_player", request.Long("dbid"));
			if (other == null || JsonData.Long(other, squad ? "squad_id" : "fleet_id") != id || id == 0)
			{
				return Reply.Error(400, "dbid", "That player is not a member.");
			}
			var mine = squad ? JsonData.Obj(request.Player.Player, "squad") : JsonData.Obj(request.Player.Player, "fleet");
			if (JsonData.Str(mine, "rank") != Leader)
			{
				return Reply.Error(403, "dbid", "Only the leader can change ranks.");
			}
			other[squad ? "squad_rank" : "fleet_rank"] = rank;
			if (rank == Leader)
			{
				mine["rank"] = squad ? Member : Officer;
			}
			return AccountFleet(request, new Actions()).Reply();
		}

		// A leader's or officer's change of the fleet's text or settings.
		static Reply Change(Request request, string key, string value)
		{
			var fleet = FleetOf(request, "guild_id");
			if (fleet == null)
			{
				return UnknownFleet(request, "guild_id");
			}
			if (JsonData.Long(fleet, "id") != FleetId(request.Player) || (RankOf(request.Player) != Leader && RankOf(request.Player) != Officer))
			{
				return Reply.Error(403, "guild_id", "Only the fleet's leaders and officers can change it.");
			}
			if (key == "enrollment" && value != "OPEN" && value != "RESTRICTED" && value != "CLOSED")
			{
				return Reply.Error(400, "enrollment", "Unknown enrollment " + value + ".");
			}
			fleet[key] = value ?? "";
			return AccountFleet(request, new Actions()).Reply();
		}

		static Reply UpdateSettings(Request request)
		{
			var reply = Change(request, "icon_index", null);
			if (reply.Status >= 400)
			{
				return reply;
			}
			var fleet = FleetOf(request, "guild_id");
			fleet["icon_index"] = request.Int("icon");
			fleet["min_level"] = request.Int("min_level");
			return AccountFleet(request, new Actions()).Reply();
		}

		// ---- inviting

		static Reply Invite(Request request, JsonObject fleet, long dbid)
		{
			var other = request.Server.World.Get("public_player", dbid);
			if (other == null || JsonData.Long(other, "fleet_id") > 0)
			{
				return Refused(NotEligible, "That player cannot be invited.");
			}
			request.Server.World.Put("fleet_invitation", JsonData.Object("fleet_id", JsonData.Long(fleet, "id"), "dbid", dbid, "from_dbid", request.Player.Dbid));
			return Reply.Empty();
		}

		static JsonObject InvitingFleet(Request request)
		{
			var fleet = FleetOf(request, "guild_id");
			return fleet != null && JsonData.Long(fleet, "id") == FleetId(request.Player) ? fleet : null;
		}

		// guild_id: the player's fleet, or their squad (a fleet member in no squad is invited to it).
		static Reply InviteByDbid(Request request)
		{
			long squadId = SquadId(request.Player);
			if (squadId > 0 && request.Long("guild_id") == squadId)
			{
				var member = request.Server.World.Get("public_player", request.Long("dbid"));
				if (member == null || JsonData.Long(member, "fleet_id") != FleetId(request.Player) || JsonData.Long(member, "squad_id") > 0)
				{
					return Refused(NotEligible, "That player cannot be invited to your squadron.");
				}
				request.Server.World.Put("fleet_invitation", JsonData.Object("squad_id", squadId, "dbid", JsonData.Long(member, "dbid"), "from_dbid", request.Player.Dbid));
				return Reply.Empty();
			}
			var fleet = InvitingFleet(request);
			return fleet == null ? UnknownFleet(request, "guild_id") : Invite(request, fleet, request.Long("dbid"));
		}

		static Reply InviteByEmail(Request request)
		{
			var fleet = InvitingFleet(request);
			if (fleet == null)
			{
				return UnknownFleet(request, "guild_id");
			}
			var identity = request.Server.Platform.FindByLogin(request.Get("email"));
			return identity == null ? Refused(NotEligible, "There is no player with that email.") : Invite(request, fleet, identity.dbid);
		}

		// ---- activities

		static Actions Activities(Request request, Actions actions)
		{
			return actions.Update("character", JsonData.Object("id", JsonData.Long(request.Player.Character, "id"), "fleet_activities", JsonData.Array(request.Player.Store.All("fleet_activity"))));
		}

		static Reply RefreshActivities(Request request)
		{
			if (FleetId(request.Player) == 0)
			{
				return Reply.Error(400, "fleet", "You are not in a fleet.");
			}
			return Activities(request, new Actions()).Reply();
		}

		// eph contributions: the fleet's members by their activity points.
		static Reply ActivityContributions(Request request)
		{
			var contributions = new List<JsonObject>();
			foreach (var other in Others(request, "fleet_id", FleetId(request.Player)))
			{
				contributions.Add(JsonData.Object("display_name", JsonData.Str(other, "display_name"), "crew_avatar", JsonData.Obj(other, "crew_avatar"), "points", JsonData.Int(other, "activity_points")));
			}
			contributions.Sort((a, b) => JsonData.Int(b, "points").CompareTo(JsonData.Int(a, "points")));
			return new Actions().Ephemeral("contributions", JsonData.Array(contributions)).Reply();
		}

		// Hands out the rewards of the activity's claimable milestones, once each.
		static void Claim(JsonObject activity, Holdings holdings)
		{
			foreach (var node in JsonData.Arr(activity, "milestones") ?? new JsonArray())
			{
				var milestone = (JsonObject)node;
				if (!JsonData.Bool(milestone, "claimable") || JsonData.Bool(milestone, "claimed"))
				{
					continue;
				}
				milestone["claimed"] = true;
				milestone["claimable"] = false;
				holdings.GiveAll(JsonData.Arr(milestone, "rewards"));
			}
			activity["claims_available_count"] = 0;
		}

		static Reply ClaimActivity(Request request)
		{
			var activity = request.Player.Store.Get("fleet_activity", request.Long("activity_id"));
			if (activity == null)
			{
				return Reply.Error(404, "activity_id", "There is no activity " + request.Get("activity_id") + ".");
			}
			if (JsonData.Int(activity, "claims_available_count") <= 0)
			{
				return Reply.Error(400, "activity_id", "There is nothing to claim.");
			}
			var holdings = new Holdings(request);
			Claim(activity, holdings);
			return holdings.AddLoot(Activities(request, holdings.AddTo(new Actions()))).Reply();
		}

		static Reply ClaimAllActivities(Request request)
		{
			var holdings = new Holdings(request);
			foreach (var activity in request.Player.Store.All("fleet_activity"))
			{
				Claim(activity, holdings);
			}
			return holdings.AddLoot(Activities(request, holdings.AddTo(new Actions()))).Reply();
		}

		// ---- events

		// eph: the fleet's ranks in the event at that index (0: the newest), and how many there are (none out of a fleet).
		static Reply LeaderboardOfEvent(Request request)
		{
			var results = request.Server.World.All("fleet_event_result");
			int index = request.Int("index");
			if (FleetId(request.Player) == 0)
			{
				return new Actions().Ephemeral("index", 0).Ephemeral("event_count", 0).Reply();
			}
			if (index < 0 || index >= results.Count)
			{
				return Reply.Error(400, "index", "There is no such event.");
			}
			var result = results[index];
			return new Actions()
				.Ephemeral("event_name", JsonData.Str(result, "event_name"))
				.Ephemeral("image", JsonData.Obj(result, "image"))
				.Ephemeral("member_rank", JsonData.Int(result, "member_rank"))
				.Ephemeral("squad_rank", SquadId(request.Player) > 0 ? JsonData.Int(result, "squad_rank") : 0)
				.Ephemeral("fleet_rank", JsonData.Int(result, "fleet_rank"))
				.Ephemeral("index", index)
				.Ephemeral("event_count", results.Count)
				.Reply();
		}
	}
}
