// Stand-in for the game server: the chat the client polls (chat/subscribe), reads back (chat/history) and writes to
// (chat/publish). A player sees the galaxy channel "game", their fleet's "fleet.<id>", their squad's "squad.<id>",
// and "private.<dbid>" for each player they exchange private messages with. Messages are world "chat_message" objects.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class ChatArea : IArea
	{
		const string Private = "private";

		public void Register(GameServer server)
		{
			server.Router.Game("GET", "chat/subscribe", Subscribe);
			server.Router.Game("GET", "chat/history", History);
			server.Router.Game("GET", "chat/publish", Publish);
		}

		// eph channels, messages {channel: [{timetoken, message}]} newer than timetoken, timetoken (the newest).
		static Reply Subscribe(Request request)
		{
			long after = request.Long("timetoken");
			bool game = request.Bool("game");
			return Answer(request, after, int.MaxValue, game);
		}

		// The last count messages of each channel.
		static Reply History(Request request)
		{
			return Answer(request, 0, Math.Max(1, request.Int("count", 50)), true);
		}

		// Keeps the message (a JSON object, as the client sends it) on the channel.
		static Reply Publish(Request request)
		{
			var channel = request.Get("channel");
			var message = JsonData.Parse(request.Get("message") ?? "") as JsonObject;
			if (string.IsNullOrEmpty(channel) || message == null)
			{
				return Reply.Error(400, "message", "A channel and a message are needed.");
			}
			var stored = JsonData.Object("timetoken", NextTimetoken(request.Server), "message", message, "from_dbid", request.Identity.dbid);
			if (channel.StartsWith(Private + ".", StringComparison.Ordinal))
			{
				long to;
				if (!long.TryParse(channel.Substring(Private.Length + 1), out to))
				{
					return Reply.Error(400, "channel", "Unknown channel " + channel + ".");
				}
				stored["channel"] = Private;
				stored["to_dbid"] = to;
			}
			else if (!Channels(request).ContainsKey(channel))
			{
				return Reply.Error(403, "channel", "Not a member of " + channel + ".");
			}
			else
			{
				stored["channel"] = channel;
			}
			request.Server.World.Put("chat_message", stored);
			return new Actions().Ephemeral("timetoken", JsonData.Long(stored, "timetoken")).Reply();
		}

		static Reply Answer(Request request, long after, int count, bool game)
		{
			var channels = Channels(request);
			long me = request.Identity.dbid;
			var byChannel = new Dictionary<string, List<JsonObject>>();
			long newest = after;
			foreach (var stored in request.Server.World.All("chat_message"))
			{
				var channel = JsonData.Str(stored, "channel");
				if (channel == Private)
				{
					long from = JsonData.Long(stored, "from_dbid");
					long to = JsonData.Long(stored, "to_dbid");
					if (from != me && to != me)
					{
						continue;
					}
					channel = Private + "." + (from == me ? to : from);
					if (!channels.ContainsKey(channel))
					{
						channels[channel] = JsonData.Object("channel", channel, "chat_type", "PRIVATE", "title", from == me ? channel : JsonData.Str(JsonData.Obj(stored, "message"), "sourceName"));
					}
				}
				else if (!channels.ContainsKey(channel) || (channel == "game" && !game))
				{
					continue;
				}
				long timetoken = JsonData.Long(stored, "timetoken");
				if (timetoken <= after)
				{
					continue;
				}
				newest = Math.Max(newest, timetoken);
				List<JsonObject> list;
				if (!byChannel.TryGetValue(channel, out list))
				{
					list = new List<JsonObject>();
					byChannel[channel] = list;
				}
				list.Add(JsonData.Object("timetoken", timetoken, "message", JsonData.Obj(stored, "message")));
			}
			var messages = new JsonObject();
			foreach (var pair in byChannel)
			{
				pair.Value.Sort((a, b) => JsonData.Long(a, "timetoken").CompareTo(JsonData.Long(b, "timetoken")));
				var last = pair.Value.GetRange(Math.Max(0, pair.Value.Count - count), Math.Min(count, pair.Value.Count));
				messages[pair.Key] = JsonData.Array(last);
			}
			return new Actions()
				.Ephemeral("channels", JsonData.Array(channels.Values))
				.Ephemeral("messages", messages)
				.Ephemeral("timetoken", newest)
				.Reply();
		}

		// The channels the signed-in player belongs to: the galaxy, their fleet, their squad.
		static Dictionary<string, JsonObject> Channels(Request request)
		{
			var channels = new Dictionary<string, JsonObject>();
			channels["game"] = JsonData.Object("channel", "game", "chat_type", "GAME", "title", "Galaxy");
			var player = request.Player.Player;
			var fleet = JsonData.Obj(player, "fleet");
			if (JsonData.Long(fleet, "id") > 0)
			{
				var name = "fleet." + JsonData.Long(fleet, "id");
				channels[name] = JsonData.Object("channel", name, "chat_type", "FLEET", "title", JsonData.Str(fleet, "slabel"));
			}
			var squad = JsonData.Obj(player, "squad");
			if (JsonData.Long(squad, "id") > 0)
			{
				var name = "squad." + JsonData.Long(squad, "id");
				channels[name] = JsonData.Object("channel", name, "chat_type", "SQUAD", "title", JsonData.Str(squad, "slabel"));
			}
			return channels;
		}

		// PubNub-style: tenths of a microsecond since 1970 on the server's clock, always increasing.
		static long NextTimetoken(GameServer server)
		{
			long now = (long)(server.Clock.Seconds * 10000000);
			foreach (var stored in server.World.All("chat_message"))
			{
				now = Math.Max(now, JsonData.Long(stored, "timetoken") + 1);
			}
			return now;
		}
	}
}
