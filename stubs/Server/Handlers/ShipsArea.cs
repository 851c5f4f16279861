// Stand-in for the game server: ships and battle stations. Building or upgrading a ship from schematics (the world's
// ship_schematic records, whose id is the schematic item's archetype), switching the current ship, the ship for an
// event's skirmish, and seating crew at the current ship's battle stations (crew passive_status 1, passive_id the
// ship, passive_index the station).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class ShipsArea : IArea
	{
		const int InBattleStation = 1;

		public void Register(GameServer server)
		{
			server.Router.Game("POST", "ship_schematic/gain_ship", GainShip);
			server.Router.Game("POST", "ship/switch", Switch);
			server.Router.Game("POST", "ship/ship_for_event", ShipForEvent);
			server.Router.Game("POST", "battle_stations/add_crew", AddCrew);
			server.Router.Game("POST", "battle_stations/remove_crew", RemoveCrew);
			server.Router.Game("POST", "battle_stations/force_sync", ForceSync);
			server.Router.Game("POST", "battle_stations/add_crew_for_event", AddCrewForEvent);
			server.Router.Game("POST", "battle_stations/remove_crew_for_event", RemoveCrewForEvent);
		}

		// schematic_id: the player's stack of schematics. A ship they lack is built from the schematic's cost; one they
		// have goes up a level for its schematic_gain_cost_next_level. eph ship_id, upgrade.
		static Reply GainShip(Request request)
		{
			var holdings = new Holdings(request);
			var stack = holdings.Item(request.Long("schematic_id"));
			if (stack == null || JsonData.Long(stack, "quantity") <= 0)
			{
				return Holdings.Unknown("schematic_id", "schematic", request.Long("schematic_id"));
			}
			long archetypeId = JsonData.Long(stack, "archetype_id");
			var schematic = request.Server.World.Get("ship_schematic", archetypeId);
			if (schematic == null)
			{
				return Holdings.Refused("schematic_id", JsonData.Str(stack, "name") + " builds no ship.");
			}
			var design = JsonData.Obj(schematic, "ship");
			long shipArchetype = JsonData.Long(design, "archetype_id");
			var ship = request.Player.Store.Find("ship", s => JsonData.Long(s, "archetype_id") == shipArchetype);
			bool upgrade = ship != null;
			long cost = upgrade ? JsonData.Long(ship, "schematic_gain_cost_next_level") : JsonData.Long(schematic, "cost");
			if (upgrade && JsonData.Int(ship, "level") >= JsonData.Int(ship, "max_level"))
			{
				return Holdings.Refused("schematic_id", JsonData.Str(ship, "name") + " is at its highest level.");
			}
			if (cost <= 0 || holdings.CountOf(archetypeId) < cost)
			{
				return Holdings.Refused("schematic_id", "Not enough " + JsonData.Str(stack, "name") + ".");
			}
			holdings.TakeItems(archetypeId, cost);
			var actions = new Actions();
			if (upgrade)
			{
				ship["level"] = JsonData.Int(ship, "level") + 1;
				holdings.ShipChanged(ship);
				actions = holdings.Actions();
			}
			else
			{
				ship = (JsonObject)design.DeepClone();
				ship.Remove("id");
				ship["level"] = 1;
				ship["schematic_id"] = archetypeId;
				ship["schematic_icon"] = JsonData.Node(schematic["icon"]);
				ship["schematic_gain_cost_next_level"] = cost;
				if (!ship.ContainsKey("battle_stations"))
				{
					ship["battle_stations"] = new JsonArray();
				}
				if (!ship.ContainsKey("actions"))
				{
					ship["actions"] = new JsonArray();
				}
				request.Player.Store.Put("ship", ship);
				actions = holdings.Actions();
				actions.Update("character", JsonData.Object("id", JsonData.Long(holdings.Character, "id"), "ships", JsonData.Array(new[] { ship })));
			}
			return actions.Ephemeral("ship_id", JsonData.Long(ship, "id")).Ephemeral("upgrade", upgrade).Reply();
		}

		static Reply Switch(Request request)
		{
			var holdings = new Holdings(request);
			var ship = holdings.Ship(request.Long("ship_id"));
			if (ship == null)
			{
				return Holdings.Unknown("ship_id", "ship", request.Long("ship_id"));
			}
			holdings.SetCharacter("current_ship_id", JsonData.Long(ship, "id"));
			return holdings.Reply();
		}

		// The skirmish event's config for that difficulty (content.configs[difficulty]) takes the ship.
		static Reply ShipForEvent(Request request)
		{
			var ship = request.Player.Store.Get("ship", request.Long("ship_id"));
			if (ship == null)
			{
				return Holdings.Unknown("ship_id", "ship", request.Long("ship_id"));
			}
			JsonObject gameEvent;
			var config = SkirmishConfig(request, out gameEvent);
			if (config == null)
			{
				return Holdings.Unknown("instance_id", "skirmish event", request.Long("instance_id"));
			}
			config["current_ship_id"] = JsonData.Long(ship, "id");
			return SkirmishReply(request, gameEvent);
		}

		// content.configs[difficulty] of the skirmish event instance_id (made when the event has none yet).
		static JsonObject SkirmishConfig(Request request, out JsonObject gameEvent)
		{
			long instance = request.Long("instance_id");
			gameEvent = request.Player.Store.Find("event", e => JsonData.Long(e, "instance_id") == instance);
			var content = JsonData.Obj(gameEvent, "content");
			if (content == null || JsonData.Str(content, "content_type") != "skirmish")
			{
				return null;
			}
			var configs = JsonData.Obj(content, "configs");
			if (configs == null)
			{
				configs = new JsonObject();
				content["configs"] = configs;
			}
			var difficulty = request.Get("difficulty") ?? "";
			var config = JsonData.Obj(configs, difficulty);
			if (config == null)
			{
				config = JsonData.Object("current_ship_id", 0, "hull_bonus", 0, "battle_stations", new JsonArray());
				configs[difficulty] = config;
			}
			return config;
		}

		static Reply SkirmishReply(Request request, JsonObject gameEvent)
		{
			var content = JsonData.Obj(gameEvent, "content");
			var change = JsonData.Object("content_type", "skirmish", "configs", JsonData.Obj(content, "configs").DeepClone());
			return new Actions().Update("event", JsonData.Object("id", JsonData.Long(gameEvent, "id"), "content", change)).Reply();
		}

		static JsonObject CurrentShip(Holdings holdings)
		{
			return holdings.Ship(JsonData.Long(holdings.Character, "current_ship_id"));
		}

		static bool Seated(JsonObject crew, long shipId)
		{
			return JsonData.Int(crew, "passive_status") == InBattleStation && JsonData.Long(crew, "passive_id") == shipId;
		}

		static void Unseat(Holdings holdings, JsonObject crew)
		{
			crew["passive_status"] = 0;
			crew["passive_id"] = 0;
			crew["passive_index"] = 0;
			holdings.CrewChanged(crew);
		}

		// The crew member takes the current ship's station index (leaving any other station); who sat there stands up.
		static Reply AddCrew(Request request)
		{
			var holdings = new Holdings(request);
			var crew = holdings.Crew(request.Long("crew"));
			var ship = CurrentShip(holdings);
			int index = request.Int("index", -1);
			if (crew == null || JsonData.Bool(crew, "in_buy_back_state"))
			{
				return Holdings.Unknown("crew", "crew member", request.Long("crew"));
			}
			var stations = JsonData.Arr(ship, "battle_stations");
			if (stations == null || index < 0 || index >= stations.Count)
			{
				return Holdings.Refused("index", "The ship has no battle station " + index + ".");
			}
			long shipId = JsonData.Long(ship, "id");
			if (JsonData.Int(crew, "passive_status") != 0 && !Seated(crew, shipId))
			{
				return Holdings.Refused("crew", JsonData.Str(crew, "name") + " is busy.");
			}
			foreach (var other in request.Player.Store.FindAll("crew", c => c != crew && Seated(c, shipId) && JsonData.Int(c, "passive_index") == index))
			{
				Unseat(holdings, other);
			}
			crew["passive_status"] = InBattleStation;
			crew["passive_id"] = shipId;
			crew["passive_index"] = index;
			holdings.CrewChanged(crew);
			return holdings.Reply();
		}

		static Reply RemoveCrew(Request request)
		{
			var holdings = new Holdings(request);
			var crew = holdings.Crew(request.Long("crew"));
			var ship = CurrentShip(holdings);
			if (crew == null || ship == null || !Seated(crew, JsonData.Long(ship, "id")))
			{
				return Holdings.Unknown("crew", "crew member at a battle station", request.Long("crew"));
			}
			Unseat(holdings, crew);
			return holdings.Reply();
		}

		// roster_ids ("1, 4"): exactly these stay seated at the current ship's stations; the rest stand up. Listed crew
		// not yet seated take the free stations in order.
		static Reply ForceSync(Request request)
		{
			var holdings = new Holdings(request);
			var ship = CurrentShip(holdings);
			if (ship == null)
			{
				return Holdings.Refused("roster_ids", "There is no current ship.");
			}
			long shipId = JsonData.Long(ship, "id");
			var ids = request.Longs("roster_ids");
			int stations = (JsonData.Arr(ship, "battle_stations") ?? new JsonArray()).Count;
			if (ids.Count > stations)
			{
				return Holdings.Refused("roster_ids", "The ship has " + stations + " battle stations.");
			}
			var listed = new List<JsonObject>();
			foreach (var id in ids)
			{
				var crew = holdings.Crew(id);
				if (crew == null)
				{
					return Holdings.Unknown("roster_ids", "crew member", id);
				}
				if (JsonData.Int(crew, "passive_status") != 0 && !Seated(crew, shipId))
				{
					return Holdings.Refused("roster_ids", JsonData.Str(crew, "name") + " is busy.");
				}
				listed.Add(crew);
			}
			var taken = new List<int>();
			foreach (var crew in request.Player.Store.FindAll("crew", c => Seated(c, shipId)))
			{
				if (listed.Contains(crew))
				{
					taken.Add(JsonData.Int(crew, "passive_index"));
				}
				else
				{
					Unseat(holdings, crew);
				}
			}
			foreach (var crew in listed)
			{
				if (Seated(crew, shipId))
				{
					continue;
				}
				int free = 0;
				while (taken.Contains(free))
				{
					free++;
				}
				taken.Add(free);
				crew["passive_status"] = InBattleStation;
				crew["passive_id"] = shipId;
				crew["passive_index"] = free;
				holdings.CrewChanged(crew);
			}
			return holdings.Reply();
		}

		// A skirmish's own stations: its config for the difficulty lists {crew_id, ship_slot}.
		static Reply AddCrewForEvent(Request request)
		{
			return EventStations(request, true);
		}

		static Reply RemoveCrewForEvent(Request request)
		{
			return EventStations(request, false);
		}

		static Reply EventStations(Request request, bool add)
		{
			var crew = request.Player.Store.Get("crew", request.Long("crew"));
			if (crew == null)
			{
				return Holdings.Unknown("crew", "crew member", request.Long("crew"));
			}
			JsonObject gameEvent;
			var config = SkirmishConfig(request, out gameEvent);
			if (config == null)
			{
				return Holdings.Unknown("instance_id", "skirmish event", request.Long("instance_id"));
			}
			long crewId = JsonData.Long(crew, "id");
			int index = request.Int("index", -1);
			var seats = new JsonArray();
			bool found = false;
			foreach (var node in JsonData.Arr(config, "battle_stations") ?? new JsonArray())
			{
				var seat = node as JsonObject;
				if (JsonData.Long(seat, "crew_id") == crewId || (add && JsonData.Int(seat, "ship_slot") == index))
				{
					found = true;
					continue;
				}
				seats.Add(seat.DeepClone());
			}
			if (add)
			{
				if (index < 0)
				{
					return Holdings.Refused("index", "There is no battle station " + index + ".");
				}
				seats.Add(JsonData.Object("crew_id", crewId, "ship_slot", index));
			}
			else if (!found)
			{
				return Holdings.Unknown("crew", "crew member at a battle station", crewId);
			}
			config["battle_stations"] = seats;
			return SkirmishReply(request, gameEvent);
		}
	}
}
