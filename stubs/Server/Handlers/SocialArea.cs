// Stand-in for the game server: friends, mail and player inspection. The player's "friend_status" objects (id = the
// other player's dbid: friend, invited, blocked, muted) make the Account's friends list; "mail" objects are friend
// requests (SOCIAL.FRIEND.INVITE) and fleet invitations (SOCIAL.FLEET.INVITE) from public players, answered once.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class SocialArea : IArea
	{
		public const string FriendInvite = "SOCIAL.FRIEND.INVITE";
		public const string FleetInvite = "SOCIAL.FLEET.INVITE";

		public void Register(GameServer server)
		{
			var r = server.Router;
			r.Game("GET", "friend/list", FriendList);
			r.Game("POST", "friend/invite", Invite);
			r.Game("POST", "friend/cancel_invite", request => SetStatus(request, "invited", false, true));
			r.Game("POST", "friend/unfriend", request => SetStatus(request, "friend", false, true));
			r.Game("POST", "friend/block", request => SetStatus(request, "blocked", true, false));
			r.Game("POST", "friend/unblock", request => SetStatus(request, "blocked", false, false));
			r.Game("POST", "friend/mute", request => SetStatus(request, "muted", true, false));
			r.Game("POST", "friend/unmute", request => SetStatus(request, "muted", false, false));
			r.Game("GET", "mailbox/list_with_body", ListWithBody);
			r.Game("POST", "mailbox/accept", request => Answer(request, true));
			r.Game("POST", "mailbox/deny", request => Answer(request, false));
			r.Game("GET", "player/inspect", Inspect);
		}

		// Friend.Player, as the friends list reads it (heartbeat: unix milliseconds of their last activity).
		static JsonObject FriendOf(Request request, JsonObject other)
		{
			return JsonData.Object("id", JsonData.Long(other, "dbid"), "dbid", JsonData.Long(other, "dbid"), "pid", JsonData.Long(other, "dbid"),
				"display_name", JsonData.Str(other, "display_name"), "online", JsonData.Long(other, "last_active_ago") < 300,
				"heartbeat", (long)((request.Clock.Seconds - JsonData.Double(other, "last_active_ago")) * 1000), "crew_avatar", JsonData.Obj(other, "crew_avatar"));
		}

		// upd player.friends: the Account's friends, from the friendships kept.
		static Actions Friends(Request request, Actions actions)
		{
			var friends = new JsonArray();
			foreach (var status in request.Player.Store.All("friend_status"))
			{
				var other = request.Server.World.Get("public_player", JsonData.Long(status, "id"));
				if (other != null && JsonData.Bool(status, "friend"))
				{
					friends.Add(FriendOf(request, other));
				}
			}
			var summary = JsonData.Object("friends", friends);
			request.Player.Player["friends"] = summary;
			return actions.Replace("player", JsonData.Object("id", JsonData.Long(request.Player.Player, "id"), "friends", summary));
		}

		// upd player.mailbox: the unanswered mail and, of it, the friend requests.
		static Actions Mailbox(Request request, Actions actions)
		{
			var open = request.Player.Store.FindAll("mail", m => !JsonData.Bool(m, "answered"));
			int friends = open.FindAll(m => JsonData.Str(m, "reason") == FriendInvite).Count;
			var counts = JsonData.Object("received", open.Count, "reasons", JsonData.Object("friends", friends));
			request.Player.Player["mailbox"] = counts;
			int fleetInvites = open.FindAll(m => JsonData.Str(m, "reason") == FleetInvite).Count;
			var invites = JsonData.Object("received", fleetInvites);
			request.Player.Player["fleet_invite"] = invites;
			return actions.Update("player", JsonData.Object("id", JsonData.Long(request.Player.Player, "id"), "mailbox", counts, "fleet_invite", invites));
		}

		static JsonObject Status(Request request, long dbid, bool make)
		{
			var status = request.Player.Store.Get("friend_status", dbid);
			if (status == null && make)
			{
				status = request.Player.Store.Put("friend_status", JsonData.Object("id", dbid));
			}
			return status;
		}

		static JsonObject Other(Request request)
		{
			if (request.Has("name") && !request.Has("dbid"))
			{
				var name = request.Get("name") ?? "";
				return request.Server.World.Find("public_player", p => string.Equals(JsonData.Str(p, "display_name"), name.Trim(), StringComparison.OrdinalIgnoreCase));
			}
			return request.Server.World.Get("public_player", request.Long("dbid"));
		}

		static Reply FriendList(Request request)
		{
			return Friends(request, new Actions()).Reply();
		}

		// A friend request to a player who is not yet a friend, nor asked.
		static Reply Invite(Request request)
		{
			var other = Other(request);
			if (other == null)
			{
				return Reply.Error(404, request.Has("name") ? "name" : "dbid", "There is no such player.");
			}
			var status = Status(request, JsonData.Long(other, "dbid"), true);
			if (JsonData.Bool(status, "friend"))
			{
				return Reply.Error(400, "dbid", JsonData.Str(other, "display_name") + " is already your friend.");
			}
			if (JsonData.Bool(status, "invited"))
			{
				return Reply.Error(400, "dbid", "You have already asked " + JsonData.Str(other, "display_name") + ".");
			}
			status["invited"] = true;
			return Friends(request, new Actions()).Reply();
		}

		// Sets or clears one of the player's marks on another (must it be set to be cleared: it must).
		static Reply SetStatus(Request request, string key, bool value, bool mustBeSet)
		{
			var other = Other(request);
			if (other == null)
			{
				return Reply.Error(404, "dbid", "There is no such player.");
			}
			var status = Status(request, JsonData.Long(other, "dbid"), true);
			if (mustBeSet && !JsonData.Bool(status, key))
			{
				return Reply.Error(400, "dbid", "There is nothing to undo with " + JsonData.Str(other, "display_name") + ".");
			}
			status[key] = value;
			return Friends(request, new Actions()).Reply();
		}

		// MessageDetails, as the friend and fleet lists read them (created: unix seconds; expires: seconds from now).
		static JsonObject Message(Request request, JsonObject mail)
		{
			var from = request.Server.World.Get("public_player", JsonData.Long(mail, "from_dbid"));
			var sender = JsonData.Object("id", JsonData.Long(from, "dbid"), "dbid", JsonData.Long(from, "dbid"), "display_name", JsonData.Str(from, "display_name"),
				"crew_avatar", JsonData.Obj(from, "crew_avatar"));
			var message = JsonData.Object("id", JsonData.Long(mail, "id"), "subject", JsonData.Str(mail, "subject"), "body", JsonData.Str(mail, "body"),
				"from_screen_name", JsonData.Str(from, "display_name") ?? "", "created", (long)(request.Clock.Seconds - JsonData.Double(mail, "created_ago")), "expires", JsonData.Long(mail, "expires_in"), "player", sender);
			var fleet = request.Server.World.Get("fleet", JsonData.Long(mail, "fleet_id"));
			if (fleet != null)
			{
				message["reward_details"] = FleetArea.Details(request, fleet);
			}
			return message;
		}

		// eph msgs: the unanswered mail of that reason (none: all), from offset, count at most.
		static Reply ListWithBody(Request request)
		{
			var reason = request.Get("reason");
			var mail = request.Player.Store.FindAll("mail", m => !JsonData.Bool(m, "answered") && (string.IsNullOrEmpty(reason) || JsonData.Str(m, "reason") == reason));
			int offset = Math.Min(mail.Count, Math.Max(0, request.Int("offset")));
			int count = Math.Min(mail.Count - offset, Math.Max(1, request.Int("count", 20)));
			var msgs = new List<JsonObject>();
			foreach (var m in mail.GetRange(offset, count))
			{
				msgs.Add(Message(request, m));
			}
			return Mailbox(request, new Actions()).Ephemeral("msgs", JsonData.Array(msgs)).Reply();
		}

		// Accepting a friend request makes a friend; a fleet invitation joins its fleet; denying answers it with nothing.
		static Reply Answer(Request request, bool accept)
		{
			var mail = request.Player.Store.Get("mail", request.Long("id"));
			if (mail == null || JsonData.Bool(mail, "answered"))
			{
				return Reply.Error(404, "id", "There is no message " + request.Get("id") + ".");
			}
			var actions = new Actions();
			if (accept && JsonData.Str(mail, "reason") == FriendInvite)
			{
				var status = Status(request, JsonData.Long(mail, "from_dbid"), true);
				status["friend"] = true;
				status["invited"] = false;
				Friends(request, actions);
			}
			else if (accept && JsonData.Str(mail, "reason") == FleetInvite)
			{
				var refused = FleetArea.AcceptInvitation(request, JsonData.Long(mail, "fleet_id"), actions);
				if (refused != null)
				{
					return refused;
				}
			}
			mail["answered"] = true;
			return Mailbox(request, actions).Reply();
		}

		// eph player: a public player (PlayerPublic), with the player's marks on them.
		static Reply Inspect(Request request)
		{
			long dbid = request.Long("player_id");
			var other = request.Server.World.Get("public_player", dbid);
			if (other == null)
			{
				return Reply.Error(404, "player_id", "There is no player " + request.Get("player_id") + ".");
			}
			var status = Status(request, dbid, false);
			var friendStatus = JsonData.Object("blocked", JsonData.Bool(status, "blocked"), "muted", JsonData.Bool(status, "muted"));
			if (JsonData.Bool(status, "friend"))
			{
				friendStatus["friendship"] = JsonData.Object("dbid", dbid);
			}
			if (JsonData.Bool(status, "invited"))
			{
				friendStatus["invitation"] = JsonData.Object("dbid", dbid);
			}
			var character = JsonData.Object("id", dbid, "display_name", JsonData.Str(other, "display_name"), "level", JsonData.Int(other, "level"),
				"crew_avatar", JsonData.Obj(other, "crew_avatar"), "crew", new JsonArray());
			var fleet = request.Server.World.Get("fleet", JsonData.Long(other, "fleet_id"));
			var fleetInfo = fleet == null ? JsonData.Object("id", 0) : JsonData.Object("id", JsonData.Long(fleet, "id"), "slabel", JsonData.Str(fleet, "name"),
				"rank", JsonData.Str(other, "fleet_rank") ?? FleetArea.Member, "enrollment", JsonData.Str(fleet, "enrollment"), "nicon_index", JsonData.Int(fleet, "icon_index"));
			long ago = JsonData.Long(other, "last_active_ago");
			var player = JsonData.Object("id", dbid, "dbid", dbid, "lang", JsonData.Str(other, "lang") ?? "en", "character", character, "fleet", fleetInfo,
				"fleet_eligible", fleet == null, "friend_status", friendStatus, "online_status", JsonData.Object("online", ago < 300, "lastSeen", ago));
			return new Actions().Ephemeral("player", player).Reply();
		}
	}
}
