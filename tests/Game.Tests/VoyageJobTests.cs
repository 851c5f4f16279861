using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// Voyages (area 13), as a user runs them from the galaxy map's voyage button through the Player against the server
	// stand-in; then the rules they rest on.
	public class VoyageJobTests : JobTest
	{
		// Started against the server's data files, or a changed copy of them, on the galaxy map.
		static Host OnTheMap(ServerDataCopy data = null)
		{
			// A null data copy starts against the server's own data files.
			var host = Started(data);
			Assert.Null(host.Click("HUD/btnSectorMap"));
			return host;
		}

		// The voyage under way opened from the map, its dilemma's first option taken and its outcome closed.
		static void PastTheDilemma(Host host)
		{
			Assert.Null(host.Click("SectorMapUIPanel/voyageBtn"));
			// The dilemma takes four seconds to appear, and its outcome then takes three more to
			// show the resolution panel.
			host.Wait(4);
			Assert.Null(host.Click("button1/option1Button"));
			host.Wait(3);
			Assert.Null(host.Click("resolutionPanel/okButton"));
		}

		[Fact]
		public void AVoyageIsCommissionedWithAShipAndACrewMemberForEachSlot()
		{
			// no voyage under way: its crew are back aboard
			using (var data = new ServerDataCopy())
			{
				// Emptying the voyage list leaves no voyage under way, so the voyage button opens
				// the selection panel instead of the details panel.
				data.Change("voyages.json", root => root["voyage"] = new JsonArray());
				data.Change("crew.json", root =>
				{
					foreach (var crew in (JsonArray)root["crew"])
					{
						// Every crew member at status 3 is reset to 0, so the status 3 checked at
						// the end can only come from starting this voyage.
						if (JsonData.Int((JsonObject)crew, "active_status") == 3)
						{
							crew["active_status"] = 0;
						}
					}
				});
				using (var host = OnTheMap(data))
				{
					Assert.Null(host.Click("SectorMapUIPanel/voyageBtn"));
					// Next stays off until the ship and each crew slot are chosen.
					Assert.Contains("nextBtn [button, off]", host.Screen());
					Assert.Null(host.Click("crewSelectPrefab(Clone)[First Officer]"));
					Assert.Null(host.Click("prefab(Clone)[Data]/button"));
					Assert.Null(host.Click("crewSelectPrefab(Clone)[Chief Engineer]"));
					Assert.Null(host.Click("prefab(Clone)[La Forge]/button"));
					// The total antimatter shown after choosing the crew must match the health
					// shown once the voyage starts.
					Assert.Contains("totalAntimatterTxt \"1350\"", host.Screen());

					Assert.Null(host.Click("VoyageSelectPanel/nextBtn"));
					host.Wait(4);
					Assert.Null(host.Type("VoyageSelectPanel/nameInput", "Far Horizon"));
					Assert.Null(host.Click("VoyageSelectPanel/startVoyageBtn"));
					host.Wait(1);

					string screen = host.Screen();
					Assert.Contains("VoyageDetailsPanel [panel Fullscreen]", screen);
					Assert.Contains("healthText \"1350\"", screen);
					// the log's first line once, then the voyage's next event
					host.Wait(45);
					string later = host.Screen();
					// After 45 seconds of updates, the first log line must still appear on exactly
					// one screen line.
					Assert.Single(Lines(later, "Far Horizon leaves on"));
					Assert.Contains("narrativeText \"Sensors chart a cluster of rogue planets.\"", later);
					var voyage = Game(host).Store.Find("voyage", v => JsonData.Str(v, "name") == "Far Horizon");
					Assert.Equal("started", JsonData.Str(voyage, "state"));
					Assert.Equal(3, JsonData.Int(Game(host).Store.Get("crew", 2), "active_status"));
				}
			}
		}

		[Fact]
		public void AVoyageUnderWayMeetsItsDilemmaThenIsRecalled()
		{
			using (var host = OnTheMap())
			{
				Assert.Null(host.Click("SectorMapUIPanel/voyageBtn"));
				host.Wait(4);
				string dilemma = host.Screen();
				Assert.Contains("dilemmaHeaderTxt \"Dilemma: A Derelict Borg Cube\"", dilemma);
				// No ok button is shown while the dilemma is still unanswered.
				Assert.DoesNotContain("okButton", dilemma);

				Assert.Null(host.Click("button1/option1Button"));
				host.Wait(3);
				string outcome = host.Screen();
				Assert.Contains("resolutionSynopsisTxt \"Data recovers a trove of Borg nanoprobes.\"", outcome);
				Assert.DoesNotContain("dilemmaHeaderTxt", outcome);
				Assert.Null(host.Click("resolutionPanel/okButton"));
				host.Wait(2);
				Assert.Contains("narrativeText \"Data recovers a trove of Borg nanoprobes.\"", host.Screen());
				// The switch button shows the voyage's crew cards, and tapping one opens the
				// shared item info popup, which is closed before the long wait.
				Assert.Null(host.Click("VoyageDetailsPanel/switchButton"));
				Assert.Null(host.Click("voyageCrewCard(Clone)[Data]/button"));
				Assert.Contains("flavorTxt \"An android officer.\"", host.Screen());
				Assert.Null(host.Click("ItemInfoPopup/btnClose"));

				// five minutes on: an event every 20 s, each shown once, hazards checked against the crew's skills
				host.Wait(300);
				string log = host.Screen();
				Assert.Single(Lines(log, "Data recovers a trove"));
				// Entries at index 4 or below and hp_change entries are not counted; 300 seconds
				// at one event per 20 seconds gives 15.
				Assert.Equal(15, Game(host).Store.FindAll("voyage_narrative", e => JsonData.Int(e, "index") > 4 && JsonData.Str(e, "encounter_type") != "hp_change").Count);
				Assert.Contains("voyageDurationText \"2h 5m\"", log);
				Assert.Contains("narrativeText \"Hazard passed: +5 antimatter.\"", log);
				Assert.DoesNotContain("healthText \"1800\"", log);
				// The antimatter must have moved away from 1800, both in the store and on screen.
				Assert.NotEqual(1800, JsonData.Int(Game(host).Store.Get("voyage", 1), "hp"));

				Assert.Null(host.Click("VoyageDetailsPanel/recallButton"));
				// Recall only happens once the confirmation popup's confirm button is pressed.
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
				host.Wait(1);

				string screen = host.Screen();
				Assert.Contains("costTxt \"20 Dilithium\"", screen);
				var voyage = Game(host).Store.Get("voyage", 1);
				Assert.Equal("recalled", JsonData.Str(voyage, "state"));
				Assert.Equal("resolved", JsonData.Str(JsonData.Obj(voyage, "dilemma"), "state"));
				// The dilemma stays resolved after the recall, and the loot found is kept as
				// pending rewards.
				Assert.Equal(2, JsonData.Arr(JsonData.Obj(voyage, "pending_rewards"), "loot").Count);
			}
		}

		// a reward found of none of its item shows no popup: the log's updates after it still show
		[Fact]
		public void ARewardFoundOfNoneDoesNotHoldUpTheLog()
		{
			using (var data = new ServerDataCopy())
			{
				// The first potential reward of voyage description 1 is set to quantity 0.
				data.Change("voyages.json", root => ((JsonObject)JsonData.Arr(ServerDataCopy.Record(root, "voyage_description", 1), "potential_rewards")[0])["quantity"] = 0);
				using (var host = OnTheMap(data))
				{
					PastTheDilemma(host);
					host.Wait(300);
					string log = host.Screen();
					Assert.Contains("narrativeText \"The crew salvages 0 Isolinear Chip.\"", log);
					// The anomaly line shown after the zero-quantity reward proves that the log
					// kept updating.
					Assert.Contains("narrativeText \"A spatial anomaly bends the ship's course.\"", log);
				}
			}
		}

		[Fact]
		public void AVoyageHomeShowsItsSummaryAndClaimingItFreesTheCrew()
		{
			using (var data = new ServerDataCopy())
			{
				// With voyage 1 marked completed, the voyage button opens the summary panel.
				data.Change("voyages.json", root => ServerDataCopy.Record(root, "voyage", 1)["state"] = "completed");
				using (var host = OnTheMap(data))
				{
					Assert.Null(host.Click("SectorMapUIPanel/voyageBtn"));
					host.Wait(1);
					string summary = host.Screen();
					Assert.Contains("VoyageSummaryPanel [panel Fullscreen]", summary);
					Assert.Contains("rewardName \"Isolinear Chip\"", summary);

					Assert.Null(host.Click("VoyageSummaryPanel/primaryBtn"));
					host.Wait(1);

					var game = Game(host);
					// Claiming removes the voyage record and frees crew 2 back to status 0. It
					// also leaves 18 of archetype 301, and clears the voyages on the client's
					// account as well.
					Assert.Null(game.Store.Get("voyage", 1));
					Assert.Equal(0, JsonData.Int(game.Store.Get("crew", 2), "active_status"));
					Assert.Equal(18, JsonData.Int(game.Store.Find("item", i => JsonData.Long(i, "archetype_id") == 301), "quantity"));
					Assert.Empty(Account.Instance.character.voyages);
				}
			}
		}

		[Fact]
		public void AVoyageOutOfAntimatterFailsAndIsRevivedForItsCost()
		{
			// no voyage consumable held
			using (var data = new ServerDataCopy())
			{
				// With only 40 antimatter, the voyage runs out within the 600-second wait.
				data.Change("voyages.json", root => ServerDataCopy.Record(root, "voyage", 1)["hp"] = 40);
				data.Change("items.json", root => ((JsonArray)root["item"]).RemoveAt(6));
				using (var host = OnTheMap(data))
				{
					PastTheDilemma(host);
					host.Wait(600);

					string failed = host.Screen();
					Assert.Contains("healthText \"0\"", failed);
					Assert.Contains("recallButtonText \"Voyage abandon\"", failed);
					Assert.Contains("costTxt \"50 Dilithium\"", failed);
					Assert.Equal("failed", JsonData.Str(Game(host).Store.Get("voyage", 1), "state"));

					// With no consumable held, the revive goes through the purchase popup.
					Assert.Null(host.Click("VoyageDetailsPanel/buyButton/button"));
					Assert.Null(host.Click("PurchasePopupPanel/confirmObj/confirmBtn/button"));
					host.Wait(3);
					string revived = host.Screen();
					Assert.Contains("healthText \"2500\"", revived);
					Assert.Contains("recallButtonText \"Voyage recall\"", revived);
					// Taking the 50 Dilithium shown from the 120 left in the consumable test gives
					// 70.
					Assert.Equal(70, JsonData.Long(Game(host).Player, "premium_purchasable"));
					Assert.Equal("started", JsonData.Str(Game(host).Store.Get("voyage", 1), "state"));
				}
			}
		}

		[Fact]
		public void AFailedVoyageIsRevivedWithTheVoyageConsumableHeldInstead()
		{
			using (var data = new ServerDataCopy())
			{
				data.Change("voyages.json", root => ServerDataCopy.Record(root, "voyage", 1)["hp"] = 40);
				using (var host = OnTheMap(data))
				{
					PastTheDilemma(host);
					host.Wait(600);

					Assert.Null(host.Click("VoyageDetailsPanel/buyButton/button"));
					// Holding the consumable swaps the purchase popup for a plain confirmation.
					// Item 7 is used up, both in the store and on the account, and the balance
					// stays at 120.
					Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
					host.Wait(3);
					Assert.Contains("healthText \"2500\"", host.Screen());
					Assert.Null(Game(host).Store.Get("item", 7));
					Assert.Equal(120, JsonData.Long(Game(host).Player, "premium_purchasable"));
					Assert.DoesNotContain(Account.Instance.character.items, i => i.id == 7);
				}
			}
		}

		static List<string> Lines(string screen, string text)
		{
			// Splits the screen on newlines and keeps every line that contains the text, so that a
			// count of matches shows how often the line appears.
			return new List<string>(screen.Split('\n')).FindAll(line => line.Contains(text));
		}

		static NarrativeEvent Event(string type, int seconds, params Reward[] rewards)
		{
			// Builds a log entry of the given type and time, adding the rewards to its list in the
			// order given.
			var entry = new NarrativeEvent();
			entry.encounterType = type;
			entry.eventTime = seconds;
			entry.rewards.AddRange(rewards);
			return entry;
		}

		[Fact]
		public void TheLogShowsItsClockInHoursAndMinutesAndCollectsTheRewardsFound()
		{
			var log = new NarrativeLog();
			log.narrativeEvents.Add(Event("flavor", 59));
			log.narrativeEvents.Add(Event("reward", 3 * 3600 + 5 * 60, new Reward { quantity = 4 }, new Reward { quantity = 1 }));
			log.narrativeEvents.Add(Event("reward", 7200, new Reward { quantity = 2 }));

			// 59 seconds shows as 0:00 because minutes are truncated; 3 × 3600 + 5 × 60 = 11100
			// seconds shows as 3:05.
			Assert.Equal("0:00", log.narrativeEvents[0].EventTime());
			Assert.Equal("3:05", log.narrativeEvents[1].EventTime());
			// The rewards are collected across events in log order: 4 and 1 from the second event,
			// then 2 from the third.
			Assert.Equal(new[] { 4, 1, 2 }, log.LatestRewards().ConvertAll(r => r.quantity).ToArray());
			Assert.Equal(VoyageItem.LineItemType.RewardText, VoyageDetailsPanel.LineItemTypeFromEncounterType("reward"));
			Assert.Equal(VoyageItem.LineItemType.DamageBanner, VoyageDetailsPanel.LineItemTypeFromEncounterType("hp_change"));
			// An encounter type with no line type throws instead of falling back to a default.
			Assert.Throws<ArgumentException>(() => VoyageDetailsPanel.LineItemTypeFromEncounterType("story"));
		}

		[Fact]
		public void ACrewMembersVoyageSkillIsItsCorePlusTheMiddleOfItsRange()
		{
			var crew = new OwnedCrew();
			// The values are longs, as numbers arrive from JSON.
			JsonSerializable.Deserialize(crew, new Dictionary<string, object>
			{
				{ "id", 7L },
				{ "skills", new Dictionary<string, object> { { "science_skill", new Dictionary<string, object> { { "core", 580L }, { "range_min", 100L }, { "range_max", 231L } } } } }
			});

			// whole numbers: the middle of 100..231 counts as 165
			Assert.Equal(745f, VoyageSelectPanel.EvaluateSkillAverage(crew, Skill.science_skill));
			// The core of 580 plus (100 + 231) / 2 = 331 / 2, which is 165, gives 745 both as a
			// float and as a whole number.
			Assert.Equal(745, VoyageSelectPanel.ModifiedSkillValue(crew, Skill.science_skill));
		}
	}
}
