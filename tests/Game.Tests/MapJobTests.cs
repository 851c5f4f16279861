/*
 * Exercises the sector map and what it leads to: travel between and within systems, the space
 * scene that arrival loads, scanning a place, and warping won missions for chronitons. The helpers
 * open the map or a quest, or travel to a place ring. They wait out fades and flights with
 * Host.Wait, which advances the game's time. Tests check screen text, the server's player and
 * character records, and live scene objects such as SpaceWorld, SpaceShip and FeatureSetup. Some
 * tests set up chronitons or experience by changing player.json in a ServerDataCopy, or by editing
 * the server's character record directly.
 */
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using TelveVia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// The sector map, travel and scans (area 6) and the space scene travel loads (area 22), as a user does them through
	// the Player against the server stand-in.
	public class MapJobTests : JobTest
	{
		/// <summary>
		/// Reads the place of the character's location as the server stores it.
		/// </summary>
		static string Location(Host host)
		{
			return JsonData.Str(JsonData.Obj(Game(host).Character, "location"), "place");
		}

		// The episode's marker on the map opens its timeline, where the first quest (won already) is chosen.
		static void OpenTheFirstQuest(Host host)
		{
			Assert.Null(host.Click("HUD/btnSectorMap"));
			host.Wait(2f);
			Assert.Null(host.Click("mainStoryMissionPrefab(Clone)/button"));
			// #1 picks the first quest item in the timeline.
			Assert.Null(host.Click("questItemPrefab(Clone)#1/btn"));
		}

		// The map opens (its fade-in takes half a second), a place on a star is clicked, the travel is confirmed.
		internal static void TravelFromTheMap(Host host, string placeRing)
		{
			Assert.Null(host.Click("HUD/btnSectorMap"));
			host.Wait(2f);
			Assert.Null(host.Click(placeRing));
			Assert.Null(host.Click("TravelConfirmationPopup/btnEngage"));
			// Ten seconds covers the flight or warp and the arrival.
			host.Wait(10f);
		}

		[Fact]
		public void TravellingToAnotherSystemFromTheMapWarpsThereAndArrives()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/btnSectorMap"));
				host.Wait(2f);
				string map = host.Screen();
				Assert.Contains("SectorMapUIPanel [panel GalaxyMap]", map);
				Assert.Contains("infoTxt \"Unnatural Selection\"", map);
				Assert.Contains("nextPOILabel \"0/1\"", map);
				// The next-point button steps the label from 0/1 to 1/1.
				Assert.Null(host.Click("SectorMapUIPanel/nextPOIBtn"));
				host.Wait(2f);
				Assert.Contains("nextPOILabel \"1/1\"", host.Screen());

				Assert.Null(host.Click("Qo'noS/mapPlaces2/ring"));
				Assert.Contains("txtTitle \"FIRST CITY\"", host.Screen());
				Assert.Null(host.Click("TravelConfirmationPopup/btnEngage"));
				host.Wait(10f);

				string screen = host.Screen();
				Assert.Contains("txtOrbitalName \"First City\"", screen);
				Assert.DoesNotContain("SectorMapUIPanel", screen);
				Assert.Equal("qonos_first_city", Location(host));
				// Arrival clears the destination place to an empty string.
				Assert.Equal("", JsonData.Str(JsonData.Obj(Game(host).Character, "destination"), "place"));
			}
		}

		[Fact]
		public void TravellingWithinTheSystemFliesOverToThePlace()
		{
			using (var host = Started())
			{
				TravelFromTheMap(host, "Vulcan/mapPlaces1/ring");

				Assert.Contains("txtOrbitalName \"Vulcan Orbit\"", host.Screen());
				Assert.Equal("vulcan_orbit", Location(host));
				// A trip inside the system gets there without entering subspace.
				Assert.False(SpaceShip.instance.inSubspaceTravel);
			}
		}

		[Fact]
		public void TheSpaceSceneTravelLoadsHoldsTheSunNebulaFlotsamAndShipSlotsWithTheShipParkedThere()
		{
			using (var host = Started())
			{
				// Kept from before travel so the test can check afterwards that travel replaced
				// it.
				var parked = SpaceWorld.instance;
				Assert.NotNull(parked);
				Assert.NotNull(SpaceShip.instance.model);

				TravelFromTheMap(host, "Qo'noS/mapPlaces2/ring");

				// Unity's == reports a destroyed object as null, which Assert.Null would not. So
				// this passes once the old world is destroyed.
				Assert.True(parked == null);
				var world = SpaceWorld.instance;
				// The new world is a root object of the scene named "scene", and the sun, the
				// nebula and the feature setup are its children.
				Assert.Contains(world.gameObject, SceneManager.GetSceneByName("scene").GetRootGameObjects());
				Assert.Same(world.transform, SunLight.instance.transform.parent);
				Assert.Same(world.transform, NebulaDescriptor.instance.transform.parent);
				Assert.NotNull(world.GetComponentInChildren<FlotsamDescriptor>());
				var setup = FeatureSetup.currentSetup;
				Assert.Same(world.transform, setup.transform.parent);
				// The setup has three ship slots, and one of them holds the player's ship.
				Assert.Equal(3, setup.GetShipParents().Length);
				Assert.Contains(SpaceShip.instance.shipParent, setup.GetShipParents());
				// Exactly one space camera exists after the scene load.
				Assert.Single(Object.FindObjectsOfType<SpaceCamera>());
				Assert.False(SpaceShip.instance.inWarp);
			}
		}

		[Fact]
		public void ScanningThePlaceFindsItsRewardsAndStartsTheCooldown()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("locationInfoPanel/openScanBtn"));
				Assert.Null(host.Click("scanBuyBtn/button"));
				host.Wait(2f);

				string screen = host.Screen();
				Assert.Contains("ConfirmationScanningPopupPanel [panel", screen);
				Assert.Contains("rewardName \"Isolinear Chip\"", screen);
				Assert.Contains("txtAmount \"500\"", screen);
				Assert.Contains("actionTxt \"Cooling down\"", screen);
				// The scan found 500 credits, so 25000 becomes 25500.
				Assert.Equal(25500, JsonData.Long(Game(host).Player, "money"));
				Assert.True(JsonData.IsTimer(JsonData.Obj(Game(host).Character, "seconds_to_scan_cooldown")));
				// readyAt is the server-clock second at which the scan cooldown runs out.
				double readyAt = host.Server.Clock.Seconds + JsonData.SecondsLeft(Game(host).Character, "seconds_to_scan_cooldown", host.Server.Clock);

				// while it cools down, a watched video scans once more
				Assert.Null(host.Click("ConfirmationScanningPopupPanel/videoBtn"));
				// Waits out the ad plus two seconds. The extra scan pays 250, bringing money to
				// 25750.
				host.Wait(VideoAdProvider.AdSeconds + 2);
				Assert.Contains("txtAmount \"250\"", host.Screen());
				Assert.Equal(25750, JsonData.Long(Game(host).Player, "money"));

				// the game says in play when the scanners are ready again
				Assert.Null(host.Click("ConfirmationScanningPopupPanel/confirmBtn"));
				// Waits until five seconds before readyAt, then polls one second at a time for at
				// most ten more seconds. The notification is caught soon after it appears without
				// depending on exact timing.
				host.Wait((float)(readyAt - host.Server.Clock.Seconds) - 5);
				string ready = host.Screen();
				for (int i = 0; i < 10 && !ready.Contains("NotificationPopupPanel"); i++)
				{
					host.Wait(1);
					ready = host.Screen();
				}
				Assert.Contains("NotificationPopupPanel [panel PopupInner]", ready);
				Assert.Contains("titleTxt \"Your scanners are ready.\"", ready);

				// the place scanned out, a scan finds nothing
				Assert.Null(host.Click("locationInfoPanel/openScanBtn"));
				Assert.Null(host.Click("scanBuyBtn/button"));
				host.Wait(2f);
				// The place is scanned out, so a new scan finds nothing.
				Assert.Contains("messageTxt \"The scan found nothing here.\"", host.Screen());
			}
		}

		[Fact]
		public void WarpingAWonMissionHandsOutItsRewardsForItsChronitons()
		{
			using (var host = Started())
			{
				// the map's icons come from their atlas: none is missing
				Assert.Equal(0, ExceptionsDuring(() => OpenTheFirstQuest(host), UnityEngine.LogType.Error));
				Assert.Contains("questName \"Distress Call\"", host.Screen());

				Assert.Null(host.Click("QuestPopup/warpButtons/warpBtn/button"));
				host.Wait(5f);

				string screen = host.Screen();
				Assert.Contains("RewardsPanel [panel", screen);
				Assert.Contains("txtAmount \"150\"", screen);
				// The warp pays 150 credits, so 25000 becomes 25150.
				Assert.Equal(25150, JsonData.Long(Game(host).Player, "money"));
				// The warp spends 6 chronitons, taking 60 to 54. The video warp test keeps 60, so
				// 60 is the count before.
				Assert.Equal(54, JsonData.Long(Game(host).Character, "replay_energy_overflow"));
			}
		}

		[Fact]
		public void AWarpsExperiencePastTheCaptainsNextLevelOpensTheLevelUp()
		{
			using (var data = new ServerDataCopy())
			{
				// Sets experience to 6000, so the warp's experience passes the captain's next
				// level.
				data.Change("player.json", root => JsonData.Obj(root, "character")["xp"] = 6000);
				using (var host = Started(data))
				{
					OpenTheFirstQuest(host);
					Assert.Null(host.Click("QuestPopup/warpButtons/warpBtn/button"));
					host.Wait(5f);
					Assert.Null(host.Click("RewardsPanel/actionBtn"));
					host.Wait(2f);

					string screen = host.Screen();
					Assert.Contains("LevelUpPanel [panel HudPanel]", screen);
					Assert.Contains("levelUpNumber \"13\"", screen);
					Assert.Contains("txtAmount \"10\"", screen);
					// The level-up panel shows no reward item row.
					Assert.Null(host.Find("LevelUpPanel/rewardItemPrefab"));
					// The warp added 300 experience, from 6000 to 6300.
					Assert.Equal(6300, JsonData.Long(Game(host).Character, "xp"));
					Assert.Equal(130, JsonData.Long(Game(host).Player, "premium_purchasable"));
				}
			}
		}

		[Fact]
		public void AWarpForAWatchedVideoCostsNoChronitonsAndAnotherVideoDoublesItsRewards()
		{
			using (var host = Started())
			{
				OpenTheFirstQuest(host);

				Assert.Null(host.Click("QuestPopup/warpButtons/warpVideoBtn/button"));
				host.Wait(VideoAdProvider.AdSeconds + 5f);
				Assert.Contains("txtAmount \"150\"", host.Screen());
				Assert.Equal(25150, JsonData.Long(Game(host).Player, "money"));
				// The video warp spends no chronitons: they stay at 60.
				Assert.Equal(60, JsonData.Long(Game(host).Character, "replay_energy_overflow"));

				Assert.Null(host.Click("RewardsPanel/doubleRewardsBtn"));
				host.Wait(VideoAdProvider.AdSeconds + 5f);
				Assert.Contains("txtAmount \"300\"", host.Screen());
				// The second video doubles the reward, 150 more, so 300 shows and money reaches
				// 25300.
				Assert.Equal(25300, JsonData.Long(Game(host).Player, "money"));
			}
		}

		[Fact]
		public void AWarpTheServerRefusesLeavesTheUiUsable()
		{
			using (var host = Started())
			{
				OpenTheFirstQuest(host);
				// the chronitons were spent on another device meanwhile
				Game(host).Character["replay_energy_overflow"] = 0;
				Game(host).Character["seconds_from_replay_energy_basis"] = 0;
				Assert.Null(host.Click("QuestPopup/warpButtons/warpBtn/button"));
				// The refusal shows as an error. Closing it and then the quest popup must both
				// succeed.
				Assert.Contains("Not enough chronitons.", host.Screen());
				Assert.Null(host.Click("ErrorPanel(Clone)/CloseButton"));
				Assert.Null(host.Click("QuestPopup/closeBtn"));
			}
		}

		[Fact]
		public void AWarpThatFillsTheChronitonsLeavesThemFull()
		{
			using (var data = new ServerDataCopy())
			{
				// Starts with 6 chronitons, the cost of one warp.
				data.Change("player.json", root => JsonData.Obj(root, "character")["replay_energy_overflow"] = 6);
				using (var host = Started(data))
				{
					OpenTheFirstQuest(host);
					Assert.Null(host.Click("QuestPopup/warpButtons/warpBtn/button"));
					host.Wait(5f);
					// After the first warp, the basis reads -1.
					Assert.Equal(-1, JsonData.Double(Game(host).Character, "seconds_from_replay_energy_basis"));
					Assert.Null(host.Click("RewardsPanel/actionBtn"));
					host.Wait(2f);
					Assert.Null(host.Click("questItemPrefab(Clone)#1/btn"));

					Assert.Null(host.Click("QuestPopup/warpButtons/warpBtn/button"));
					host.Wait(5f);
					Assert.Contains("RewardsPanel [panel", host.Screen());
					// After the second warp, the basis is 94 × 360 = 33840 seconds.
					Assert.Equal(94 * 360, JsonData.Double(Game(host).Character, "seconds_from_replay_energy_basis"));
				}
			}
		}
	}
}
