// Stand-in for the game server: the fleet's starbase. The player's "starbase" object (the items members donate, the
// daily donation limit) and its "starbase_room" objects (level, upgrades by level with the donations each needs).
// Donations fill a room's next upgrade; a leader or officer starts a filled upgrade, which completes when its time is
// up (sooner by a speed-up); the daily limit resets on the character's next_starbase_donation_reset.
using System;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class StarbaseArea : IArea
	{
		const double Day = 86400;

		public void Register(GameServer server)
		{
			var r = server.Router;
			r.Game("GET", "starbase/status", Status);
			r.Game("GET", "starbase/refresh_timer", RefreshTimer);
			r.Game("POST", "starbase/donate", Donate);
			r.Game("POST", "starbase/purchase_donation_limit_reset", PurchaseDonationLimitReset);
			r.Game("POST", "starbase/start_upgrade", StartUpgrade);
			r.Game("POST", "starbase/complete_upgrade", CompleteUpgrade);
			r.Game("POST", "starbase/purchase_speed_up", PurchaseSpeedUp);
			r.Game("POST", "starbase/set_recommended", SetRecommended);
		}

		static JsonObject Starbase(Request request)
		{
			return request.Player.Store.First("starbase");
		}

		static bool Manages(Request request)
		{
			var rank = JsonData.Str(JsonData.Obj(request.Player.Player, "fleet"), "rank");
			return rank == FleetArea.Leader || rank == FleetArea.Officer;
		}

		static JsonObject NextUpgrade(JsonObject room)
		{
			var upgrades = JsonData.Arr(room, "upgrades");
			int next = JsonData.Int(room, "level") + 1;
			return upgrades != null && next < upgrades.Count ? (JsonObject)upgrades[next] : null;
		}

		// Passes the day's reset and finishes nothing by itself: a finished upgrade waits for complete_upgrade.
		static void Advance(Request request)
		{
			var character = request.Player.Character;
			if (JsonData.Obj(character, "next_starbase_donation_reset") == null || JsonData.SecondsLeft(character, "next_starbase_donation_reset", request.Clock) <= 0)
			{
				character["next_starbase_donation_reset"] = JsonData.Timer(request.Clock, Day);
				var starbase = Starbase(request);
				if (starbase != null)
				{
					starbase["donations_today"] = 0;
				}
			}
		}

		// upd character.starbase, starbase_rooms: merged by id into the Character's own objects, which its panels watch.
		static Actions StarbaseAndRooms(Request request, Actions actions)
		{
			var change = JsonData.Object("id", JsonData.Long(request.Player.Character, "id"), "starbase_rooms", JsonData.Array(request.Player.Store.All("starbase_room")));
			var starbase = Starbase(request);
			if (starbase != null)
			{
				var list = new JsonArray();
				list.Add(starbase.DeepClone());
				change["starbase"] = list;
			}
			return actions.Update("character", change);
		}

		static Reply NoStarbase()
		{
			return Reply.Error(400, "starbase", "Your fleet has no starbase.");
		}

		static Reply Status(Request request)
		{
			if (Starbase(request) == null || FleetArea.FleetId(request.Player) == 0)
			{
				return NoStarbase();
			}
			Advance(request);
			return StarbaseAndRooms(request, new Actions()).Reply();
		}

		static Reply RefreshTimer(Request request)
		{
			if (Starbase(request) == null)
			{
				return NoStarbase();
			}
			Advance(request);
			var character = request.Player.Character;
			var actions = new Actions().Update("character", JsonData.Object("id", JsonData.Long(character, "id"), "next_starbase_donation_reset", JsonData.Obj(character, "next_starbase_donation_reset")));
			return StarbaseAndRooms(request, actions).Reply();
		}

		static JsonObject Room(Request request, string key)
		{
			return key == "room_type_id"
				? request.Player.Store.Find("starbase_room", r => JsonData.Long(r, "room_type_id") == request.Long(key))
				: request.Player.Store.Get("starbase_room", request.Long(key));
		}

		static Reply UnknownRoom(Request request, string key)
		{
			return Reply.Error(404, key, "There is no room " + request.Get(key) + ".");
		}

		// Gives quantity of the player's item (item_id: its archetype) to what the room's next upgrade still needs of it.
		static Reply Donate(Request request)
		{
			var starbase = Starbase(request);
			var room = Room(request, "room_id");
			if (starbase == null || FleetArea.FleetId(request.Player) == 0)
			{
				return NoStarbase();
			}
			if (room == null)
			{
				return UnknownRoom(request, "room_id");
			}
			Advance(request);
			int quantity = request.Int("quantity");
			long archetype = request.Long("item_id");
			var item = request.Player.Store.Find("item", i => JsonData.Long(i, "archetype_id") == archetype);
			var upgrade = NextUpgrade(room);
			JsonObject cost = null;
			foreach (var node in JsonData.Arr(upgrade, "cost") ?? new JsonArray())
			{
				if (JsonData.Str((JsonObject)node, "item_symbol") == JsonData.Str(item, "symbol"))
				{
					cost = (JsonObject)node;
				}
			}
			if (quantity <= 0 || item == null || JsonData.Int(item, "quantity") < quantity)
			{
				return Reply.Error(400, "quantity", "You do not have that many to give.");
			}
			if (cost == null || JsonData.Bool(room, "locked"))
			{
				return Reply.Error(400, "item_id", "This room does not need that now.");
			}
			if (quantity > JsonData.Int(cost, "quantity") - JsonData.Int(cost, "points") || quantity > JsonData.Int(starbase, "donation_limit") - JsonData.Int(starbase, "donations_today"))
			{
				return Reply.Error(400, "quantity", "That is more than the room needs or your donations left today.");
			}
			item["quantity"] = JsonData.Int(item, "quantity") - quantity;
			cost["points"] = JsonData.Int(cost, "points") + quantity;
			starbase["donations_today"] = JsonData.Int(starbase, "donations_today") + quantity;
			var items = new JsonArray();
			items.Add(item.DeepClone());
			var actions = new Actions().Update("character", JsonData.Object("id", JsonData.Long(request.Player.Character, "id"), "items", items));
			return StarbaseAndRooms(request, actions).Reply();
		}

		static Reply PurchaseDonationLimitReset(Request request)
		{
			var starbase = Starbase(request);
			if (starbase == null)
			{
				return NoStarbase();
			}
			var holdings = new Holdings(request);
			if (!holdings.Pay(JsonData.Obj(starbase, "donation_reset_cost")))
			{
				return Reply.NotEnoughCurrency();
			}
			starbase["donations_today"] = 0;
			return StarbaseAndRooms(request, holdings.AddTo(new Actions())).Reply();
		}

		// A leader or officer starts a room's upgrade once its donations are all in.
		static Reply StartUpgrade(Request request)
		{
			var room = Room(request, "room_type_id");
			if (room == null)
			{
				return UnknownRoom(request, "room_type_id");
			}
			var upgrade = NextUpgrade(room);
			if (!Manages(request))
			{
				return Reply.Error(403, "room_type_id", "Only the fleet's leaders and officers can upgrade rooms.");
			}
			if (upgrade == null || JsonData.Bool(room, "locked"))
			{
				return Reply.Error(400, "room_type_id", "This room cannot be upgraded now.");
			}
			foreach (var node in JsonData.Arr(upgrade, "cost") ?? new JsonArray())
			{
				if (JsonData.Int((JsonObject)node, "points") < JsonData.Int((JsonObject)node, "quantity"))
				{
					return Reply.Error(400, "room_type_id", "The room's donations are not all in.");
				}
			}
			room["locked"] = true;
			room["upgrade_finish_in"] = JsonData.Timer(request.Clock, JsonData.Double(upgrade, "time_to_upgrade"));
			return StarbaseAndRooms(request, new Actions()).Reply();
		}

		// The upgrade whose time is up: the room's level goes up.
		static Reply CompleteUpgrade(Request request)
		{
			var room = Room(request, "room_type_id");
			if (room == null)
			{
				return UnknownRoom(request, "room_type_id");
			}
			if (!JsonData.Bool(room, "locked") || JsonData.SecondsLeft(room, "upgrade_finish_in", request.Clock) > 0)
			{
				return Reply.Error(400, "room_type_id", "The upgrade is not finished.");
			}
			room["level"] = JsonData.Int(room, "level") + 1;
			room["locked"] = false;
			room["upgrade_finish_in"] = 0;
			return StarbaseAndRooms(request, new Actions()).Reply();
		}

		// Takes acceleration_rate seconds off an upgrade for acceleration_cost dilithium, as the room's speed-up button offers.
		static Reply PurchaseSpeedUp(Request request)
		{
			var starbase = Starbase(request);
			var room = Room(request, "room_id");
			if (starbase == null)
			{
				return NoStarbase();
			}
			if (room == null)
			{
				return UnknownRoom(request, "room_id");
			}
			double left = JsonData.SecondsLeft(room, "upgrade_finish_in", request.Clock);
			if (!JsonData.Bool(room, "locked") || left <= 0)
			{
				return Reply.Error(400, "room_id", "There is no upgrade to speed up.");
			}
			var holdings = new Holdings(request);
			if (!holdings.Pay(JsonData.Object("currency", 3, "amount", JsonData.Int(starbase, "acceleration_cost"))))
			{
				return Reply.NotEnoughCurrency();
			}
			room["upgrade_finish_in"] = JsonData.Timer(request.Clock, Math.Max(0, left - JsonData.Double(starbase, "acceleration_rate")));
			return StarbaseAndRooms(request, holdings.AddTo(new Actions())).Reply();
		}

		static Reply SetRecommended(Request request)
		{
			var room = Room(request, "room_id");
			if (room == null)
			{
				return UnknownRoom(request, "room_id");
			}
			if (!Manages(request))
			{
				return Reply.Error(403, "room_id", "Only the fleet's leaders and officers can recommend rooms.");
			}
			room["recommended"] = request.Bool("recommended");
			return StarbaseAndRooms(request, new Actions()).Reply();
		}
	}
}
