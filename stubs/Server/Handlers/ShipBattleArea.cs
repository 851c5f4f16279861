// Stand-in for the game server: ship battles. A start (for a mission's ship battle quest at a mastery level, or for
// a boss fight) takes its energy and answers the battle: the current ship (with the crew at its battle stations: their
// ship bonuses and actions) against the quest's opponent; the server keeps it as the player's "ship_battle" object
// until complete (a win hands out the mastery level's rewards and counts as the quest won) or resign. A skirmish
// event's battles start and end in the events area.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class ShipBattleArea : IArea
	{
		public const int DefaultTimeLimit = 180;
		const int BattleId = 1;

		public void Register(GameServer server)
		{
			server.Router.Game("POST", "ship_battle/start_for_quest", StartForQuest);
			server.Router.Game("POST", "ship_battle/start_for_boss_fight", StartForBossFight);
			server.Router.Game("POST", "ship_battle/complete", Complete);
			server.Router.Game("POST", "ship_battle/resign", Resign);
			server.Router.Game("GET", "ship_battle/replay_description", ReplayDescription);
		}

		// The battle a start answers becomes the player's active one (another area's start may keep its own this way).
		public static void Begin(PlayerState player, JsonObject battle, JsonObject source)
		{
			player.Store.Remove("ship_battle", BattleId);
			player.Store.Put("ship_battle", JsonData.Object("id", BattleId, "battle", battle.DeepClone(), "source", source));
		}

		static Reply StartForQuest(Request request)
		{
			long questId = request.Long("quest_id");
			JsonObject mission;
			var quest = MissionsArea.FindQuest(request.Player, questId, out mission);
			if (quest == null || JsonData.Str(quest, "quest_type") != "ShipBattleQuest")
			{
				return Holdings.Unknown("quest_id", "ship battle quest", questId);
			}
			int level = request.Int("mastery_level");
			var levels = JsonData.Arr(quest, "mastery_levels");
			var mastery = levels != null && level >= 0 && level < levels.Count ? levels[level] as JsonObject : null;
			if (mastery == null || JsonData.Obj(mastery, "opponent") == null)
			{
				return Holdings.Refused("mastery_level", JsonData.Str(quest, "name") + " has no such difficulty.");
			}
			if (JsonData.Bool(quest, "locked") || JsonData.Bool(mastery, "locked"))
			{
				return Holdings.Refused("quest_id", JsonData.Str(quest, "name") + " is locked.");
			}
			var holdings = new Holdings(request);
			var ship = holdings.Ship(JsonData.Long(holdings.Character, "current_ship_id"));
			if (ship == null)
			{
				return Holdings.Refused("quest_id", "There is no current ship.");
			}
			var roster = Roster(request, holdings, ship);
			if (roster == null)
			{
				return Holdings.Refused("roster_ids", "Those crew cannot man the battle stations.");
			}
			if (!PayEnergy(holdings, JsonData.Int(mastery, "energy_cost")))
			{
				return Reply.NotEnoughCurrency();
			}
			var opponent = JsonData.Obj(mastery, "opponent");
			var battle = JsonData.Object("type", 0, "quest_id", questId, "context_id", questId, "mastery_level", level,
				"opponent_name", JsonData.Str(opponent, "name"), "opponent_icon", opponent["icon"],
				"player", PlayerUnit(ship, roster), "enemy", OpponentUnit(opponent),
				"time_limit", quest.ContainsKey("time_limit") ? JsonData.Int(quest, "time_limit") : DefaultTimeLimit);
			battle["config"] = BattleConfig(request);
			Begin(request.Player, battle, JsonData.Object("quest_id", questId, "mission_id", JsonData.Long(mission, "id"), "mastery_level", level));
			return holdings.Actions().Ephemeral("ship_battle", battle).Reply();
		}

		// A boss fight of the Character's boss_fights: its boss (the record's "boss", an opponent) against the ship.
		static Reply StartForBossFight(Request request)
		{
			var holdings = new Holdings(request);
			long id = request.Long("boss_fight_id");
			var fight = request.Player.Store.Get("boss_fight", id);
			if (fight == null || JsonData.Obj(fight, "boss") == null)
			{
				return Holdings.Unknown("boss_fight_id", "boss fight", id);
			}
			if (fight.ContainsKey("expires_in") && JsonData.SecondsLeft(fight, "expires_in", request.Clock) <= 0)
			{
				return Holdings.Refused("boss_fight_id", "The boss fight is over.");
			}
			var ship = holdings.Ship(JsonData.Long(holdings.Character, "current_ship_id"));
			if (ship == null)
			{
				return Holdings.Refused("boss_fight_id", "There is no current ship.");
			}
			var boss = JsonData.Obj(fight, "boss");
			var battle = JsonData.Object("type", 0, "context_id", id, "opponent_name", JsonData.Str(boss, "name"), "opponent_icon", boss["icon"],
				"player", PlayerUnit(ship, Roster(request, holdings, ship) ?? new List<JsonObject>()), "enemy", OpponentUnit(boss),
				"time_limit", DefaultTimeLimit, "boss_fight", true, "config", BattleConfig(request));
			Begin(request.Player, battle, JsonData.Object("boss_fight_id", id));
			fight["attempts"] = JsonData.Int(fight, "attempts") + 1;
			return new Actions()
				.Update("character", JsonData.Object("id", JsonData.Long(holdings.Character, "id"), "boss_fights", JsonData.Array(new[] { fight })))
				.Ephemeral("ship_battle", battle)
				.Reply();
		}

		// The world config's battle settings ("ship"), as each battle carries them ({}: the client's defaults).
		public static JsonObject BattleConfig(Request request)
		{
			var config = JsonData.Obj(request.Server.World.First("config"), "ship");
			return config == null ? new JsonObject() : (JsonObject)config.DeepClone();
		}

		// The crew at the current ship's battle stations, by station; roster_ids (when sent) names them instead.
		static List<JsonObject> Roster(Request request, Holdings holdings, JsonObject ship)
		{
			long shipId = JsonData.Long(ship, "id");
			var roster = new List<JsonObject>();
			if (request.Has("roster_ids") && request.Longs("roster_ids").Count > 0)
			{
				foreach (var id in request.Longs("roster_ids"))
				{
					var crew = holdings.Crew(id);
					if (crew == null || JsonData.Int(crew, "active_status") != 0 || (JsonData.Int(crew, "passive_status") != 0 && JsonData.Long(crew, "passive_id") != shipId))
					{
						return null;
					}
					roster.Add(crew);
				}
				return roster;
			}
			roster = request.Player.Store.FindAll("crew", c => JsonData.Int(c, "passive_status") == 1 && JsonData.Long(c, "passive_id") == shipId);
			roster.Sort((a, b) => JsonData.Int(a, "passive_index").CompareTo(JsonData.Int(b, "passive_index")));
			return roster;
		}

		// A unit's stats (UnitSpec) from a ship's or an opponent's fields.
		public static JsonObject Stats(JsonObject source)
		{
			return JsonData.Object(
				"attack", JsonData.Double(source, "attack"),
				"attacks_per_second", Math.Max(0.5, JsonData.Double(source, "attacks_per_second")),
				"shield_regen", JsonData.Double(source, "shield_regen"),
				"crit_chance", JsonData.Double(source, "crit_chance"),
				"crit_bonus", JsonData.Double(source, "crit_bonus"),
				"accuracy", JsonData.Double(source, "accuracy"),
				"evasion", JsonData.Double(source, "evasion"));
		}

		// The ship with its own actions, then each stationed crew member's action; their ship_battle bonuses add up.
		public static JsonObject PlayerUnit(JsonObject ship, List<JsonObject> roster)
		{
			var actions = new JsonArray();
			foreach (var action in JsonData.Arr(ship, "actions") ?? new JsonArray())
			{
				actions.Add(action.DeepClone());
			}
			double accuracy = 0, evasion = 0, critChance = 0, critBonus = 0;
			foreach (var crew in roster)
			{
				var bonus = JsonData.Obj(crew, "ship_battle");
				accuracy += JsonData.Double(bonus, "accuracy");
				evasion += JsonData.Double(bonus, "evasion");
				critChance += JsonData.Double(bonus, "crit_chance");
				critBonus += JsonData.Double(bonus, "crit_bonus");
				var action = JsonData.Obj(crew, "action");
				if (action != null)
				{
					var own = (JsonObject)action.DeepClone();
					own["crew"] = JsonData.Long(crew, "id");
					actions.Add(own);
				}
			}
			var bonuses = JsonData.Object("attack", 0, "attacks_per_second", 0, "shield_regen", 0, "crit_chance", critChance, "crit_bonus", critBonus,
				"accuracy", accuracy, "evasion", evasion);
			return JsonData.Object("model", JsonData.Str(ship, "model") ?? JsonData.Str(ship, "symbol"), "max_shields", JsonData.Double(ship, "shields"),
				"max_hull", JsonData.Double(ship, "hull"), "seed", JsonData.Long(ship, "id"), "shields", JsonData.Double(ship, "shields"),
				"hull", JsonData.Double(ship, "hull"), "icon", ship["icon"], "stats", Stats(ship), "bonuses", bonuses, "actions", actions);
		}

		// An opponent (OpponentInfo: ship_name, ship_icon, shields, hull, stats, actions; "model" for its ship's model).
		static JsonObject OpponentUnit(JsonObject opponent)
		{
			return JsonData.Object("model", JsonData.Str(opponent, "model") ?? JsonData.Str(opponent, "ship_name"), "max_shields", JsonData.Double(opponent, "shields"),
				"max_hull", JsonData.Double(opponent, "hull"), "seed", 2, "shields", JsonData.Double(opponent, "shields"), "hull", JsonData.Double(opponent, "hull"),
				"icon", opponent["ship_icon"], "stats", Stats(opponent), "actions", JsonData.Arr(opponent, "actions") ?? new JsonArray());
		}

		// The battle's chronitons (Energy); what they leave goes into the reply.
		static bool PayEnergy(Holdings holdings, int cost)
		{
			if (!Energy.Spend(holdings.Character, cost))
			{
				return false;
			}
			if (cost > 0)
			{
				holdings.CharacterChanged("replay_energy_overflow");
				holdings.CharacterChanged("seconds_from_replay_energy_basis");
			}
			return true;
		}

		// result player_won | enemy_won | timeout; a quest battle won hands out its mastery level's rewards and counts as
		// the quest won, as a conflict does (MissionsArea.CompleteQuest): eph rewards{loot}, progress{level,before,after},
		// mastery_unlocked; upd the mission.
		static Reply Complete(Request request)
		{
			var active = request.Player.Store.Get("ship_battle", BattleId);
			if (active == null)
			{
				return Holdings.Refused("result", "There is no ship battle under way.");
			}
			var result = request.Get("result");
			if (result != "player_won" && result != "enemy_won" && result != "timeout")
			{
				return Holdings.Refused("result", "Unknown result " + result + ".");
			}
			request.Player.Store.Remove("ship_battle", BattleId);
			var holdings = new Holdings(request);
			var source = JsonData.Obj(active, "source");
			if (source != null && source.ContainsKey("division_id"))
			{
				return PvpArea.Complete(request, source, result == "player_won");
			}
			if (source != null && source.ContainsKey("instance_id"))
			{
				return EventsArea.CompleteSkirmishBattle(request, source, result == "player_won");
			}
			JsonObject mission = null;
			var quest = source != null && source.ContainsKey("quest_id") ? MissionsArea.FindQuest(request.Player, JsonData.Long(source, "quest_id"), out mission) : null;
			if (quest == null || result != "player_won")
			{
				return holdings.Actions().Ephemeral("rewards", JsonData.Object("loot", new JsonArray())).Reply();
			}
			int level = JsonData.Int(source, "mastery_level");
			var mastery = (JsonObject)JsonData.Arr(quest, "mastery_levels")[level];
			holdings.GiveAll(JsonData.Arr(mastery, "rewards"));
			holdings.GiveCharacterXp(JsonData.Long(mastery, "character_xp"));
			var actions = new Actions();
			var masteryProgress = new JsonObject();
			MissionsArea.CompleteQuest(request, mission, quest, mastery, holdings, actions, masteryProgress);
			MissionsArea.MissionUpdate(actions, request.Player, mission);
			holdings.AddLoot(holdings.AddTo(actions));
			foreach (var pair in masteryProgress)
			{
				actions.Ephemeral(pair.Key, pair.Value.DeepClone());
			}
			return actions.Reply();
		}

		static Reply Resign(Request request)
		{
			if (request.Player.Store.Get("ship_battle", BattleId) == null)
			{
				return Holdings.Refused("battle", "There is no ship battle under way.");
			}
			request.Player.Store.Remove("ship_battle", BattleId);
			return Reply.Empty();
		}

		// The quest's own fields, as ShipBattleStartPanel opens it again (less its "action", which the reply's own
		// "action": "ephemeral" holds).
		static Reply ReplayDescription(Request request)
		{
			JsonObject mission;
			var quest = MissionsArea.FindQuest(request.Player, request.Long("quest_id"), out mission);
			if (quest == null || JsonData.Str(quest, "quest_type") != "ShipBattleQuest")
			{
				return Holdings.Unknown("quest_id", "ship battle quest", request.Long("quest_id"));
			}
			var actions = new Actions();
			foreach (var pair in quest)
			{
				if (pair.Key != "action")
				{
					actions.Ephemeral(pair.Key, pair.Value);
				}
			}
			return actions.Reply();
		}
	}
}
