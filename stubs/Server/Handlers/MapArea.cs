// Stand-in for the game server: the sector map and travel (the Character's location, destination and navmap), planet
// scans (type "scan" in map.json: what a scan at a place finds, once each) and mission warps (a replay of a completed
// quest's mastery level for its rewards, paid in chronitons).
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class MapArea : IArea
	{
		const string PremiumPurchasable = "3";
		// Mission.Kind as the client numbers it
		const int CadetChallenge = 1;

		public void Register(GameServer server)
		{
			server.Router.Game("POST", "mission/navigate_to_place", NavigateToPlace);
			server.Router.Game("POST", "mission/arrive", Arrive);
			server.Router.Game("POST", "scan/do_scan", DoScan);
			server.Router.Game("POST", "scan/do_premium_scan", DoPremiumScan);
			server.Router.Game("POST", "scan/do_scan_with_ad", DoScanWithAd);
			server.Router.Game("POST", "mission/warp", Warp);
			server.Router.Game("POST", "mission/warp_with_ad", WarpWithAd);
		}

		public static JsonObject FindPlace(PlayerState player, string symbol)
		{
			foreach (var node in JsonData.Arr(JsonData.Obj(player.Character, "navmap"), "places") ?? new JsonArray())
			{
				var place = node as JsonObject;
				if (place != null && JsonData.Str(place, "symbol") == symbol)
				{
					return place;
				}
			}
			return null;
		}

		static JsonObject Location(JsonObject place)
		{
			return JsonData.Object("system", JsonData.Str(place, "system") ?? "", "place", JsonData.Str(place, "symbol") ?? "");
		}

		static JsonObject NoLocation()
		{
			return JsonData.Object("system", "", "place", "");
		}

		static JsonObject CharacterUpdate(PlayerState player, params string[] keys)
		{
			var character = player.Character;
			var update = JsonData.Object("id", JsonData.Long(character, "id"));
			foreach (var key in keys)
			{
				update[key] = character[key] == null ? null : character[key].DeepClone();
			}
			return update;
		}

		// The ship sets off for a discovered place: upd character.destination. Within the system the ship is there at
		// once (the client flies it over and sends no arrive); to another system it warps and arrives later.
		static Reply NavigateToPlace(Request request)
		{
			var symbol = request.Get("place");
			var place = FindPlace(request.Player, symbol);
			if (place == null)
			{
				return Reply.Error(400, "place", "There is no place '" + symbol + "'.");
			}
			if (string.IsNullOrEmpty(JsonData.Str(place, "display_name")))
			{
				return Reply.Error(400, "place", "The place '" + symbol + "' is not discovered yet.");
			}
			var character = request.Player.Character;
			var here = JsonData.Obj(character, "location");
			if (JsonData.Str(here, "place") == symbol)
			{
				return Reply.Error(400, "place", "The ship is at '" + symbol + "' already.");
			}
			if (JsonData.Str(here, "system") == JsonData.Str(place, "system"))
			{
				character["location"] = Location(place);
				place["visited"] = true;
			}
			else
			{
				character["destination"] = Location(place);
			}
			return new Actions().Update("character", JsonData.Object("id", JsonData.Long(character, "id"), "destination", Location(place))).Reply();
		}

		// The warp ends at the destination: upd character.location (the destination cleared).
		static Reply Arrive(Request request)
		{
			var symbol = request.Get("place");
			var character = request.Player.Character;
			var destination = JsonData.Obj(character, "destination");
			if (JsonData.Str(destination, "place") != symbol)
			{
				return Reply.Error(400, "place", "The ship is not on its way to '" + symbol + "'.");
			}
			var place = FindPlace(request.Player, symbol);
			character["location"] = Location(place);
			character["destination"] = NoLocation();
			place["visited"] = true;
			return new Actions().Update("character", CharacterUpdate(request.Player, "location", "destination")).Reply();
		}

		static double CooldownLeft(Request request)
		{
			var cooldown = JsonData.Obj(request.Player.Character, "seconds_to_scan_cooldown");
			return JsonData.IsTimer(cooldown) ? request.Clock.SecondsUntil(JsonData.Double(cooldown, "$at")) : 0;
		}

		static Reply DoScan(Request request)
		{
			if (CooldownLeft(request) > 0)
			{
				return Reply.Error(400, "scan", "The scanners are cooling down.");
			}
			return Scan(request, true);
		}

		// A scan before the cooldown ends, paid in dilithium as the scan config prices the time left; counts as a speed-up.
		static Reply DoPremiumScan(Request request)
		{
			double left = CooldownLeft(request);
			var config = JsonData.Obj(request.Server.World.First("config"), "scans");
			int cost = 0;
			if (left > 0)
			{
				cost = (int)System.Math.Max(JsonData.Double(config, "speedup_minimum_cost"), System.Math.Ceiling(left / 3600.0 * JsonData.Double(config, "speedup_cost_per_hour")));
			}
			var holdings = new Holdings(request);
			if (!holdings.Pay(PremiumPurchasable, cost))
			{
				return Reply.NotEnoughCurrency();
			}
			var character = request.Player.Character;
			character["scan_speedups_today"] = JsonData.Long(character, "scan_speedups_today") + 1;
			return Scan(request, true, holdings);
		}

		// A scan a watched video pays for: no cooldown asked or started.
		static Reply DoScanWithAd(Request request)
		{
			return VideoAdViews.Refusal(request, "stt_rewarded_scan") ?? Scan(request, false);
		}

		// What the place's next unscanned record holds: eph scan + its rewards (none left: no scan, the client's "failed").
		static Reply Scan(Request request, bool startsCooldown, Holdings holdings = null)
		{
			holdings = holdings ?? new Holdings(request);
			var character = request.Player.Character;
			var here = JsonData.Str(JsonData.Obj(character, "location"), "place");
			var found = request.Player.Store.Find("scan", s => JsonData.Str(s, "place") == here && !JsonData.Bool(s, "scanned"));
			var actions = new Actions();
			if (startsCooldown)
			{
				var config = JsonData.Obj(request.Server.World.First("config"), "scans");
				character["seconds_to_scan_cooldown"] = JsonData.Timer(request.Clock, JsonData.Double(config, "cooldown_seconds"));
			}
			if (found != null)
			{
				found["scanned"] = true;
				holdings.GiveAll(JsonData.Arr(found, "rewards"));
				actions.Ephemeral("scan", JsonData.Object("name", JsonData.Str(found, "name"), "description", JsonData.Str(found, "description"),
					"quest_given", JsonData.Long(found, "quest_given"), "given_mission", JsonData.Long(found, "given_mission"), "place_given", JsonData.Str(found, "place_given") ?? ""));
			}
			holdings.AddTo(actions);
			holdings.AddLoot(actions);
			actions.Update("character", CharacterUpdate(request.Player, "seconds_to_scan_cooldown", "scan_speedups_today"));
			return actions.Reply();
		}

		// Replays a completed mastery level `factor` times at once: each costs the level's energy and hands out its rewards.
		static Reply Warp(Request request)
		{
			return DoWarp(request, System.Math.Max(1, request.Int("factor", 1)), true);
		}

		// One warp a watched video pays for.
		static Reply WarpWithAd(Request request)
		{
			return DoWarp(request, 1, false);
		}

		static Reply DoWarp(Request request, int factor, bool paid)
		{
			JsonObject mission;
			long questId = request.Long("quest_id");
			var quest = MissionsArea.FindQuest(request.Player, questId, out mission);
			if (quest == null)
			{
				return Reply.Error(404, "quest_id", "There is no quest " + questId + ".");
			}
			var levels = JsonData.Arr(quest, "mastery_levels");
			int index = request.Int("mastery_level");
			var level = levels != null && index >= 0 && index < levels.Count ? levels[index] as JsonObject : null;
			var progress = JsonData.Obj(level, "progress");
			if (level == null || JsonData.Int(progress, "goal_progress") <= 0)
			{
				return Reply.Error(400, "mastery_level", "Only a mastery level already won can be warped.");
			}
			var character = request.Player.Character;
			var actions = new Actions();
			var refusal = paid ? null : VideoAdViews.Refusal(request, JsonData.Int(mission, "type") == CadetChallenge ? "stt_cadet_warp" : "stt_rewarded_warp");
			if (refusal != null)
			{
				return refusal;
			}
			if (paid)
			{
				if (!Energy.Spend(character, JsonData.Int(level, "energy_cost") * factor))
				{
					return Reply.Json(400, JsonData.Object("ecode", 300, "message", "Not enough chronitons."));
				}
				actions.Update("character", Energy.Update(character));
			}
			var holdings = new Holdings(request);
			foreach (var reward in JsonData.Arr(level, "rewards") ?? new JsonArray())
			{
				holdings.Give(reward as JsonObject, factor);
			}
			holdings.GiveCharacterXp(JsonData.Long(level, "character_xp") * factor);
			if (factor == 1)
			{
				MissionsArea.KeepLastRewards(mission, questId, level);
			}
			holdings.AddTo(actions);
			return holdings.AddLoot(actions).Reply();
		}
	}
}
