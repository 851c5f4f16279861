// Stand-in for the game server: daily activities (type daily_activity), the daily login rewards (the Character's
// daily_rewards_state) and seasons (type season, the Character's "seasons"), with what claiming each hands out.
using System;
using System.Text.Json.Nodes;

namespace Stubs.Server.Handlers
{
	public sealed class ActivitiesArea : IArea
	{
		const double Day = 86400;

		public void Register(GameServer server)
		{
			server.Router.Game("GET", "daily_activity/refresh", ActivityRefresh);
			server.Router.Game("POST", "daily_activity/complete", ActivityComplete);
			server.Router.Game("POST", "daily_activity/progress_one_time", ActivityProgressOneTime);
			server.Router.Game("POST", "daily_activity/boost_chronitons_with_ad", BoostChronitonsWithAd);
			server.Router.Game("GET", "daily_rewards/update_all", DailyRewardsUpdateAll);
			server.Router.Game("POST", "daily_rewards/claim_today", DailyRewardsClaimToday);
			server.Router.Game("GET", "season/refresh", SeasonRefresh);
			server.Router.Game("POST", "season/claim_tier_rewards", SeasonClaimTierRewards);
			server.Router.Game("POST", "season/acknowledge", SeasonAcknowledge);
			server.Router.Game("POST", "season/conclude", SeasonConclude);
			server.Router.Game("POST", "season/purchase_through_tier", SeasonPurchaseThroughTier);
		}

		static JsonObject CharacterUpdate(PlayerState player, params object[] pairs)
		{
			var update = JsonData.Object(pairs);
			update["id"] = JsonData.Long(player.Character, "id");
			return update;
		}

		// Once the daily reset has passed, the daily activities start over (progress 0, their rewards back), so does the
		// chroniton ad boost, and the next reset is a day on.
		static void ResetIfDue(Request request)
		{
			var character = request.Player.Character;
			if (JsonData.SecondsLeft(character, "next_daily_activity_reset", request.Clock) > 0)
			{
				return;
			}
			character["next_daily_activity_reset"] = JsonData.Timer(request.Clock, Day);
			character.Remove("claimed_boost_reward");
			foreach (var activity in request.Player.Store.All("daily_activity"))
			{
				if (JsonData.Str(activity, "lifetime") != "daily")
				{
					continue;
				}
				activity["progress"] = 0;
				activity["status"] = "In progress";
				var claimed = JsonData.Arr(activity, "claimed_rewards");
				if (claimed != null)
				{
					activity["rewards"] = claimed.DeepClone();
					activity.Remove("claimed_rewards");
				}
			}
		}

		// upd character: its daily activities, the time of the next reset and the chroniton ad boost's reward.
		static Reply ActivityRefresh(Request request)
		{
			ResetIfDue(request);
			var update = CharacterUpdate(request.Player,
				"daily_activities", JsonData.Array(request.Player.Store.All("daily_activity")),
				"next_daily_activity_reset", request.Player.Character["next_daily_activity_reset"],
				"video_ad_chroniton_boost_reward", request.Player.Character["video_ad_chroniton_boost_reward"]);
			return new Actions().Update("character", update).Reply();
		}

		static JsonObject FindActivity(Request request, out Reply refusal)
		{
			long id = request.Long("id");
			var activity = request.Player.Store.Get("daily_activity", id);
			refusal = activity == null ? Reply.Error(404, "id", "There is no daily activity " + id + ".") : null;
			return activity;
		}

		// Hands out the rewards of an activity whose goal is reached; its rewards are then claimed (an empty list).
		static Reply ActivityComplete(Request request)
		{
			Reply refusal;
			var activity = FindActivity(request, out refusal);
			if (activity == null)
			{
				return refusal;
			}
			var rewards = JsonData.Arr(activity, "rewards");
			if (rewards == null || rewards.Count == 0)
			{
				return Reply.Error(400, "id", "The rewards of this activity are claimed already.");
			}
			if (JsonData.Double(activity, "progress") < JsonData.Double(activity, "goal"))
			{
				return Reply.Error(400, "id", "This activity is not complete yet.");
			}
			var holdings = new Holdings(request);
			holdings.GiveAll(rewards);
			activity["claimed_rewards"] = rewards.DeepClone();
			activity["rewards"] = new JsonArray();
			activity["status"] = "Claimed";
			var actions = holdings.AddTo(new Actions());
			actions.Replace("daily_activity", Shown(activity));
			return holdings.AddLoot(actions).Reply();
		}

		// A one-time activity (an achievement) moves one step toward its goal.
		static Reply ActivityProgressOneTime(Request request)
		{
			Reply refusal;
			var activity = FindActivity(request, out refusal);
			if (activity == null)
			{
				return refusal;
			}
			if (JsonData.Str(activity, "lifetime") != "one_time")
			{
				return Reply.Error(400, "id", "Only a one-time activity moves this way.");
			}
			Step(activity);
			return new Actions().Update("daily_activity", Shown(activity)).Reply();
		}

		static void Step(JsonObject activity)
		{
			activity["progress"] = Math.Min(JsonData.Double(activity, "goal"), JsonData.Double(activity, "progress") + 1);
			if (JsonData.Double(activity, "progress") >= JsonData.Double(activity, "goal"))
			{
				activity["status"] = "Completed";
			}
		}

		// Today's daily activities of that area (map: a mission won, shuttle_adventure: a shuttle sent) move one step
		// toward their goal where their action happens: upd daily_activity.
		public static void Progress(Request request, string area, Actions actions)
		{
			ResetIfDue(request);
			foreach (var activity in request.Player.Store.All("daily_activity"))
			{
				if (JsonData.Str(activity, "lifetime") == "daily" && JsonData.Str(activity, "area") == area && JsonData.Double(activity, "progress") < JsonData.Double(activity, "goal"))
				{
					Step(activity);
					actions.Update("daily_activity", Shown(activity));
				}
			}
		}

		// The activity as the client reads it (without what the server keeps for the next reset).
		static JsonObject Shown(JsonObject activity)
		{
			var shown = (JsonObject)activity.DeepClone();
			shown.Remove("claimed_rewards");
			return shown;
		}

		// After a watched ad: the chroniton boost reward the Character names, once until the daily reset, and the claim's
		// time (now).
		static Reply BoostChronitonsWithAd(Request request)
		{
			var character = request.Player.Character;
			var reward = JsonData.Obj(character, "video_ad_chroniton_boost_reward");
			if (JsonData.Obj(character, "claimed_boost_reward") != null)
			{
				return Reply.Error(400, "boost", "The chroniton boost is claimed for today.");
			}
			if (reward == null || JsonData.Int(reward, "quantity") <= 0)
			{
				return Reply.Error(400, "boost", "There is no chroniton boost to claim.");
			}
			var refusal = VideoAdViews.Refusal(request, "stt_rewarded_chroniton_boost");
			if (refusal != null)
			{
				return refusal;
			}
			var holdings = new Holdings(request);
			holdings.Give(reward);
			character["claimed_boost_reward"] = reward.DeepClone();
			var actions = holdings.AddTo(new Actions());
			actions.Update("character", CharacterUpdate(request.Player,
				"replay_energy_overflow", JsonData.Long(character, "replay_energy_overflow"),
				"seconds_from_last_boost_claim", 0, "video_ad_chroniton_boost_reward", reward));
			return holdings.AddLoot(actions).Reply();
		}

		static JsonObject DailyRewardsState(Request request)
		{
			return JsonData.Obj(request.Player.Character, "daily_rewards_state");
		}

		static Reply DailyRewardsUpdateAll(Request request)
		{
			var state = DailyRewardsState(request);
			if (state == null)
			{
				return Reply.System(404, "There are no daily rewards.");
			}
			return new Actions().Update("character", CharacterUpdate(request.Player, "daily_rewards_state", state)).Reply();
		}

		// Today's reward (doubled from the VIP level the day names), then the next day's is waiting from the next midnight.
		static Reply DailyRewardsClaimToday(Request request)
		{
			var state = DailyRewardsState(request);
			var days = JsonData.Arr(state, "reward_days");
			if (state == null || days == null || days.Count == 0)
			{
				return Reply.System(404, "There are no daily rewards.");
			}
			if (JsonData.SecondsLeft(state, "seconds_until_next_reward", request.Clock) > 0)
			{
				return Reply.Error(400, "daily_rewards", "Today's reward is claimed already.");
			}
			int index = JsonData.Int(state, "today_reward_day_index");
			if (index < 0 || index >= days.Count)
			{
				index = 0;
			}
			var day = (JsonObject)days[index];
			int doubleAtVip = JsonData.Int(day, "double_at_vip");
			int factor = doubleAtVip > 0 && JsonData.Int(request.Player.Player, "vip_level") >= doubleAtVip ? 2 : 1;
			var holdings = new Holdings(request);
			var rewards = JsonData.Arr(day, "rewards");
			if (rewards != null && rewards.Count > 0)
			{
				holdings.Give((JsonObject)rewards[0], factor);
			}
			state["today_reward_day_index"] = (index + 1) % days.Count;
			var now = request.Clock.Now;
			state["seconds_until_next_reward"] = JsonData.Timer(request.Clock, (now.Date.AddDays(1) - now).TotalSeconds);
			var actions = holdings.AddTo(new Actions());
			actions.Update("character", CharacterUpdate(request.Player, "daily_rewards_state", state));
			return holdings.AddLoot(actions).Reply();
		}

		static Reply SeasonRefresh(Request request)
		{
			return new Actions().Update("character", CharacterUpdate(request.Player, "seasons", JsonData.Array(request.Player.Store.All("season")))).Reply();
		}

		static JsonObject FindSeason(Request request, out Reply refusal)
		{
			long id = request.Long("id");
			var season = request.Player.Store.Get("season", id);
			refusal = season == null ? Reply.Error(404, "id", "There is no season " + id + ".") : null;
			return season;
		}

		static bool HasPremium(Request request, JsonObject season)
		{
			var symbol = JsonData.Str(season, "premium_tier_entitlement_symbol");
			var claimed = JsonData.Arr(JsonData.Obj(request.Player.Player, "entitlements"), "claimed");
			if (string.IsNullOrEmpty(symbol) || claimed == null)
			{
				return false;
			}
			foreach (var entitlement in claimed)
			{
				var obj = entitlement as JsonObject;
				var name = obj != null ? JsonData.Str(obj, "symbol") : entitlement.GetValue<string>();
				if (name == symbol)
				{
					return true;
				}
			}
			return false;
		}

		// Hands out the rewards of every tier the season's points reach and that are not yet claimed (the premium ones
		// with the premium entitlement); the claimed points move up to the last tier reached.
		static void ClaimTiers(Request request, JsonObject season, Holdings holdings)
		{
			int points = JsonData.Int(season, "points");
			int redeemed = JsonData.Int(season, "redeemed_points");
			int redeemedPremium = JsonData.Int(season, "redeemed_premium");
			bool premium = HasPremium(request, season);
			var tiers = JsonData.Arr(season, "tiers") ?? new JsonArray();
			foreach (var node in tiers)
			{
				var tier = (JsonObject)node;
				int at = JsonData.Int(tier, "points");
				if (at > points)
				{
					break;
				}
				if (at > redeemed)
				{
					holdings.GiveAll(JsonData.Arr(tier, "rewards"));
					season["redeemed_points"] = at;
				}
				if (premium && at > redeemedPremium)
				{
					holdings.GiveAll(JsonData.Arr(tier, "premium_rewards"));
					season["redeemed_premium"] = at;
				}
			}
		}

		static Reply SeasonReply(Request request, JsonObject season, Holdings holdings)
		{
			var actions = holdings.AddTo(new Actions());
			actions.Update("character", CharacterUpdate(request.Player, "seasons", JsonData.Array(new[] { season })));
			return holdings.AddLoot(actions).Reply();
		}

		static Reply SeasonClaimTierRewards(Request request)
		{
			Reply refusal;
			var season = FindSeason(request, out refusal);
			if (season == null)
			{
				return refusal;
			}
			var holdings = new Holdings(request);
			ClaimTiers(request, season, holdings);
			if (holdings.Loot.Count == 0)
			{
				return Reply.Error(400, "id", "There are no tier rewards to claim.");
			}
			return SeasonReply(request, season, holdings);
		}

		static Reply SeasonAcknowledge(Request request)
		{
			Reply refusal;
			var season = FindSeason(request, out refusal);
			if (season == null)
			{
				return refusal;
			}
			season["acknowledged"] = true;
			return SeasonReply(request, season, new Holdings(request));
		}

		static Reply SeasonConclude(Request request)
		{
			Reply refusal;
			var season = FindSeason(request, out refusal);
			if (season == null)
			{
				return refusal;
			}
			if (JsonData.SecondsLeft(season, "end_at", request.Clock) > 0)
			{
				return Reply.Error(400, "id", "This season has not ended yet.");
			}
			season["concluded"] = true;
			return SeasonReply(request, season, new Holdings(request));
		}

		// Buys the season's points up to that tier (tier_dilithium_cost dilithium for each tier not yet reached) and
		// claims what they reach.
		static Reply SeasonPurchaseThroughTier(Request request)
		{
			Reply refusal;
			var season = FindSeason(request, out refusal);
			if (season == null)
			{
				return refusal;
			}
			var tiers = JsonData.Arr(season, "tiers") ?? new JsonArray();
			int index = request.Int("tier", -1);
			if (index < 0 || index >= tiers.Count)
			{
				return Reply.Error(400, "tier", "There is no tier " + request.Get("tier") + ".");
			}
			int points = JsonData.Int(season, "points");
			int met = 0;
			foreach (var tier in tiers)
			{
				if (JsonData.Int((JsonObject)tier, "points") <= points)
				{
					met++;
				}
			}
			int toBuy = 1 + index - met;
			if (toBuy <= 0)
			{
				return Reply.Error(400, "tier", "That tier is reached already.");
			}
			var holdings = new Holdings(request);
			if (!holdings.Pay("premium_purchasable", JsonData.Int(season, "tier_dilithium_cost") * toBuy))
			{
				return Reply.NotEnoughCurrency();
			}
			season["points"] = JsonData.Int((JsonObject)tiers[index], "points");
			ClaimTiers(request, season, holdings);
			return SeasonReply(request, season, holdings);
		}
	}
}
