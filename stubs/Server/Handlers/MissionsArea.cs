// Stand-in for the game server: missions and their quests (the player's "mission" objects, shown to the client as the
// Character's accepted_missions), away-team conflicts (the Character's active_conflict, played on the world's
// conflict_quest records), cadet challenges (the Character's cadet_schedule; the world's cadet_mission records) and
// disputes (the player's "dispute" objects; the world's mission_template records hold the missions they give).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class MissionsArea : IArea
	{
		// Mission.State, Quest.Status, Conflict.ConflictStatus as the client numbers them
		const int MissionUnstarted = 0;
		const int MissionStarted = 1;
		const int MissionCompleted = 2;
		const int MissionResolved = 3;
		const int QuestUnstarted = 0;
		const int QuestStarted = 1;
		const int ConflictStarted = 1;
		const int ConflictSucceeded = 2;
		const int ConflictFailed = 3;
		const int MissionKindCadet = 1;

		public void Register(GameServer server)
		{
			server.Router.Game("GET", "mission/conflict_info", ConflictInfo);
			server.Router.Game("GET", "mission/info", Info);
			server.Router.Game("POST", "mission/start_quest", StartQuest);
			server.Router.Game("POST", "mission/quest_choice", QuestChoice);
			server.Router.Game("POST", "mission/complete_animation", CompleteAnimation);
			server.Router.Game("POST", "mission/start_conflict", StartConflict);
			server.Router.Game("POST", "mission/conflict_choice", ConflictChoice);
			server.Router.Game("POST", "mission/complete_conflict", CompleteConflict);
			server.Router.Game("POST", "mission/double_rewards", DoubleRewards);
			server.Router.Game("POST", "mission/enter_cadet", EnterCadet);
			server.Router.Game("GET", "cadet", Cadet);
			server.Router.Game("POST", "dispute/accept", DisputeAccept);
			server.Router.Game("POST", "dispute/start_resolution", DisputeStartResolution);
		}

		// ---- missions and quests ----

		// A quest of the player's missions by id, with the mission that holds it.
		public static JsonObject FindQuest(PlayerState player, long questId, out JsonObject mission)
		{
			foreach (var candidate in player.Store.All("mission"))
			{
				foreach (var node in JsonData.Arr(candidate, "quests") ?? new JsonArray())
				{
					var quest = node as JsonObject;
					if (quest != null && JsonData.Long(quest, "id") == questId)
					{
						mission = candidate;
						return quest;
					}
				}
			}
			mission = null;
			return null;
		}

		static JsonObject Definition(Request request, long questId)
		{
			return request.Server.World.Get("conflict_quest", questId);
		}

		static bool IsCurrent(JsonObject mission, long questId)
		{
			return JsonData.Long(JsonData.Obj(mission, "current_quest"), "id") == questId;
		}

		// The whole quest as the client reads it: its definition, the player's mastery levels and lock, its mission.
		static JsonObject FullQuest(Request request, JsonObject mission, JsonObject quest)
		{
			long questId = JsonData.Long(quest, "id");
			var definition = Definition(request, questId) ?? request.Server.World.Get("narrative_quest", questId);
			var full = definition != null ? (JsonObject)definition.DeepClone() : JsonData.Object("id", questId);
			foreach (var key in new[] { "symbol", "name", "quest_type", "action", "locked", "mastery_levels" })
			{
				if (quest[key] != null)
				{
					full[key] = quest[key].DeepClone();
				}
			}
			full["mission_id"] = JsonData.Long(mission, "id");
			full["cadet"] = JsonData.Int(mission, "type") == MissionKindCadet;
			var current = JsonData.Obj(mission, "current_quest");
			full["status"] = IsCurrent(mission, questId) ? JsonData.Int(current, "status") : QuestUnstarted;
			return full;
		}

		// A mission as the Character's list of accepted missions shows it (added there when new).
		public static Actions MissionUpdate(Actions actions, PlayerState player, JsonObject mission)
		{
			var character = player.Character;
			return actions.Update("character", JsonData.Object("id", JsonData.Long(character, "id"), "accepted_missions", JsonData.Array(new[] { mission })));
		}

		// eph: the conflict quest's fields (place, stages, challenges, mastery levels...).
		static Reply ConflictInfo(Request request)
		{
			JsonObject mission;
			long questId = request.Long("quest_id");
			var quest = FindQuest(request.Player, questId, out mission);
			if (quest == null || Definition(request, questId) == null)
			{
				return Reply.Error(404, "quest_id", "There is no away mission " + questId + ".");
			}
			var actions = new Actions();
			foreach (var pair in FullQuest(request, mission, quest))
			{
				// an ephemeral reply's "action" is its own kind: the quest's action text cannot go along
				if (pair.Key != "action")
				{
					actions.Ephemeral(pair.Key, pair.Value == null ? null : pair.Value.DeepClone());
				}
			}
			return actions.Reply();
		}

		// upd mission(s) by id (mission_id, mission_ids[]) or symbol: the player's own, else one the world offers (shown,
		// not taken on).
		static Reply Info(Request request)
		{
			var ids = request.Longs("mission_ids");
			if (request.Has("mission_id") || request.Has("id"))
			{
				ids.Add(request.Long("mission_id", request.Long("id")));
			}
			var found = new List<JsonObject>();
			foreach (var id in ids)
			{
				var mission = request.Player.Store.Get("mission", id) ?? Offered(request, request.Server.World.Get("mission_template", id));
				if (mission == null)
				{
					return Reply.Error(404, "mission_id", "There is no mission " + id + ".");
				}
				found.Add(mission);
			}
			var symbol = request.Get("mission_symbol");
			if (symbol != null)
			{
				var mission = request.Player.Store.Find("mission", m => JsonData.Str(m, "symbol") == symbol)
					?? Offered(request, request.Server.World.Find("mission_template", m => JsonData.Str(m, "symbol") == symbol));
				if (mission == null)
				{
					return Reply.Error(404, "mission_symbol", "There is no mission '" + symbol + "'.");
				}
				found.Add(mission);
			}
			if (found.Count == 0)
			{
				return Reply.Error(400, "mission_id", "Which mission?");
			}
			// the client looks fetched missions up among the Character's missions
			var character = request.Player.Character;
			return new Actions().Update("character", JsonData.Object("id", JsonData.Long(character, "id"), "accepted_missions", JsonData.Array(found))).Reply();
		}

		// A mission the world offers, as the player sees it before taking it on; a dispute's resolution mission not taken
		// shows as not the one under way (RESOLVED, no quest to play: the client looks for the resolution under way among
		// them).
		static JsonObject Offered(Request request, JsonObject template)
		{
			if (template == null || DisputeResolvedBy(request.Player, JsonData.Long(template, "id")) == null)
			{
				return template;
			}
			var shown = (JsonObject)template.DeepClone();
			shown["state"] = MissionResolved;
			shown["current_quest"] = null;
			return shown;
		}

		// The mission's current quest starts (and the mission with it): upd mission (current_quest whole, status started).
		static Reply StartQuest(Request request)
		{
			JsonObject mission;
			long questId = request.Long("quest_id");
			var quest = FindQuest(request.Player, questId, out mission);
			if (quest == null || !IsCurrent(mission, questId))
			{
				return Reply.Error(400, "quest_id", "Quest " + questId + " is not waiting to be started.");
			}
			var current = JsonData.Obj(mission, "current_quest");
			if (JsonData.Int(current, "status") == QuestUnstarted)
			{
				current["status"] = QuestStarted;
			}
			if (JsonData.Int(mission, "state") == MissionUnstarted)
			{
				mission["state"] = MissionStarted;
			}
			var full = FullQuest(request, mission, quest);
			foreach (var pair in full)
			{
				current[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
			}
			return MissionUpdate(new Actions(), request.Player, mission).Reply();
		}

		// A narrative quest's answer: the screen's response (the screen id names the responses it offers, the index is
		// among them) is kept on the quest's path and its rewards handed out; a path that no compiled path goes on from
		// completes the quest.
		static Reply QuestChoice(Request request)
		{
			JsonObject mission;
			long questId = request.Long("quest_id");
			var quest = FindQuest(request.Player, questId, out mission);
			var current = mission == null ? null : JsonData.Obj(mission, "current_quest");
			if (quest == null || !IsCurrent(mission, questId) || JsonData.Str(current, "quest_type") != "NarrativeQuest")
			{
				return Reply.Error(400, "quest_id", "Quest " + questId + " is not a narrative under way.");
			}
			var screens = JsonData.Arr(current, "screens") ?? new JsonArray();
			var screenId = request.Get("screen_id") ?? "s0";
			int screen = ScreenIndex(screenId);
			var responses = screen >= 0 && screen < screens.Count ? JsonData.Arr(screens[screen] as JsonObject, "responses") : null;
			int index = request.Int("response_index");
			var offered = ResponsesOffered(screenId);
			int response = index >= 0 && index < offered.Count ? offered[index] : index;
			if (responses == null || response < 0 || response >= responses.Count)
			{
				return Reply.Error(400, "response_index", "There is no such answer on screen " + screenId + ".");
			}
			var holdings = new Holdings(request);
			holdings.GiveAll(JsonData.Arr(responses[response] as JsonObject, "loot_rewards"));
			var path = JsonData.Str(current, "current_quest_path");
			path = (string.IsNullOrEmpty(path) || path.IndexOf(',') < 0 ? "" : path + ",") + screenId + ",r" + index;
			current["current_quest_path"] = path;
			bool goesOn = false;
			foreach (var compiled in JsonData.Arr(current, "compiled_paths") ?? new JsonArray())
			{
				var way = (string)compiled;
				goesOn |= way.Length > path.Length && way.StartsWith(path + ",", StringComparison.Ordinal);
			}
			var actions = new Actions();
			if (!goesOn)
			{
				CompleteQuest(request, mission, quest, Quest(mission, questId, 0), holdings, actions, null);
			}
			MissionUpdate(actions, request.Player, mission);
			holdings.AddTo(actions);
			return holdings.AddLoot(actions).Reply();
		}

		static List<int> ResponsesOffered(string screenId)
		{
			var offered = new List<int>();
			var parts = screenId.Split('r');
			for (int i = 1; i < parts.Length; i++)
			{
				int response;
				if (int.TryParse(parts[i], out response))
				{
					offered.Add(response);
				}
			}
			return offered;
		}

		static int ScreenIndex(string screenId)
		{
			int end = 1;
			while (end < screenId.Length && char.IsDigit(screenId[end]))
			{
				end++;
			}
			int index;
			return screenId.StartsWith("s", StringComparison.Ordinal) && int.TryParse(screenId.Substring(1, end - 1), out index) ? index : 0;
		}

		// A cutscene quest played to its end is complete: upd quest, mission (the next quest current).
		static Reply CompleteAnimation(Request request)
		{
			JsonObject mission;
			long questId = request.Long("quest_id");
			var quest = FindQuest(request.Player, questId, out mission);
			var current = mission == null ? null : JsonData.Obj(mission, "current_quest");
			if (quest == null || !IsCurrent(mission, questId) || JsonData.Str(current, "quest_type") != "AnimationQuest")
			{
				return Reply.Error(400, "quest_id", "Quest " + questId + " is not a cutscene under way.");
			}
			var actions = new Actions();
			var holdings = new Holdings(request);
			CompleteQuest(request, mission, quest, Quest(mission, questId, 0), holdings, actions, null);
			MissionUpdate(actions, request.Player, mission);
			holdings.AddTo(actions);
			return (holdings.Loot.Count > 0 ? holdings.AddLoot(actions) : actions).Reply();
		}

		static JsonObject Quest(JsonObject mission, long questId, int masteryLevel)
		{
			foreach (var node in JsonData.Arr(mission, "quests") ?? new JsonArray())
			{
				if (JsonData.Long(node as JsonObject, "id") == questId)
				{
					var levels = JsonData.Arr((JsonObject)node, "mastery_levels");
					return levels != null && masteryLevel >= 0 && masteryLevel < levels.Count ? levels[masteryLevel] as JsonObject : null;
				}
			}
			return null;
		}

		// A quest won at a mastery level: the level's progress goes up (a level filled opens the next one); the first win
		// of the mission's current quest marks it done and makes the next undone quest current (none left: the mission is
		// completed, and a dispute it resolves with it). Adds the mastery progress the reply shows.
		public static void CompleteQuest(Request request, JsonObject mission, JsonObject quest, JsonObject level, Holdings holdings, Actions actions, JsonObject masteryProgress)
		{
			long questId = JsonData.Long(quest, "id");
			ActivitiesArea.Progress(request, "map", actions);
			if (level != null)
			{
				var progress = JsonData.Obj(level, "progress") ?? JsonData.Object("goal_progress", 0, "goals", 1);
				level["progress"] = progress;
				var before = (JsonObject)progress.DeepClone();
				int goals = Math.Max(1, JsonData.Int(progress, "goals"));
				progress["goal_progress"] = Math.Min(goals, JsonData.Int(progress, "goal_progress") + 1);
				if (masteryProgress != null)
				{
					var levels = JsonData.Arr(quest, "mastery_levels");
					int index = levels.IndexOf(level);
					masteryProgress["progress"] = JsonData.Object("level", index, "before", before, "after", progress.DeepClone());
					var harder = index + 1 < levels.Count ? levels[index + 1] as JsonObject : null;
					if (JsonData.Int(progress, "goal_progress") >= goals && harder != null && JsonData.Bool(harder, "locked"))
					{
						harder["locked"] = false;
						masteryProgress["mastery_unlocked"] = index + 1;
					}
				}
				if (JsonData.Int(before, "goal_progress") < JsonData.Int(progress, "goal_progress"))
				{
					mission["stars_earned"] = JsonData.Int(mission, "stars_earned") + 1;
					EventsArea.ExpeditionStar(request, mission, level, actions);
				}
			}
			if (!IsCurrent(mission, questId))
			{
				return;
			}
			quest["locked"] = false;
			JsonObject next = null;
			foreach (var node in JsonData.Arr(mission, "quests") ?? new JsonArray())
			{
				if (next == null && JsonData.Bool(node as JsonObject, "locked"))
				{
					next = (JsonObject)node;
				}
			}
			if (next == null)
			{
				mission["current_quest"] = null;
				mission["state"] = MissionCompleted;
				CompleteDispute(request, mission, holdings, actions);
				return;
			}
			var definition = Definition(request, JsonData.Long(next, "id")) ?? request.Server.World.Get("narrative_quest", JsonData.Long(next, "id"));
			var current = CurrentQuest(next);
			current["place"] = JsonData.Str(definition, "place");
			mission["current_quest"] = current;
			var ways = JsonData.Arr(definition, "compiled_paths");
			if (ways != null && ways.Count > 0)
			{
				// a narrative opens before the server answers its start: it comes with its screens, on its first one
				current["screens"] = definition["screens"].DeepClone();
				current["compiled_paths"] = ways.DeepClone();
				current["current_quest_path"] = ((string)ways[0]).Split(',')[0];
			}
		}

		// Quests that join the mission (an expedition's phase opens): the first is its current quest once it has none.
		public static void AddQuests(JsonObject mission, JsonArray quests)
		{
			foreach (var node in quests ?? new JsonArray())
			{
				var quest = (JsonObject)node;
				JsonData.Arr(mission, "quests").Add(quest.DeepClone());
				if (JsonData.Obj(mission, "current_quest") == null)
				{
					mission["current_quest"] = CurrentQuest(quest);
					mission["state"] = MissionStarted;
				}
			}
		}

		// A mission's quest as its current quest, not started yet.
		static JsonObject CurrentQuest(JsonObject quest)
		{
			return JsonData.Object("id", JsonData.Long(quest, "id"), "quest_type", JsonData.Str(quest, "quest_type"), "symbol", JsonData.Str(quest, "symbol"),
				"name", JsonData.Str(quest, "name"), "action", JsonData.Str(quest, "action"), "status", QuestUnstarted);
		}

		// ---- away-team conflicts ----

		static JsonObject ActiveConflict(PlayerState player, long conflictId)
		{
			var conflict = JsonData.Obj(player.Character, "active_conflict");
			return conflict != null && JsonData.Long(conflict, "id") == conflictId ? conflict : null;
		}

		static JsonObject ConflictUpdate(PlayerState player)
		{
			var character = player.Character;
			var conflict = character["active_conflict"];
			return JsonData.Object("id", JsonData.Long(character, "id"), "active_conflict", conflict == null ? null : conflict.DeepClone());
		}

		// The team beams down for a conflict quest at a mastery level: its energy (a cadet challenge: a cadet ticket) is
		// spent and the conflict starts: upd character.active_conflict.
		static Reply StartConflict(Request request)
		{
			JsonObject mission;
			long questId = request.Long("quest_id");
			var quest = FindQuest(request.Player, questId, out mission);
			if (quest == null || Definition(request, questId) == null)
			{
				return Reply.Error(404, "quest_id", "There is no away mission " + questId + ".");
			}
			int mastery = request.Int("mastery_level");
			var level = Quest(mission, questId, mastery);
			if (level == null || JsonData.Bool(level, "locked"))
			{
				return Reply.Error(400, "mastery_level", JsonData.Str(quest, "name") + " is not open at that difficulty.");
			}
			var character = request.Player.Character;
			var crewIds = request.Longs("crew");
			var seen = new HashSet<long>();
			foreach (var id in crewIds)
			{
				var crew = request.Player.Store.Get("crew", id);
				if (crew == null || !seen.Add(id) || JsonData.Int(crew, "active_status") != 0)
				{
					return Reply.Error(400, "crew", "Crew " + id + " cannot join the away team.");
				}
			}
			if (crewIds.Count == 0)
			{
				return Reply.Error(400, "crew", "An away team needs crew.");
			}
			var actions = new Actions();
			bool cadet = JsonData.Int(mission, "type") == MissionKindCadet;
			if (cadet)
			{
				var tickets = JsonData.Obj(character, "cadet_tickets");
				if (JsonData.Int(tickets, "current") <= 0)
				{
					return Reply.Json(400, JsonData.Object("ecode", 300, "message", "No cadet tickets left."));
				}
				tickets["current"] = JsonData.Int(tickets, "current") - 1;
				actions.Update("character", JsonData.Object("id", JsonData.Long(character, "id"), "cadet_tickets", tickets.DeepClone()));
			}
			else if (!Energy.Spend(character, JsonData.Int(level, "energy_cost")))
			{
				return Reply.Json(400, JsonData.Object("ecode", 300, "message", "Not enough chronitons."));
			}
			else
			{
				actions.Update("character", Energy.Update(character));
			}
			var full = FullQuest(request, mission, quest);
			var crewArray = new JsonArray();
			foreach (var id in crewIds)
			{
				crewArray.Add(id);
			}
			var conflict = JsonData.Object("id", questId, "symbol", JsonData.Str(full, "symbol"), "mission_id", JsonData.Long(mission, "id"),
				"title", JsonData.Str(full, "name"), "crew", crewArray, "stages", full["stages"].DeepClone(),
				"starting_challenge_id", JsonData.Long(full, "starting_challenge_id"), "challenges", full["challenges"].DeepClone(),
				"status", ConflictStarted, "results", new JsonArray(), "text", JsonData.Str(full, "description"), "tired_crew_id", 0,
				"difficulty_modifiers", new JsonObject(), "cadet", cadet, "mastery_level", mastery);
			// a conflict left unfinished gives way to the new one
			character["active_conflict"] = null;
			actions.Update("character", ConflictUpdate(request.Player));
			character["active_conflict"] = conflict;
			actions.Update("character", ConflictUpdate(request.Player));
			return actions.Reply();
		}

		// A crew member takes on one of the challenges open now: their skill (or, untrained, their lowest at the config's
		// coefficient; tired from the last challenge, at its coefficient) plus a roll within the skill's range plus the
		// challenge's trait bonuses, against the challenge's difficulty at the conflict's mastery level. A success on a
		// challenge with no next ones wins the conflict; a failure loses it. upd character.active_conflict (its results).
		static Reply ConflictChoice(Request request)
		{
			var character = request.Player.Character;
			var conflict = ActiveConflict(request.Player, request.Long("conflict_id"));
			if (conflict == null || JsonData.Int(conflict, "status") != ConflictStarted)
			{
				return Reply.Error(400, "conflict_id", "There is no conflict under way with that id.");
			}
			long challengeId = request.Long("challenge_id");
			long crewId = request.Long("crew_id");
			JsonObject challenge = null;
			foreach (var node in JsonData.Arr(conflict, "challenges"))
			{
				if (JsonData.Long(node as JsonObject, "id") == challengeId)
				{
					challenge = (JsonObject)node;
				}
			}
			if (challenge == null || !OpenChallenges(conflict).Contains(challengeId))
			{
				return Reply.Error(400, "challenge_id", "Challenge " + challengeId + " is not open.");
			}
			bool onTeam = false;
			foreach (var node in JsonData.Arr(conflict, "crew"))
			{
				onTeam |= node != null && node.GetValue<long>() == crewId;
			}
			var crew = request.Player.Store.Get("crew", crewId);
			if (!onTeam || crew == null)
			{
				return Reply.Error(400, "crew_id", "Crew " + crewId + " is not on the away team.");
			}
			var config = JsonData.Obj(request.Server.World.First("config"), "conflict");
			int mastery = JsonData.Int(conflict, "mastery_level");
			var skills = JsonData.Obj(crew, "skills") ?? new JsonObject();
			var skill = JsonData.Obj(skills, JsonData.Str(challenge, "skill"));
			double modifier = 1;
			if (skill == null)
			{
				modifier = JsonData.Double(config, "untrained_skill_coefficient");
				foreach (var pair in skills)
				{
					var other = pair.Value as JsonObject;
					if (other != null && (skill == null || JsonData.Int(other, "core") < JsonData.Int(skill, "core")))
					{
						skill = other;
					}
				}
			}
			if (JsonData.Long(conflict, "tired_crew_id") == crewId)
			{
				modifier *= JsonData.Double(config, "tired_crew_coefficient");
			}
			int rangeMin = JsonData.Int(skill, "range_min");
			int rangeMax = Math.Max(rangeMin, JsonData.Int(skill, "range_max"));
			int roll = new Random((int)(JsonData.Long(conflict, "id") * 7919 + challengeId * 104729 + crewId)).Next(rangeMin, rangeMax + 1);
			var bonuses = new JsonArray();
			int traitBonus = 0;
			var traits = JsonData.Arr(crew, "traits");
			foreach (var node in JsonData.Arr(challenge, "trait_bonuses") ?? new JsonArray())
			{
				var bonus = (JsonObject)node;
				var trait = JsonData.Str(bonus, "trait");
				var amounts = JsonData.Arr(bonus, "bonuses");
				bool has = false;
				foreach (var t in traits ?? new JsonArray())
				{
					has |= t != null && t.GetValue<string>() == trait;
				}
				if (has && amounts != null && mastery < amounts.Count)
				{
					int value = amounts[mastery].GetValue<int>();
					traitBonus += value;
					bonuses.Add(JsonData.Object("type", "Trait", "name", trait, "value", value));
				}
			}
			int core = (int)Math.Round(JsonData.Int(skill, "core") * modifier);
			int bonusRoll = (int)Math.Round(roll * modifier);
			int competency = core + bonusRoll + traitBonus;
			var difficulties = JsonData.Arr(challenge, "difficulty_by_mastery");
			int difficulty = difficulties != null && mastery < difficulties.Count ? difficulties[mastery].GetValue<int>() : JsonData.Int(challenge, "difficulty");
			difficulty += JsonData.Int(JsonData.Obj(conflict, "difficulty_modifiers"), challengeId.ToString());
			bool success = competency >= difficulty;
			var result = JsonData.Object("id", challengeId, "crew", crewId, "competency", competency, "competency_bonus", bonusRoll,
				"min_competency_bonus", (int)Math.Round(rangeMin * modifier), "max_competency_bonus", (int)Math.Round(rangeMax * modifier),
				"bonuses_applied", bonuses, "success", success, "critical_success", false, "jackpot_claimed", false,
				"text", JsonData.Str(challenge, "name"));
			JsonData.Arr(conflict, "results").Add(result);
			conflict["tired_crew_id"] = crewId;
			var children = JsonData.Arr(challenge, "children");
			if (!success)
			{
				conflict["status"] = ConflictFailed;
			}
			else if (children == null || children.Count == 0)
			{
				conflict["status"] = ConflictSucceeded;
			}
			return new Actions().Update("character", ConflictUpdate(request.Player)).Reply();
		}

		// The challenges a crew member may take on now: the start, or after a success the next ones of the last.
		static List<long> OpenChallenges(JsonObject conflict)
		{
			var open = new List<long>();
			var results = JsonData.Arr(conflict, "results");
			if (results.Count == 0)
			{
				open.Add(JsonData.Long(conflict, "starting_challenge_id"));
				return open;
			}
			var last = (JsonObject)results[results.Count - 1];
			if (!JsonData.Bool(last, "success"))
			{
				return open;
			}
			foreach (var node in JsonData.Arr(conflict, "challenges"))
			{
				if (JsonData.Long(node as JsonObject, "id") == JsonData.Long(last, "id"))
				{
					foreach (var child in JsonData.Arr((JsonObject)node, "children") ?? new JsonArray())
					{
						open.Add(child.GetValue<long>());
					}
				}
			}
			return open;
		}

		// The away team beams back: a won conflict hands out its mastery level's rewards and counts as the quest won
		// (mastery progress, the mission's next quest); the conflict ends either way. eph rewards, progress; upd
		// character.active_conflict (none), mission.
		static Reply CompleteConflict(Request request)
		{
			var character = request.Player.Character;
			long conflictId = request.Long("conflict_id");
			var conflict = ActiveConflict(request.Player, conflictId);
			if (conflict == null)
			{
				return Reply.Error(400, "conflict_id", "There is no conflict with that id.");
			}
			int status = JsonData.Int(conflict, "status");
			if (status != ConflictSucceeded && status != ConflictFailed)
			{
				return Reply.Error(400, "conflict_id", "The conflict is not over yet.");
			}
			JsonObject mission;
			var quest = FindQuest(request.Player, conflictId, out mission);
			var actions = new Actions();
			var holdings = new Holdings(request);
			var masteryProgress = new JsonObject();
			if (status == ConflictSucceeded && quest != null)
			{
				var level = Quest(mission, conflictId, JsonData.Int(conflict, "mastery_level"));
				holdings.GiveAll(JsonData.Arr(level, "rewards"));
				holdings.GiveCharacterXp(JsonData.Long(level, "character_xp"));
				CompleteQuest(request, mission, quest, level, holdings, actions, masteryProgress);
				KeepLastRewards(mission, conflictId, level);
				MissionUpdate(actions, request.Player, mission);
			}
			character["active_conflict"] = null;
			actions.Update("character", ConflictUpdate(request.Player));
			holdings.AddTo(actions);
			holdings.AddLoot(actions);
			foreach (var pair in masteryProgress)
			{
				actions.Ephemeral(pair.Key, pair.Value.DeepClone());
			}
			return actions.Reply();
		}

		// A watched video doubles the rewards of the quest just won, once: eph rewards (the same again).
		// What mission/double_rewards doubles: the rewards of the quest last won or warped once.
		public static void KeepLastRewards(JsonObject mission, long questId, JsonObject level)
		{
			var rewards = JsonData.Arr(level, "rewards");
			mission["last_rewards"] = JsonData.Object("quest_id", questId, "rewards", rewards == null ? new JsonArray() : rewards.DeepClone(), "doubled", false);
		}

		static Reply DoubleRewards(Request request)
		{
			long questId = request.Long("quest_id");
			JsonObject mission;
			FindQuest(request.Player, questId, out mission);
			var last = mission == null ? null : JsonData.Obj(mission, "last_rewards");
			if (last == null || JsonData.Long(last, "quest_id") != questId || JsonData.Bool(last, "doubled"))
			{
				return Reply.Error(400, "quest_id", "There are no rewards of quest " + questId + " to double.");
			}
			var refusal = VideoAdViews.Refusal(request, "stt_rewarded_double_rewards");
			if (refusal != null)
			{
				return refusal;
			}
			last["doubled"] = true;
			var holdings = new Holdings(request);
			holdings.GiveAll(JsonData.Arr(last, "rewards"));
			var actions = holdings.AddTo(new Actions());
			return holdings.AddLoot(actions).Reply();
		}

		// ---- cadet challenges ----

		// upd character.cadet_schedule, as the player's data holds it.
		static Reply Cadet(Request request)
		{
			var character = request.Player.Character;
			var schedule = JsonData.Obj(character, "cadet_schedule");
			if (schedule == null)
			{
				return Reply.Error(404, "cadet", "There are no cadet challenges.");
			}
			return new Actions().Update("character", JsonData.Object("id", JsonData.Long(character, "id"), "cadet_schedule", schedule.DeepClone())).Reply();
		}

		// The cadet mission the schedule runs today joins the player's missions, with its quests: upd mission.
		static Reply EnterCadet(Request request)
		{
			long missionId = request.Long("mission_id");
			var schedule = JsonData.Obj(request.Player.Character, "cadet_schedule");
			if (JsonData.Long(schedule, "current") != missionId)
			{
				return Reply.Error(400, "mission_id", "Mission " + missionId + " is not today's cadet challenge.");
			}
			var mission = request.Player.Store.Get("mission", missionId);
			if (mission == null)
			{
				var template = request.Server.World.Get("cadet_mission", missionId);
				if (template == null)
				{
					return Reply.Error(404, "mission_id", "There is no cadet mission " + missionId + ".");
				}
				mission = request.Player.Store.Put("mission", (JsonObject)template.DeepClone());
			}
			return MissionUpdate(new Actions(), request.Player, mission).Reply();
		}

		// ---- disputes ----

		// The player takes on a dispute: it starts, and its first mission joins the player's missions: upd dispute, mission.
		static Reply DisputeAccept(Request request)
		{
			long disputeId = request.Long("dispute_id");
			var dispute = request.Player.Store.Get("dispute", disputeId);
			if (dispute == null)
			{
				return Reply.Error(404, "dispute_id", "There is no dispute " + disputeId + ".");
			}
			if (JsonData.Bool(dispute, "started"))
			{
				return Reply.Error(400, "dispute_id", "The dispute is under way already.");
			}
			dispute["started"] = true;
			var actions = new Actions().Update("character", DisputeUpdate(request.Player, dispute));
			var mission = AcceptMission(request, JsonData.Long(dispute, "first_mission"));
			if (mission != null)
			{
				MissionUpdate(actions, request.Player, mission);
			}
			return actions.Reply();
		}

		// A faction's resolution mission of a started dispute joins the player's missions, started: upd dispute, mission.
		static Reply DisputeStartResolution(Request request)
		{
			long disputeId = request.Long("dispute_id");
			long missionId = request.Long("mission_id");
			var dispute = request.Player.Store.Get("dispute", disputeId);
			if (dispute == null || !JsonData.Bool(dispute, "started"))
			{
				return Reply.Error(400, "dispute_id", "There is no dispute " + disputeId + " under way.");
			}
			bool offered = false;
			foreach (var node in JsonData.Arr(dispute, "factions") ?? new JsonArray())
			{
				offered |= JsonData.Long(node as JsonObject, "resolution_mission_id") == missionId;
			}
			if (!offered)
			{
				return Reply.Error(400, "mission_id", "Mission " + missionId + " does not resolve that dispute.");
			}
			var mission = AcceptMission(request, missionId);
			if (mission == null)
			{
				return Reply.Error(404, "mission_id", "There is no mission " + missionId + ".");
			}
			return MissionUpdate(new Actions().Update("character", DisputeUpdate(request.Player, dispute)), request.Player, mission).Reply();
		}

		// The player's dispute that mission resolves (one of its factions' resolution_mission_id), or null.
		static JsonObject DisputeResolvedBy(PlayerState player, long missionId)
		{
			return player.Store.Find("dispute", d => Resolution(d, missionId) != null);
		}

		// The faction of a dispute whose resolution mission that is.
		static JsonObject Resolution(JsonObject dispute, long missionId)
		{
			foreach (var node in JsonData.Arr(dispute, "factions") ?? new JsonArray())
			{
				if (JsonData.Long((JsonObject)node, "resolution_mission_id") == missionId)
				{
					return (JsonObject)node;
				}
			}
			return null;
		}

		// A started dispute's resolution mission done ends the dispute, won by that mission's faction: it becomes one of
		// the player's dispute histories (its desc_id, the winner, its two missions and their stars), the faction's reward
		// and the dispute's rewards are handed out, and it leaves the Character's disputes (delete of the part, which runs
		// the client's Dispute.AfterDelete: the map shows the resolution).
		static void CompleteDispute(Request request, JsonObject mission, Holdings holdings, Actions actions)
		{
			long missionId = JsonData.Long(mission, "id");
			var dispute = DisputeResolvedBy(request.Player, missionId);
			if (dispute == null || !JsonData.Bool(dispute, "started"))
			{
				return;
			}
			var winner = Resolution(dispute, missionId);
			var first = request.Player.Store.Get("mission", JsonData.Long(dispute, "first_mission"));
			var history = JsonData.Object("id", JsonData.Long(dispute, "desc_id"), "symbol", JsonData.Str(dispute, "symbol"), "name", JsonData.Str(dispute, "name"),
				"episode", JsonData.Int(dispute, "episode"), "marker", dispute["marker"], "completed", true, "faction_id", JsonData.Long(winner, "id"),
				"mission_ids", new JsonArray(JsonData.Long(dispute, "first_mission"), missionId), "exclude_from_timeline", false,
				"stars_earned", JsonData.Int(first, "stars_earned") + JsonData.Int(mission, "stars_earned"),
				"total_stars", JsonData.Int(first, "total_stars") + JsonData.Int(mission, "total_stars"));
			request.Player.Store.Put("dispute_history", history);
			request.Player.Store.Remove("dispute", JsonData.Long(dispute, "id"));
			holdings.Give(JsonData.Obj(winner, "reward"));
			holdings.GiveAll(JsonData.Arr(dispute, "rewards"));
			long characterId = JsonData.Long(request.Player.Character, "id");
			actions.Update("character", JsonData.Object("id", characterId, "dispute_histories", JsonData.Array(new[] { history })));
			actions.DeletePart("character", JsonData.Object("id", characterId, "disputes", new JsonArray(JsonData.Object("id", JsonData.Long(dispute, "id")))));
		}

		// The game keeps its disputes in the Character's list (they are not root objects it looks up by id).
		static JsonObject DisputeUpdate(PlayerState player, JsonObject dispute)
		{
			return JsonData.Object("id", JsonData.Long(player.Character, "id"), "disputes", JsonData.Array(new[] { dispute }));
		}

		// The player's mission of that id, taken from the world's templates when new, started.
		static JsonObject AcceptMission(Request request, long missionId)
		{
			var mission = request.Player.Store.Get("mission", missionId);
			if (mission == null)
			{
				var template = request.Server.World.Get("mission_template", missionId);
				if (template == null)
				{
					return null;
				}
				mission = request.Player.Store.Put("mission", (JsonObject)template.DeepClone());
			}
			if (JsonData.Int(mission, "state") == MissionUnstarted)
			{
				mission["state"] = MissionStarted;
			}
			return mission;
		}
	}

	// The Character's replay energy (chronitons) as the client counts it: with an overflow, the maximum plus the overflow;
	// else what has come back since the basis at one per `rate` seconds, up to the maximum.
	public static class Energy
	{
		public static int Balance(JsonObject character)
		{
			int max = JsonData.Int(character, "replay_energy_max");
			int overflow = JsonData.Int(character, "replay_energy_overflow");
			if (overflow > 0)
			{
				return max + overflow;
			}
			double basis = JsonData.Double(character, "seconds_from_replay_energy_basis");
			int rate = Math.Max(1, JsonData.Int(character, "replay_energy_rate"));
			return basis < 0 ? max : Math.Min(max, (int)(basis / rate));
		}

		// Takes the cost; false (and nothing taken) when there is too little.
		public static bool Spend(JsonObject character, int cost)
		{
			int balance = Balance(character);
			if (cost <= 0)
			{
				return true;
			}
			if (balance < cost)
			{
				return false;
			}
			int left = balance - cost;
			int max = JsonData.Int(character, "replay_energy_max");
			if (left > max)
			{
				character["replay_energy_overflow"] = left - max;
			}
			else
			{
				character["replay_energy_overflow"] = 0;
				character["seconds_from_replay_energy_basis"] = left == max ? -1 : left * Math.Max(1, JsonData.Int(character, "replay_energy_rate"));
			}
			return true;
		}

		// Adds chronitons to what the Character has now (past the maximum, as an overflow).
		public static void Add(JsonObject character, int amount)
		{
			int total = Balance(character) + amount;
			int max = JsonData.Int(character, "replay_energy_max");
			character["replay_energy_overflow"] = Math.Max(0, total - max);
			if (total <= max)
			{
				character["seconds_from_replay_energy_basis"] = total == max ? -1 : total * Math.Max(1, JsonData.Int(character, "replay_energy_rate"));
			}
		}

		public static JsonObject Update(JsonObject character)
		{
			return JsonData.Object("id", JsonData.Long(character, "id"), "replay_energy_overflow", JsonData.Int(character, "replay_energy_overflow"),
				"seconds_from_replay_energy_basis", JsonData.Double(character, "seconds_from_replay_energy_basis"));
		}
	}
}
