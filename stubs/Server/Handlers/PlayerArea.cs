// Stand-in for the game server: the player (the whole Account with its Character), the tutorials' state, and what the
// client asks on its way into the game. The Character's lists are objects of their own types in the store.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class PlayerArea : IArea
	{
		// store type -> the Character's key that lists them
		public static readonly Dictionary<string, string> CharacterLists = new Dictionary<string, string>
		{
			{ "crew", "crew" },
			{ "ship", "ships" },
			{ "item", "items" },
			{ "mission", "accepted_missions" },
			{ "event", "events" },
			{ "faction", "factions" },
			{ "daily_activity", "daily_activities" },
			{ "dispute", "disputes" },
			{ "dispute_history", "dispute_histories" },
			{ "voyage", "voyage" },
			{ "voyage_description", "voyage_descriptions" },
			{ "shuttle_adventure", "shuttle_adventures" },
			{ "starbase", "starbase" },
			{ "starbase_room", "starbase_rooms" },
			{ "fleet_activity", "fleet_activities" },
			{ "pvp_division", "pvp_divisions" },
			{ "gauntlet", "gauntlets" },
			{ "boss_fight", "boss_fights" },
			{ "cryo_collection", "cryo_collections" },
			{ "season", "seasons" }
		};

		public void Register(GameServer server)
		{
			server.Router.Game("GET", "player", Player);
			server.Router.Game("*", "tutorial/list", TutorialList);
			server.Router.Game("POST", "tutorial/set_state", TutorialSetState);
		}

		// The Character with its lists filled from the store (the events as the client reads them).
		public static JsonObject WholeCharacter(PlayerState player, ServerClock clock)
		{
			var character = (JsonObject)player.Character.DeepClone();
			foreach (var list in CharacterLists)
			{
				var objects = player.Store.All(list.Key);
				if (list.Key == "event")
				{
					objects = objects.ConvertAll(e => EventsArea.Shown(e, player, clock));
				}
				if (objects.Count > 0 || !character.ContainsKey(list.Value))
				{
					character[list.Value] = JsonData.Array(objects);
				}
			}
			return character;
		}

		public static JsonObject WholeAccount(PlayerState player, ServerClock clock)
		{
			var account = (JsonObject)player.Player.DeepClone();
			account["character"] = WholeCharacter(player, clock);
			return account;
		}

		// The server's config, then the whole player, as GET player answers.
		public static Actions WholePlayer(GameServer server, PlayerState player)
		{
			var actions = new Actions();
			var config = server.World.First("config");
			if (config != null)
			{
				actions.Update("config", config);
			}
			actions.Update("player", WholeAccount(player, server.Clock));
			return actions;
		}

		static Reply Player(Request request)
		{
			return WholePlayer(request.Server, request.Player).Reply();
		}

		// The tutorial state machines (world "tutorial" objects) and the tutorial events waiting for this player, once.
		static Reply TutorialList(Request request)
		{
			var events = new JsonArray();
			foreach (var pending in request.Player.Store.All("tutorial_event"))
			{
				events.Add(JsonData.Object("args", JsonData.Obj(pending, "args")));
				request.Player.Store.Remove("tutorial_event", JsonData.Long(pending, "id"));
			}
			return new Actions()
				.Ephemeral("tutorials", JsonData.Array(request.Server.World.All("tutorial")))
				.Ephemeral("events", events)
				.Reply();
		}

		// Keeps the state in the Character's "tutorials" list ({symbol, state}), which the client reads whole.
		static Reply TutorialSetState(Request request)
		{
			var symbol = request.Get("symbol");
			var state = request.Get("state");
			if (string.IsNullOrEmpty(symbol) || state == null)
			{
				return Reply.Error(400, "symbol", "A tutorial symbol and a state are needed.");
			}
			var character = request.Player.Character;
			var tutorials = JsonData.Arr(character, "tutorials");
			if (tutorials == null)
			{
				tutorials = new JsonArray();
				character["tutorials"] = tutorials;
			}
			JsonObject progress = null;
			foreach (var entry in tutorials)
			{
				if (JsonData.Str(entry as JsonObject, "symbol") == symbol)
				{
					progress = (JsonObject)entry;
				}
			}
			if (progress == null)
			{
				progress = JsonData.Object("symbol", symbol);
				tutorials.Add(progress);
			}
			progress["state"] = state;
			return new Actions().Update("character", JsonData.Object("id", JsonData.Long(character, "id"), "tutorials", tutorials)).Reply();
		}
	}
}
