// Stand-in for the game server: the account's own settings and state (language, captain's name and avatar, the
// daily refresh timers, skipping the new-player content, factions' refresh, entitlements, the global timers,
// attribution data, the TNG game's level) and the anti-macro questions (world "anti_macro_question" objects).
using System;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class AccountArea : IArea
	{
		const double DaySeconds = 86400;
		// a question is asked again once this long has been played since the last one was answered
		const double AntiMacroPeriodSeconds = 3600;

		static readonly string[] sLanguages = { "en", "de", "es", "pt", "fr" };
		static readonly string[] sDailyTimers = { "next_daily_activity_reset", "next_starbase_donation_reset", "next_fleet_activity_reset" };

		public void Register(GameServer server)
		{
			server.Router.Game("POST", "preference/change_language", ChangeLanguage);
			server.Router.Game("POST", "character/update_name", UpdateName);
			server.Router.Game("POST", "character/update_crew_avatar", UpdateCrewAvatar);
			server.Router.Game("GET", "character/get_avatar_crew_archetypes", CrewAvatars);
			server.Router.Game("POST", "character/update_all_daily_refresh", UpdateAllDailyRefresh);
			server.Router.Game("POST", "character/skip_npe_content", SkipNpeContent);
			server.Router.Game("GET", "character/refresh_faction", RefreshFaction);
			server.Router.Game("GET", "character/refresh_all_factions", RefreshAllFactions);
			server.Router.Game("POST", "character/complete_tng_the_game_level", CompleteTheGameLevel);
			server.Router.Game("POST", "player/record_attribution_data", RecordAttribution);
			server.Router.Game("GET", "entitlement/refresh", RefreshEntitlements);
			server.Router.Game("GET", "game_timer/get_timer", GetTimer);
			server.Router.Game("GET", "macro_detective/fetch_anti_macro_question", FetchAntiMacroQuestion);
			server.Router.Game("GET", "macro_detective/fetch_anti_macro_question_if_played_too_long", FetchAntiMacroQuestionIfPlayedTooLong);
			server.Router.Game("POST", "macro_detective/answer_anti_macro_question", AnswerAntiMacroQuestion);
		}

		static Actions UpdatePlayer(PlayerState player, params object[] pairs)
		{
			var change = JsonData.Object(pairs);
			JsonData.Merge(player.Player, change);
			change["id"] = JsonData.Long(player.Player, "id");
			return new Actions().Update("player", change);
		}

		static Actions UpdateCharacter(PlayerState player, params object[] pairs)
		{
			var change = JsonData.Object(pairs);
			JsonData.Merge(player.Character, change);
			change["id"] = JsonData.Long(player.Character, "id");
			return new Actions().Update("character", change);
		}

		// upd player.lang (en, de, es, pt, fr, any case).
		static Reply ChangeLanguage(Request request)
		{
			var lang = (request.Get("lang") ?? "").ToLowerInvariant();
			if (Array.IndexOf(sLanguages, lang) < 0)
			{
				return Reply.Error(400, "lang", "Unknown language '" + request.Get("lang") + "'.");
			}
			return UpdatePlayer(request.Player, "lang", lang).Reply();
		}

		// upd character.display_name (no longer the default one).
		static Reply UpdateName(Request request)
		{
			var name = (request.Get("n") ?? "").Trim();
			if (name.Length == 0)
			{
				return Reply.Error(400, "n", "Enter a name.");
			}
			if (name.Length > 20)
			{
				return Reply.Error(400, "n", "A name has at most 20 characters.");
			}
			return UpdateCharacter(request.Player, "display_name", name, "using_default_name", false).Reply();
		}

		// eph crew_avatars: one per crew archetype the player owns (the avatars a captain may choose).
		static Reply CrewAvatars(Request request)
		{
			var avatars = Avatars(request.Player);
			// and the faces of other players' crew (world crew_avatar), which the gauntlet and fleets show
			foreach (var other in request.Server.World.All("crew_avatar"))
			{
				if (!avatars.Exists(a => JsonData.Str(a, "symbol") == JsonData.Str(other, "symbol")))
				{
					avatars.Add(other);
				}
			}
			return new Actions().Ephemeral("crew_avatars", JsonData.Array(avatars)).Reply();
		}

		static System.Collections.Generic.List<JsonObject> Avatars(PlayerState player)
		{
			var avatars = new System.Collections.Generic.List<JsonObject>();
			var seen = new System.Collections.Generic.HashSet<string>();
			foreach (var crew in player.Store.All("crew"))
			{
				var symbol = JsonData.Str(crew, "symbol");
				if (string.IsNullOrEmpty(symbol) || !seen.Add(symbol))
				{
					continue;
				}
				avatars.Add(JsonData.Object(
					"id", JsonData.Long(crew, "archetype_id"),
					"symbol", symbol,
					"name", JsonData.Str(crew, "name"),
					"short_name", JsonData.Str(crew, "short_name"),
					"max_rarity", JsonData.Long(crew, "max_rarity"),
					"icon", JsonData.Obj(crew, "icon"),
					"portrait", JsonData.Obj(crew, "portrait"),
					"full_body", JsonData.Obj(crew, "full_body")));
			}
			return avatars;
		}

		// upd character.crew_avatar: one of the avatars above, by symbol.
		static Reply UpdateCrewAvatar(Request request)
		{
			var symbol = request.Get("s");
			var avatar = Avatars(request.Player).Find(a => JsonData.Str(a, "symbol") == symbol);
			if (avatar == null)
			{
				return Reply.Error(400, "s", "There is no crew avatar '" + symbol + "'.");
			}
			return UpdateCharacter(request.Player, "crew_avatar", avatar).Reply();
		}

		// upd character: each daily timer that has run out starts the next day's.
		static Reply UpdateAllDailyRefresh(Request request)
		{
			var character = request.Player.Character;
			var change = new JsonObject();
			foreach (var key in sDailyTimers)
			{
				if (character.ContainsKey(key) && JsonData.SecondsLeft(character, key, request.Clock) <= 0)
				{
					change[key] = JsonData.Timer(request.Clock, DaySeconds);
				}
			}
			JsonData.Merge(character, change);
			foreach (var key in sDailyTimers)
			{
				if (character.ContainsKey(key))
				{
					change[key] = character[key].DeepClone();
				}
			}
			change["id"] = JsonData.Long(character, "id");
			return new Actions().Update("character", change).Reply();
		}

		// upd player.npe_complete and the npe tutorial completed.
		static Reply SkipNpeContent(Request request)
		{
			var character = request.Player.Character;
			var tutorials = JsonData.Arr(character, "tutorials");
			if (tutorials == null)
			{
				tutorials = new JsonArray();
				character["tutorials"] = tutorials;
			}
			JsonObject npe = null;
			foreach (var entry in tutorials)
			{
				if (JsonData.Str(entry as JsonObject, "symbol") == "npe")
				{
					npe = (JsonObject)entry;
				}
			}
			if (npe == null)
			{
				npe = JsonData.Object("symbol", "npe");
				tutorials.Add(npe);
			}
			npe["state"] = "completed";
			var actions = UpdatePlayer(request.Player, "npe_complete", true);
			actions.Update("character", JsonData.Object("id", JsonData.Long(character, "id"), "tutorials", tutorials));
			return actions.Reply();
		}

		// upd faction: the player's faction of that id, as it stands.
		static Reply RefreshFaction(Request request)
		{
			long id = request.Long("faction_id");
			var faction = request.Player.Store.Get("faction", id);
			if (faction == null)
			{
				return Reply.Error(404, "faction_id", "There is no faction " + request.Get("faction_id") + ".");
			}
			return new Actions().Update("faction", faction).Reply();
		}

		static Reply RefreshAllFactions(Request request)
		{
			var actions = new Actions();
			foreach (var faction in request.Player.Store.All("faction"))
			{
				actions.Update("faction", faction);
			}
			return actions.Count == 0 ? Reply.Json(new JsonArray()) : actions.Reply();
		}

		// upd character.tng_the_game_level: the highest level completed.
		static Reply CompleteTheGameLevel(Request request)
		{
			int level = request.Int("level");
			if (level < 1)
			{
				return Reply.Error(400, "level", "A level from 1 on is needed.");
			}
			int best = Math.Max(level, JsonData.Int(request.Player.Character, "tng_the_game_level"));
			return UpdateCharacter(request.Player, "tng_the_game_level", best).Reply();
		}

		// Keeps the install's attribution data on the player (the server's record; the client reads nothing back).
		static Reply RecordAttribution(Request request)
		{
			request.Player.Player["attribution_data"] = request.Get("data") ?? "";
			return Reply.Json(new JsonArray());
		}

		static Reply RefreshEntitlements(Request request)
		{
			var player = request.Player.Player;
			var entitlements = JsonData.Obj(player, "entitlements") ?? JsonData.Object("granted", new JsonArray(), "claimed", new JsonArray());
			return new Actions().Update("player", JsonData.Object("id", JsonData.Long(player, "id"), "entitlements", entitlements)).Reply();
		}

		// eph global_timer{name, secsTillFire, nextFire (ms)}: the world "game_timer" of that symbol, which fires every
		// period_seconds from first_fire (unix seconds; 0: midnight UTC).
		static Reply GetTimer(Request request)
		{
			var symbol = request.Get("symbol");
			var timer = request.Server.World.Find("game_timer", t => JsonData.Str(t, "symbol") == symbol);
			if (timer == null)
			{
				return Reply.Error(404, "symbol", "There is no timer '" + symbol + "'.");
			}
			double period = Math.Max(1, JsonData.Double(timer, "period_seconds"));
			double first = JsonData.Double(timer, "first_fire");
			double now = request.Clock.Seconds;
			double next = first + Math.Ceiling((now - first) / period) * period;
			if (next <= now)
			{
				next += period;
			}
			return new Actions().Ephemeral("global_timer", JsonData.Object(
				"name", symbol,
				"secsTillFire", Math.Ceiling(next - now),
				"nextFire", (long)(next * 1000))).Reply();
		}

		// upd character.anti_macro_question: the next of the world's questions (without its answer), kept as asked.
		static Reply FetchAntiMacroQuestion(Request request)
		{
			var questions = request.Server.World.All("anti_macro_question");
			if (questions.Count == 0)
			{
				return Reply.System(404, "There are no anti-macro questions.");
			}
			var character = request.Player.Character;
			int next = JsonData.Int(character, "anti_macro_asked") % questions.Count;
			var question = questions[next];
			character["anti_macro_asked"] = (long)(next + 1);
			character["anti_macro_pending"] = JsonData.Long(question, "id");
			var shown = JsonData.Object("question", JsonData.Str(question, "question"), "image_symbols", JsonData.Arr(question, "image_symbols"));
			return UpdateCharacter(request.Player, "anti_macro_question", shown).Reply();
		}

		// As above when an hour of play has passed since the last question was answered (or since the first call);
		// else nothing.
		static Reply FetchAntiMacroQuestionIfPlayedTooLong(Request request)
		{
			var character = request.Player.Character;
			if (!character.ContainsKey("anti_macro_since"))
			{
				character["anti_macro_since"] = JsonData.Timer(request.Clock, 0);
			}
			var since = JsonData.Obj(character, "anti_macro_since");
			if (request.Clock.Seconds - JsonData.Double(since, "$at") < AntiMacroPeriodSeconds)
			{
				return Reply.Json(new JsonArray());
			}
			return FetchAntiMacroQuestion(request);
		}

		// eph result: correct (the question is cleared) or incorrect (it stays).
		static Reply AnswerAntiMacroQuestion(Request request)
		{
			var character = request.Player.Character;
			var question = request.Server.World.Get("anti_macro_question", JsonData.Long(character, "anti_macro_pending"));
			if (question == null || !character.ContainsKey("anti_macro_pending"))
			{
				return Reply.System(400, "There is no anti-macro question to answer.");
			}
			if (!request.Has("answer_index"))
			{
				return Reply.Error(400, "answer_index", "An answer is needed.");
			}
			if (request.Int("answer_index") != JsonData.Int(question, "answer_index"))
			{
				return new Actions().Ephemeral("result", "incorrect").Reply();
			}
			character.Remove("anti_macro_pending");
			character.Remove("anti_macro_question");
			character["anti_macro_since"] = JsonData.Timer(request.Clock, 0);
			return new Actions().Ephemeral("result", "correct").Reply();
		}
	}
}
