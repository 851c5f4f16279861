// Stand-in for the game server: voyages (type voyage, the Character's "voyage"; their logs are voyage_narrative by
// voyage_id and index) and the voyage on offer (voyage_description). A voyage is started, runs on the server's clock by
// its description's narrative (an event every voyages_seconds_per_narrative_event seconds: hazards checked against the
// crew's skills for antimatter, rewards found, dilemmas that wait for the captain's choice), then is recalled (home after
// as long as it has been out) or fails (no antimatter left: revived or abandoned), completes, and is claimed, which frees
// its crew.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class VoyagesArea : IArea
	{
		const int OnVoyage = 3;

		public void Register(GameServer server)
		{
			server.Router.Game("GET", "voyage/describe", Describe);
			server.Router.Game("POST", "voyage/create", Create);
			server.Router.Game("GET", "voyage/refresh", Refresh);
			server.Router.Game("GET", "voyage/summary", Summary);
			server.Router.Game("POST", "voyage/recall", Recall);
			server.Router.Game("POST", "voyage/complete", Complete);
			server.Router.Game("POST", "voyage/abandon", Abandon);
			server.Router.Game("POST", "voyage/speedup", Speedup);
			server.Router.Game("POST", "voyage/claim_rewards", ClaimRewards);
			server.Router.Game("POST", "voyage/claim_as_failed", ClaimAsFailed);
			server.Router.Game("POST", "voyage/revive", Revive);
			server.Router.Game("POST", "voyage/revive_with_item", ReviveWithItem);
			server.Router.Game("POST", "voyage/resolve_dilemma", ResolveDilemma);
			server.Router.Game("POST", "voyage/update_first_leave", UpdateFirstLeave);
		}

		static JsonObject CharacterUpdate(PlayerState player, string key, JsonObject obj)
		{
			return JsonData.Object("id", JsonData.Long(player.Character, "id"), key, JsonData.Array(new[] { obj }));
		}

		// upd voyage_description: the description of that symbol.
		static Reply Describe(Request request)
		{
			var symbol = request.Get("voyage_symbol");
			var description = request.Player.Store.Find("voyage_description", d => JsonData.Str(d, "symbol") == symbol);
			if (description == null)
			{
				return Reply.Error(404, "voyage_symbol", "There is no voyage '" + symbol + "'.");
			}
			return new Actions().Update("voyage_description", description).Reply();
		}

		static bool HasTrait(JsonObject obj, string trait)
		{
			if (string.IsNullOrEmpty(trait))
			{
				return false;
			}
			foreach (var key in new[] { "traits", "traits_hidden" })
			{
				foreach (var node in JsonData.Arr(obj, key) ?? new JsonArray())
				{
					if (node != null && node.GetValue<string>() == trait)
					{
						return true;
					}
				}
			}
			return false;
		}

		// The voyage of that description: the ship, one idle crew member per slot (each copied into its slot); its
		// antimatter (hp) is the ship's, with the config's bonus for the ship trait and for each crew trait matched.
		static Reply Create(Request request)
		{
			var player = request.Player;
			var symbol = request.Get("voyage_symbol");
			var description = player.Store.Find("voyage_description", d => JsonData.Str(d, "symbol") == symbol);
			if (description == null)
			{
				return Reply.Error(404, "voyage_symbol", "There is no voyage '" + symbol + "'.");
			}
			if (player.Store.All("voyage").Count > 0)
			{
				return Reply.Error(400, "voyage_symbol", "A voyage is under way already.");
			}
			long shipId = request.Long("ship_id");
			var ship = player.Store.Get("ship", shipId);
			if (ship == null)
			{
				return Reply.Error(400, "ship_id", "There is no ship " + shipId + ".");
			}
			var slots = JsonData.Arr(description, "crew_slots") ?? new JsonArray();
			var ids = request.Longs("crew_ids");
			if (ids.Count != slots.Count)
			{
				return Reply.Error(400, "crew_ids", "Each crew slot needs a crew member.");
			}
			Reply refusal;
			var crew = CrewDuty.Idle(player, ids, out refusal);
			if (crew == null)
			{
				return refusal;
			}
			var config = request.Server.World.First("config");
			int hp = JsonData.Int(ship, "antimatter");
			if (HasTrait(ship, JsonData.Str(description, "ship_trait")))
			{
				hp += JsonData.Int(config, "voyages_matched_ship_trait_bonus");
			}
			var voyageSlots = new JsonArray();
			var aggregates = new JsonObject();
			foreach (var skill in new[] { "command_skill", "diplomacy_skill", "engineering_skill", "security_skill", "medicine_skill", "science_skill" })
			{
				aggregates[skill] = JsonData.Object("core", 0, "range_min", 0, "range_max", 0);
			}
			for (int i = 0; i < crew.Count; i++)
			{
				var member = crew[i];
				var slot = (JsonObject)slots[i].DeepClone();
				slot["crew"] = member.DeepClone();
				voyageSlots.Add(slot);
				if (HasTrait(member, JsonData.Str(slot, "trait")))
				{
					hp += JsonData.Int(config, "voyages_matched_crew_trait_bonus");
				}
				var skills = JsonData.Obj(member, "skills");
				if (skills != null)
				{
					foreach (var pair in skills)
					{
						var total = JsonData.Obj(aggregates, pair.Key);
						var value = pair.Value as JsonObject;
						if (total == null || value == null)
						{
							continue;
						}
						foreach (var part in new[] { "core", "range_min", "range_max" })
						{
							total[part] = JsonData.Long(total, part) + JsonData.Long(value, part);
						}
					}
				}
			}
			var voyage = JsonData.Object("symbol", symbol,
				"name", string.IsNullOrEmpty(request.Get("voyage_name")) ? JsonData.Str(ship, "name") : request.Get("voyage_name"),
				"state", "started", "hp", hp, "max_hp", hp, "ship_id", shipId, "log_index", 0, "first_leave", false,
				"voyage_duration", 0, "seconds_since_last_dilemma", 0,
				"seconds_between_dilemmas", Math.Max(1, JsonData.Int(description, "seconds_between_dilemmas")),
				"skills", JsonData.Obj(description, "skills"), "skill_aggregates", aggregates, "crew_slots", voyageSlots,
				"pending_rewards", JsonData.Object("loot", new JsonArray()),
				"speedup_cost", JsonData.Obj(description, "speedup_cost"), "revive_cost", JsonData.Obj(description, "revive_cost"),
				"recall_time_left", 0, "started_at", JsonData.Timer(request.Clock, 0),
				"seconds_till_next_event", JsonData.Timer(request.Clock, EventSeconds(request)));
			player.Store.Put("voyage", voyage);
			long id = JsonData.Long(voyage, "id");
			// a new voyage's log starts empty (no entries are left under its id)
			foreach (var stale in Log(request, id))
			{
				player.Store.Remove("voyage_narrative", JsonData.Long(stale, "id"));
			}
			player.Store.Put("voyage_narrative", JsonData.Object("voyage_id", id, "index", 0, "encounter_type", "flavor", "event_time", 0,
				"text", JsonData.Str(voyage, "name") + " leaves on " + JsonData.Str(description, "name") + "."));
			var actions = new Actions();
			CrewDuty.Send(actions, crew, OnVoyage, id);
			actions.Update("character", CharacterUpdate(player, "voyage", Shown(request, voyage)));
			return actions.Reply();
		}

		// The voyage as the client reads it: how long it has been out (from when it started, while it is out and not
		// waiting at a dilemma) and since its last dilemma (all the time between dilemmas while one waits).
		static JsonObject Shown(Request request, JsonObject voyage)
		{
			var shown = (JsonObject)voyage.DeepClone();
			if (JsonData.Obj(voyage, "started_at") != null && IsState(voyage, "started") && !AtDilemma(voyage))
			{
				shown["voyage_duration"] = Math.Floor(-request.Clock.SecondsUntil(JsonData.Double(JsonData.Obj(voyage, "started_at"), "$at")));
			}
			shown["seconds_since_last_dilemma"] = AtDilemma(voyage) ? JsonData.Double(voyage, "seconds_between_dilemmas")
				: Math.Max(0, JsonData.Double(shown, "voyage_duration") - LastDilemma(Log(request, JsonData.Long(voyage, "id"))));
			shown.Remove("started_at");
			return shown;
		}

		// upd voyage; eph voyage_narrative: the voyage brought up to the server's clock and its log (new_only: the entries
		// after log_index, the last one the client has); the voyage's log_index is then the last entry sent.
		static Reply Refresh(Request request)
		{
			Reply refusal;
			var voyage = FindVoyage(request, out refusal);
			if (voyage == null)
			{
				return refusal;
			}
			Advance(request, voyage);
			var log = Log(request, JsonData.Long(voyage, "id"));
			int after = request.Bool("new_only") ? request.Int("log_index") : -1;
			if (log.Count > 0)
			{
				voyage["log_index"] = JsonData.Int(log[log.Count - 1], "index");
			}
			return new Actions()
				.Update("voyage", Shown(request, voyage))
				.Ephemeral("voyage_narrative", JsonData.Array(log.FindAll(e => JsonData.Int(e, "index") > after)))
				.Reply();
		}

		static List<JsonObject> Log(Request request, long id)
		{
			var log = request.Player.Store.FindAll("voyage_narrative", e => JsonData.Long(e, "voyage_id") == id);
			log.Sort((a, b) => JsonData.Int(a, "index").CompareTo(JsonData.Int(b, "index")));
			return log;
		}

		static JsonObject AddEntry(Request request, JsonObject voyage, List<JsonObject> log, string type, double time, string text, JsonArray crew)
		{
			var entry = JsonData.Object("voyage_id", JsonData.Long(voyage, "id"), "index", log.Count, "encounter_type", type, "event_time", (long)time,
				"text", text ?? string.Empty, "crew", crew ?? new JsonArray());
			request.Player.Store.Put("voyage_narrative", entry);
			log.Add(entry);
			return entry;
		}

		static bool AtDilemma(JsonObject voyage)
		{
			return JsonData.Str(JsonData.Obj(voyage, "dilemma"), "state") == "present";
		}

		// When the last dilemma came, by the voyage's clock (0: none yet).
		static double LastDilemma(List<JsonObject> log)
		{
			double at = 0;
			foreach (var entry in log)
			{
				if (JsonData.Str(entry, "encounter_type") == "dilemma")
				{
					at = JsonData.Double(entry, "event_time");
				}
			}
			return at;
		}

		static double EventSeconds(Request request)
		{
			return Math.Max(1, JsonData.Double(request.Server.World.First("config"), "voyages_seconds_per_narrative_event"));
		}

		// A voyage under way up to the server's clock: an event every EventSeconds of its time out, until it fails or meets
		// a dilemma, where it waits for the captain's choice.
		static void Advance(Request request, JsonObject voyage)
		{
			if (!IsState(voyage, "started") || AtDilemma(voyage))
			{
				return;
			}
			if (JsonData.Obj(voyage, "started_at") == null)
			{
				voyage["started_at"] = JsonData.Timer(request.Clock, -JsonData.Double(voyage, "voyage_duration"));
			}
			double startedAt = JsonData.Double(JsonData.Obj(voyage, "started_at"), "$at");
			double every = EventSeconds(request);
			var log = Log(request, JsonData.Long(voyage, "id"));
			double last = log.Count > 0 ? JsonData.Double(log[log.Count - 1], "event_time") : 0;
			while (IsState(voyage, "started") && !AtDilemma(voyage) && request.Clock.SecondsUntil(startedAt + last + every) <= 0)
			{
				last += every;
				voyage["voyage_duration"] = last;
				Event(request, voyage, log, last, every);
			}
			voyage["seconds_till_next_event"] = JsonData.Timer(request.Clock, request.Clock.SecondsUntil(startedAt + last + every));
		}

		// The event at that time out, by the description's narrative: a dilemma when one is due, else every hazard_every-th
		// event a hazard (a skill check of the crew's aggregate, core plus a roll in its range, against the difficulty of
		// the hours out, passed or failed for antimatter), every reward_every-th a reward found, else the voyage's flavor;
		// events other than hazards cost antimatter_per_event. The voyage fails when its antimatter runs out.
		static void Event(Request request, JsonObject voyage, List<JsonObject> log, double time, double every)
		{
			var description = request.Player.Store.Find("voyage_description", d => JsonData.Str(d, "symbol") == JsonData.Str(voyage, "symbol"));
			var narrative = JsonData.Obj(description, "narrative") ?? new JsonObject();
			long tick = (long)Math.Round(time / every);
			var random = new Random((int)(JsonData.Long(voyage, "id") * 7919 + log.Count));
			var dilemmas = JsonData.Arr(narrative, "dilemmas");
			if (dilemmas != null && dilemmas.Count > 0 && time - LastDilemma(log) >= JsonData.Double(voyage, "seconds_between_dilemmas"))
			{
				int met = log.FindAll(e => JsonData.Str(e, "encounter_type") == "dilemma").Count;
				var dilemma = (JsonObject)dilemmas[met % dilemmas.Count].DeepClone();
				dilemma["id"] = met + 1;
				dilemma["state"] = "present";
				voyage["dilemma"] = dilemma;
				AddEntry(request, voyage, log, "dilemma", time, JsonData.Str(dilemma, "log") ?? JsonData.Str(dilemma, "title"), null);
				return;
			}
			int hp = JsonData.Int(voyage, "hp");
			var rewards = JsonData.Arr(description, "potential_rewards");
			int rewardEvery = Math.Max(1, JsonData.Int(narrative, "reward_every"));
			if (tick % Math.Max(1, JsonData.Int(narrative, "hazard_every")) == 0)
			{
				var skill = HazardSkill(voyage, narrative, random);
				var aggregate = JsonData.Obj(JsonData.Obj(voyage, "skill_aggregates"), skill);
				int min = JsonData.Int(aggregate, "range_min");
				int score = JsonData.Int(aggregate, "core") + random.Next(min, Math.Max(min, JsonData.Int(aggregate, "range_max")) + 1);
				bool passed = score > 0 && score >= JsonData.Double(narrative, "hazard_difficulty_per_hour") * time / 3600;
				var check = JsonData.Object("skill", skill, "passed", passed);
				AddEntry(request, voyage, log, "hazard", time, JsonData.Str(JsonData.Obj(narrative, "hazards"), skill), CrewWith(voyage, skill))["skill_check"] = check;
				int change = passed ? JsonData.Int(narrative, "hazard_pass_antimatter") : -JsonData.Int(narrative, "hazard_fail_antimatter");
				var banner = string.Format(JsonData.Str(narrative, passed ? "hazard_passed" : "hazard_failed") ?? "{0}", Math.Abs(change));
				AddEntry(request, voyage, log, "hp_change", time, banner, null)["skill_check"] = check.DeepClone();
				hp += change;
			}
			else if (tick % rewardEvery == 0 && rewards != null && rewards.Count > 0)
			{
				var reward = (JsonObject)rewards[(int)(tick / rewardEvery % rewards.Count)];
				AddLoot(PendingLoot(voyage), reward);
				var text = string.Format(JsonData.Str(narrative, "reward_found") ?? "{0}", JsonData.Str(reward, "name"), JsonData.Long(reward, "quantity"));
				AddEntry(request, voyage, log, "reward", time, text, null)["rewards"] = new JsonArray(reward.DeepClone());
				hp -= JsonData.Int(narrative, "antimatter_per_event");
			}
			else
			{
				var flavor = JsonData.Arr(narrative, "flavor");
				AddEntry(request, voyage, log, "flavor", time, flavor == null || flavor.Count == 0 ? null : flavor[(int)(tick % flavor.Count)].GetValue<string>(), null);
				hp -= JsonData.Int(narrative, "antimatter_per_event");
			}
			voyage["hp"] = Math.Min(Math.Max(0, hp), JsonData.Int(voyage, "max_hp"));
			if (hp <= 0)
			{
				voyage["state"] = "failed";
			}
		}

		static readonly string[] sSkills = { "command_skill", "diplomacy_skill", "engineering_skill", "security_skill", "medicine_skill", "science_skill" };

		// The skill a hazard tests: the voyage's primary, its secondary or one of the others, by the narrative's chances.
		static string HazardSkill(JsonObject voyage, JsonObject narrative, Random random)
		{
			var orders = JsonData.Obj(voyage, "skills");
			var chances = JsonData.Obj(narrative, "skill_chances");
			int roll = random.Next(100);
			int primary = JsonData.Int(chances, "primary");
			int secondary = JsonData.Int(chances, "secondary");
			if (roll < primary)
			{
				return JsonData.Str(orders, "primary_skill");
			}
			if (roll < primary + secondary)
			{
				return JsonData.Str(orders, "secondary_skill");
			}
			var others = new List<string>(sSkills);
			others.Remove(JsonData.Str(orders, "primary_skill"));
			others.Remove(JsonData.Str(orders, "secondary_skill"));
			return others[Math.Min(others.Count - 1, (roll - primary - secondary) / Math.Max(1, JsonData.Int(chances, "other")))];
		}

		// The symbols of the crew on board in the slots of that skill, as a log entry names them.
		static JsonArray CrewWith(JsonObject voyage, string skill)
		{
			var crew = new JsonArray();
			foreach (var node in JsonData.Arr(voyage, "crew_slots") ?? new JsonArray())
			{
				if (JsonData.Str((JsonObject)node, "skill") == skill)
				{
					crew.Add(JsonData.Str(JsonData.Obj((JsonObject)node, "crew"), "symbol"));
				}
			}
			return crew;
		}

		static JsonArray PendingLoot(JsonObject voyage)
		{
			var pending = JsonData.Obj(voyage, "pending_rewards");
			if (pending == null)
			{
				pending = JsonData.Object("loot", new JsonArray());
				voyage["pending_rewards"] = pending;
			}
			var loot = JsonData.Arr(pending, "loot");
			if (loot == null)
			{
				loot = new JsonArray();
				pending["loot"] = loot;
			}
			return loot;
		}

		static JsonObject FindVoyage(Request request, out Reply refusal)
		{
			return FindVoyage(request, v => true, null, out refusal);
		}

		// The voyage voyage_status_id, when the call may act on it (allowed: its state); null and the refusal otherwise.
		static JsonObject FindVoyage(Request request, Predicate<JsonObject> allowed, string message, out Reply refusal)
		{
			long id = request.Long("voyage_status_id");
			var voyage = request.Player.Store.Get("voyage", id);
			refusal = null;
			if (voyage == null)
			{
				refusal = Reply.Error(404, "voyage_status_id", "There is no voyage " + id + ".");
			}
			else if (!allowed(voyage))
			{
				refusal = Reply.Error(400, "voyage_status_id", message);
			}
			return refusal == null ? voyage : null;
		}

		static JsonObject FindVoyage(Request request, string state, string message, out Reply refusal)
		{
			return FindVoyage(request, v => IsState(v, state), message, out refusal);
		}

		static bool IsState(JsonObject voyage, string state)
		{
			return JsonData.Str(voyage, "state") == state;
		}

		static Reply VoyageReply(Request request, JsonObject voyage, Actions actions)
		{
			return actions.Update("voyage", Shown(request, voyage)).Reply();
		}

		// eph voyage_summary: the rewards found, and the skill checks of the log, counted and passed by skill.
		static Reply Summary(Request request)
		{
			Reply refusal;
			var voyage = FindVoyage(request, out refusal);
			if (voyage == null)
			{
				return refusal;
			}
			long id = JsonData.Long(voyage, "id");
			var checks = new JsonObject();
			foreach (var entry in request.Player.Store.FindAll("voyage_narrative", e => JsonData.Long(e, "voyage_id") == id && JsonData.Str(e, "encounter_type") == "hazard"))
			{
				var check = JsonData.Obj(entry, "skill_check");
				var skill = JsonData.Str(check, "skill");
				if (skill == null)
				{
					continue;
				}
				var counted = JsonData.Obj(checks, skill) ?? JsonData.Object("count", 0, "passed", 0);
				counted["count"] = JsonData.Int(counted, "count") + 1;
				counted["passed"] = JsonData.Int(counted, "passed") + (JsonData.Bool(check, "passed") ? 1 : 0);
				checks[skill] = counted;
			}
			var rewards = JsonData.Obj(voyage, "pending_rewards") ?? JsonData.Object("loot", new JsonArray());
			return new Actions().Ephemeral("voyage_summary", JsonData.Object("rewards", rewards, "skill_checks", checks)).Reply();
		}

		// Turns a voyage that is out for home (its events up to now run first): it is back after as long as it has been out.
		static Reply Recall(Request request)
		{
			Reply refusal;
			var voyage = FindVoyage(request, out refusal);
			if (voyage == null)
			{
				return refusal;
			}
			Advance(request, voyage);
			if (!IsState(voyage, "started"))
			{
				return Reply.Error(400, "voyage_status_id", "Only a voyage under way can be recalled.");
			}
			voyage["voyage_duration"] = JsonData.Double(Shown(request, voyage), "voyage_duration");
			voyage["state"] = "recalled";
			voyage["recall_time_left"] = JsonData.Timer(request.Clock, JsonData.Double(voyage, "voyage_duration"));
			voyage.Remove("started_at");
			return VoyageReply(request, voyage, new Actions());
		}

		static Reply Complete(Request request)
		{
			Reply refusal;
			var voyage = FindVoyage(request, "recalled", "Only a recalled voyage completes.", out refusal);
			if (voyage == null)
			{
				return refusal;
			}
			if (JsonData.SecondsLeft(voyage, "recall_time_left", request.Clock) > 0)
			{
				return Reply.Error(400, "voyage_status_id", "The voyage is not home yet.");
			}
			voyage["state"] = "completed";
			voyage["recall_time_left"] = 0;
			return VoyageReply(request, voyage, new Actions());
		}

		// A recalled voyage is home at once, for its speed-up cost.
		static Reply Speedup(Request request)
		{
			Reply refusal;
			var voyage = FindVoyage(request, "recalled", "Only a recalled voyage can be sped up.", out refusal);
			if (voyage == null)
			{
				return refusal;
			}
			var holdings = new Holdings(request);
			if (JsonData.SecondsLeft(voyage, "recall_time_left", request.Clock) > 0 && !holdings.Pay(JsonData.Obj(voyage, "speedup_cost")))
			{
				return Reply.NotEnoughCurrency();
			}
			voyage["state"] = "completed";
			voyage["recall_time_left"] = 0;
			return VoyageReply(request, voyage, holdings.AddTo(new Actions()));
		}

		// A failed voyage (no antimatter left) is given up: it ends without its rewards.
		static Reply Abandon(Request request)
		{
			Reply refusal;
			var voyage = FindVoyage(request, "failed", "Only a failed voyage can be abandoned.", out refusal);
			if (voyage == null)
			{
				return refusal;
			}
			voyage["state"] = "completed";
			voyage["hp"] = 0;
			voyage.Remove("started_at");
			return VoyageReply(request, voyage, new Actions());
		}

		// Ends the voyage: its crew are back (idle), it and its log are gone.
		static Actions End(Request request, JsonObject voyage, Actions actions)
		{
			var player = request.Player;
			long id = JsonData.Long(voyage, "id");
			foreach (var member in player.Store.FindAll("crew", c => JsonData.Int(c, "active_status") == OnVoyage && JsonData.Long(c, "active_id") == id))
			{
				CrewDuty.Free(actions, member);
			}
			foreach (var entry in player.Store.FindAll("voyage_narrative", e => JsonData.Long(e, "voyage_id") == id))
			{
				player.Store.Remove("voyage_narrative", JsonData.Long(entry, "id"));
			}
			player.Store.Remove("voyage", id);
			var part = JsonData.Object("id", JsonData.Long(player.Character, "id"), "voyage", new JsonArray { JsonData.Object("id", id) });
			return actions.DeletePart("character", part);
		}

		// A voyage home: its rewards are handed out.
		static Reply ClaimRewards(Request request)
		{
			Reply refusal;
			var voyage = FindVoyage(request, v => IsState(v, "completed") && JsonData.Int(v, "hp") > 0, "Only a voyage that came home has rewards to claim.", out refusal);
			if (voyage == null)
			{
				return refusal;
			}
			var holdings = new Holdings(request);
			holdings.GiveAll(JsonData.Arr(JsonData.Obj(voyage, "pending_rewards"), "loot"));
			var actions = holdings.AddTo(new Actions());
			End(request, voyage, actions);
			return holdings.AddLoot(actions).Reply();
		}

		static Reply ClaimAsFailed(Request request)
		{
			Reply refusal;
			var voyage = FindVoyage(request, v => IsState(v, "completed") && JsonData.Int(v, "hp") <= 0, "Only a voyage that failed ends this way.", out refusal);
			if (voyage == null)
			{
				return refusal;
			}
			return End(request, voyage, new Actions()).Reply();
		}

		static Reply Revived(Request request, JsonObject voyage, Holdings holdings, Actions actions)
		{
			voyage["state"] = "started";
			voyage["hp"] = JsonData.Int(voyage, "max_hp");
			voyage["started_at"] = JsonData.Timer(request.Clock, -JsonData.Double(voyage, "voyage_duration"));
			voyage["seconds_till_next_event"] = JsonData.Timer(request.Clock, EventSeconds(request));
			return VoyageReply(request, voyage, holdings.AddTo(actions));
		}

		// A failed voyage goes on with its antimatter full again, for its revive cost.
		static Reply Revive(Request request)
		{
			Reply refusal;
			var voyage = FindVoyage(request, "failed", "Only a failed voyage can be revived.", out refusal);
			if (voyage == null)
			{
				return refusal;
			}
			var holdings = new Holdings(request);
			if (!holdings.Pay(JsonData.Obj(voyage, "revive_cost")))
			{
				return Reply.NotEnoughCurrency();
			}
			return Revived(request, voyage, holdings, new Actions());
		}

		// As revive, using one item of that archetype instead of the cost (the last one used up is gone).
		static Reply ReviveWithItem(Request request)
		{
			Reply refusal;
			var voyage = FindVoyage(request, "failed", "Only a failed voyage can be revived.", out refusal);
			if (voyage == null)
			{
				return refusal;
			}
			long archetype = request.Long("archetype_id");
			var item = request.Player.Store.Find("item", i => JsonData.Long(i, "archetype_id") == archetype && JsonData.Long(i, "quantity") > 0);
			if (item == null)
			{
				return Reply.Error(400, "archetype_id", "There is no item " + archetype + " to revive with.");
			}
			var holdings = new Holdings(request);
			holdings.ChangeQuantity(item, -1);
			return Revived(request, voyage, holdings, new Actions());
		}

		// The present dilemma is resolved by that option: its outro goes into the log, its rewards join the voyage's, and
		// the voyage goes on.
		static Reply ResolveDilemma(Request request)
		{
			Reply refusal;
			var voyage = FindVoyage(request, out refusal);
			if (voyage == null)
			{
				return refusal;
			}
			var dilemma = JsonData.Obj(voyage, "dilemma");
			if (dilemma == null || JsonData.Long(dilemma, "id") != request.Long("dilemma_id") || JsonData.Str(dilemma, "state") != "present")
			{
				return Reply.Error(400, "dilemma_id", "There is no dilemma " + request.Get("dilemma_id") + " to resolve.");
			}
			var resolutions = JsonData.Arr(dilemma, "resolutions") ?? new JsonArray();
			int index = request.Int("resolution_index", -1);
			if (index < 0 || index >= resolutions.Count || JsonData.Bool((JsonObject)resolutions[index], "locked"))
			{
				return Reply.Error(400, "resolution_index", "That option cannot be chosen.");
			}
			var resolution = (JsonObject)resolutions[index];
			dilemma["state"] = "resolved";
			var loot = PendingLoot(voyage);
			foreach (var node in JsonData.Arr(JsonData.Obj(dilemma, "rewards"), "loot") ?? new JsonArray())
			{
				AddLoot(loot, (JsonObject)node);
			}
			// the voyage goes on from where the dilemma stopped it
			double time = JsonData.Double(voyage, "voyage_duration");
			var outroCrew = JsonData.Arr(resolution, "outro_crew");
			AddEntry(request, voyage, Log(request, JsonData.Long(voyage, "id")), "flavor", time, JsonData.Str(resolution, "outro"), outroCrew == null ? null : (JsonArray)outroCrew.DeepClone());
			if (IsState(voyage, "started"))
			{
				voyage["started_at"] = JsonData.Timer(request.Clock, -time);
				voyage["seconds_till_next_event"] = JsonData.Timer(request.Clock, EventSeconds(request));
			}
			return VoyageReply(request, voyage, new Actions());
		}

		// A reward joins the voyage's pending loot: the same reward adds to its quantity.
		static void AddLoot(JsonArray loot, JsonObject reward)
		{
			foreach (var node in loot)
			{
				var have = (JsonObject)node;
				if (JsonData.Str(have, "type") == JsonData.Str(reward, "type") && JsonData.Long(have, "id") == JsonData.Long(reward, "id") && JsonData.Str(have, "symbol") == JsonData.Str(reward, "symbol"))
				{
					have["quantity"] = JsonData.Long(have, "quantity") + JsonData.Long(reward, "quantity");
					return;
				}
			}
			loot.Add(reward.DeepClone());
		}

		static Reply UpdateFirstLeave(Request request)
		{
			Reply refusal;
			var voyage = FindVoyage(request, out refusal);
			if (voyage == null)
			{
				return refusal;
			}
			voyage["first_leave"] = true;
			return VoyageReply(request, voyage, new Actions());
		}
	}
}
