/*
 * Deserializes server JSON into single data classes and UI items, with no server involved, and
 * checks the values they compute from it. Json turns a string into the dictionary that
 * JsonSerializable.Deserialize reads. A later Deserialize on the same object changes only the keys
 * it carries, and several tests use this to update one field. Time-based values count down as
 * EngineLoop.Run advances time.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ServerDataTests : EngineTest
	{
		/// <summary>
		/// Parses the UTF-8 bytes with SmallerJSON. The cast throws unless the root is an object.
		/// </summary>
		static IDictionary<string, object> Json(string json)
		{
			return (IDictionary<string, object>)SmallerJSON.Json.Deserialize(Encoding.UTF8.GetBytes(json));
		}

		[Fact]
		public void CadetScheduleKeepsItsChallengeActiveUntilItEndsAndFollowsUpdates()
		{
			var schedule = new Cadet.Schedule();
			JsonSerializable.Deserialize(schedule, Json(
				"{\"day\": 3, \"current\": 5, \"ends_in\": 60, \"next\": 7, \"next_starts_in\": 120," +
				" \"schedule\": [{\"day\": 3, \"mission\": 5}, {\"day\": 4, \"mission\": 7}]," +
				" \"missions\": [{\"id\": 5, \"title\": \"Dark Territory\"}, {\"id\": 7, \"title\": \"Truth Seekers\"}]}"));

			// With ends_in 60, mission 5 is current and active. Mission 7 is only next, so it is
			// not active, and mission 9 has no info.
			Assert.True(schedule.IsCurrentActive);
			Assert.True(schedule.IsMissionActive(5));
			Assert.False(schedule.IsMissionActive(7));
			Assert.Equal("Dark Territory", schedule.CurrentMissionInfo.title);
			Assert.Equal("Truth Seekers", schedule.NextMissionInfo.title);
			Assert.Null(schedule.InfoForMission(9));

			// After 61 s the 60 s of ends_in have passed: a current mission is still set, but it
			// is no longer active.
			EngineLoop.Run(61f);
			Assert.True(schedule.HasCurrent);
			Assert.False(schedule.IsCurrentActive);
			Assert.False(schedule.IsMissionActive(5));

			// The partial update sets current, ends_in and next. A next of 0 means no next
			// mission, and missions, absent here, keeps its two entries.
			JsonSerializable.Deserialize(schedule, Json("{\"current\": 7, \"ends_in\": 300, \"next\": 0}"));
			Assert.True(schedule.IsMissionActive(7));
			Assert.False(schedule.HasNext);
			Assert.Equal(2, schedule.missions.Length);
		}

		[Fact]
		public void FriendRequestListReadsEachMessageWithItsSender()
		{
			var list = new Mailbox.ListBodyResponse();
			JsonSerializable.Deserialize(list, Json(
				"{\"msgs\": [{\"id\": 41, \"subject\": \"Friend request\", \"created\": 1500000000, \"expires\": 0," +
				" \"player\": {\"id\": 9, \"display_name\": \"Tasha\", \"crew_avatar\": {\"symbol\": \"yar_crew\", \"max_rarity\": 4}}}," +
				" {\"id\": 42, \"subject\": \"Gift\", \"from_screen_name\": \"\", \"reward_details\": [{\"type\": 3}]}]}"));

			// The first message has a player but no reward_details, and the second has the
			// reverse. Each field stays null when its key is missing.
			Assert.Equal(2, list.msgs.Count);
			Mailbox.MessageDetails request = list.msgs[0];
			Assert.Equal(41L, request.msgId);
			Assert.Equal("Tasha", request.player.displayName);
			Assert.Equal("yar_crew", request.player.crewAvatar.symbol);
			Assert.Null(request.rewardDetails);
			Assert.Null(list.msgs[1].player);
			Assert.NotNull(list.msgs[1].rewardDetails);
		}

		[Fact]
		public void ConflictCrewCardMovesToItsTargetThenShrinksAwayAndResets()
		{
			var card = new GameObject("card").AddComponent<ChallengeCrewCard>();
			card.transform.position = new Vector3(0, 0, 0);
			var target = new GameObject("slot").transform;
			target.position = new Vector3(10, 0, 0);

			// AnimateTo moves the card over secondsToMove and then shrinks it over
			// secondsToShrink. Each Run adds 0.05 s so that the phase has surely ended.
			card.AnimateTo(target);
			Assert.True(card.IsAnimating());
			EngineLoop.Run(card.secondsToMove + 0.05f);
			Assert.Equal(10f, card.transform.position.x, 3);
			Assert.True(card.transform.localScale.x < 1f);

			EngineLoop.Run(card.secondsToShrink + 0.05f);
			// At the end the card is hidden, and its position and scale are back at their values
			// from before the move.
			Assert.False(card.IsAnimating());
			Assert.False(card.gameObject.activeSelf);
			Assert.Equal(0f, card.transform.position.x, 3);
			Assert.Equal(1f, card.transform.localScale.x, 3);
		}

		[Fact]
		public void CostsNameTheirCurrencyTheWayTheServerWritesIt()
		{
			var cost = new Cost();
			// The currency is written as the server's snake_case name. Premium is true for
			// premium_purchasable and false for shuttle_rental_tokens.
			JsonSerializable.Deserialize(cost, Json("{\"currency\": \"premium_purchasable\", \"amount\": 50}"));
			Assert.Equal(Currency.PremiumPurchasable, cost.Currency);
			Assert.True(cost.Premium);
			Assert.Equal(50, cost.Amount);

			JsonSerializable.Deserialize(cost, Json("{\"currency\": \"shuttle_rental_tokens\", \"amount\": 2}"));
			Assert.Equal(Currency.ShuttleRentalTokens, cost.Currency);
			Assert.False(cost.Premium);

			// FromCode reads the short code and FromString the full name. An unknown name gives
			// Currency.Invalid.
			Assert.Equal(Currency.Nonpremium, CurrencyUtils.FromCode("np"));
			Assert.Equal(Currency.CadetTickets, CurrencyUtils.FromString("cadet_tickets"));
			Assert.Equal(Currency.Invalid, CurrencyUtils.FromString("gold"));
		}

		[Fact]
		public void SkirmishIntelRegeneratesAtItsRateUpToItsMaximum()
		{
			var intel = new Chargeable();
			// Trace: 150 s at 60 s per point gives 2 points, with 30 s spent on the third. The
			// next point is 29–30 s away, and the last of 10 is 8 × 60 − 30 = 450 s away.
			JsonSerializable.Deserialize(intel, Json("{\"currency\": \"intel\", \"max\": 10, \"rate\": 60, \"seconds_from_basis\": 150}"));
			Assert.Equal(2, intel.Balance);
			Assert.True(intel.Regenerating);
			Assert.InRange(intel.SecondsToNextRegeneration, 29, 30);
			Assert.InRange(intel.SecondsToRegenerationCompletion, 449, 450);

			// 6000 s would earn 100 points, but the balance stops at max 10 and regeneration ends.
			JsonSerializable.Deserialize(intel, Json("{\"seconds_from_basis\": 6000}"));
			Assert.Equal(10, intel.Balance);
			Assert.False(intel.Regenerating);

			// overflow is added on top of the cap: 10 + 4 = 14.
			JsonSerializable.Deserialize(intel, Json("{\"overflow\": 4}"));
			Assert.Equal(14, intel.Balance);
		}

		[Fact]
		public void DisputeLeaderboardShowsEachPlayersRankNameAndScore()
		{
			var board = new Leaderboard.LeaderboardResponse();
			JsonSerializable.Deserialize(board, Json(
				"{\"leaderboard\": [{\"dbid\": 77, \"pid\": 12, \"display_name\": \"Data\", \"level\": 40, \"rank\": 3, \"score\": 1200}," +
				" {\"dbid\": 78, \"display_name\": \"Lore\", \"rank\": 0, \"score\": 0}]}"));
			Assert.Equal(2, board.entries.Count);

			var item = new GameObject("entry").AddComponent<DisputeLeaderboardItem>();
			item.rank = new GameObject("rank").AddComponent<TMPro.TextMeshProUGUI>();
			item.displayName = new GameObject("name").AddComponent<TMPro.TextMeshProUGUI>();
			item.score = new GameObject("score").AddComponent<TMPro.TextMeshProUGUI>();
			// Init fills the three labels from the entry, and the rank label gets a trailing
			// period.
			item.Init(board.entries[0]);

			Assert.Equal("3.", item.rank.text);
			Assert.Equal("Data", item.displayName.text);
			Assert.Equal("1200", item.score.text);
			Assert.Equal(77L, board.entries[0].dbid);
			Assert.Equal(12, board.entries[0].playerId);
			Assert.Equal("3", board.entries[0].GetRankString());
			// A rank of 0 reads as the localized Unranked text.
			Assert.Equal(LanguageManager.Get("Unranked"), board.entries[1].GetRankString());
		}

		[Fact]
		public void MailItemShowsItsSenderAndCountsDownToItsExpiry()
		{
			var list = new Mailbox.ListBodyResponse();
			JsonSerializable.Deserialize(list, Json("{\"msgs\": [{\"id\": 5, \"subject\": \"Welcome aboard\", \"from_screen_name\": \"Starfleet Command\", \"expires\": 150}]}"));

			var item = new GameObject("mail").AddComponent<MailItemPrefab>();
			item.rewardIcon = new GameObject("reward").AddComponent<UnityEngine.UI.Image>();
			item.itemSubject = new GameObject("subject").AddComponent<TMPro.TextMeshProUGUI>();
			item.itemSender = new GameObject("sender").AddComponent<TMPro.TextMeshProUGUI>();
			item.durationTxt = new GameObject("duration").AddComponent<TMPro.TextMeshProUGUI>();
			// The message has no reward_details, so Set hides the reward icon. It has an expires
			// value, so the countdown label is shown.
			item.Set(list.msgs[0]);

			Assert.Equal("Welcome aboard", item.itemSubject.text);
			Assert.Equal(LanguageManager.Get("From") + " Starfleet Command", item.itemSender.text);
			Assert.False(item.rewardIcon.gameObject.activeSelf);
			Assert.True(item.durationTxt.gameObject.activeSelf);
			// 150 s shows as 2m 30s. After 60.5 s, 89.5 s remain, and the check needs the text to
			// read 1m 3x s, so the half second is not cut down to 1m 29s.
			Assert.Contains("2m 30s", item.durationTxt.text);

			EngineLoop.Run(60.5f);
			Assert.Contains("1m 3", item.durationTxt.text);
		}
	}
}
