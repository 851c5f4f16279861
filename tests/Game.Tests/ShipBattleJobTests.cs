/*
 * Plays ship battles through the game's UI by clicking element paths on a `Host` and waiting
 * simulated seconds, then checks the rendered screen text and the store and player JSON. `Engaged`
 * builds on `ShipJobTests.AtBattleStart`, so the tests that use it begin inside a running battle.
 * Tests that need other data edit a `ServerDataCopy` before the host is created from it, because
 * the host reads that data at start. The boss fight attempt calls the account model directly and
 * lets the host settle. The last test runs `BossBattleSimulation` on its own, seeded, with no
 * host.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Ship battles (area 10): started from a mission's ship battle quest, played with the battle UI and completed with
	// the server stand-in, as a user does it through the Player; a boss fight attempt; then the boss battle's flocking
	// simulation.
	public class ShipBattleJobTests : JobTest
	{
		/// <summary>
		/// Picks the opponent, then confirms the popup. Each click is expected to return null, so a
		/// missing element fails the test at the click rather than later.
		/// </summary>
		static Host Engaged()
		{
			var host = ShipJobTests.AtBattleStart();
			Assert.Null(host.Click("opponentItem/btn/button"));
			Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
			return host;
		}

		[Fact]
		public void AQuestsShipBattleIsFoughtToTheEndAndItsRewardsHandedOut()
		{
			using (var host = Engaged())
			{
				// Thirty waited seconds are enough for this battle to finish and the rewards panel
				// to show.
				host.Wait(30);

				string screen = host.Screen();
				Assert.Contains("RewardsPanel [panel HudPanel]", screen);
				Assert.Contains("successTxt \"Success\"", screen);
				Assert.DoesNotContain("failCrewBtn", screen);
				// The lost battle below leaves money at 25000, so this win adds 300 credits.
				Assert.Contains("creditsTxt \"25300\"", screen);
				// the next difficulty opens with the win
				Assert.Contains("difficultyPlayTxt \"Play Elite\"", screen);
				var game = Game(host);
				// The `ship_battle` record is gone from the store once the battle is over, whether
				// it was won or lost.
				Assert.Null(game.Store.Get("ship_battle", 1));
				// Quest index 1 is the ship battle quest. Mastery level 0 is the one played, and
				// level 1 is the one the win unlocks.
				var quest = (JsonObject)JsonData.Arr(game.Store.Get("mission", 1), "quests")[1];
				var level = (JsonObject)JsonData.Arr(quest, "mastery_levels")[0];
				Assert.Equal(1, JsonData.Int(JsonData.Obj(level, "progress"), "goal_progress"));
				Assert.False(JsonData.Bool((JsonObject)JsonData.Arr(quest, "mastery_levels")[1], "locked"));

				// the battle won counts as the quest won: a star more on the episode's marker
				Assert.Null(host.Click("RewardsPanel/actionBtn"));
				// The action button leads through the crew details panel, which must be closed
				// before the sector map button can be reached.
				host.Wait(2);
				Assert.Null(host.Click("CrewDetailsPanel/btnClose"));
				Assert.Null(host.Click("HUD/btnSectorMap"));
				host.Wait(2);
				Assert.Contains("completionTxt \"5/9\"", host.Screen());
			}
		}

		// Tomalak's warbird outguns the Enterprise-D at Epic (open once Elite is won): the battle is lost, nothing is won,
		// and the result leads to the ships in the store.
		[Fact]
		public void AnEpicBattleAgainstAStrongerShipIsLostAndItsResultLeadsToTheStore()
		{
			using (var data = new ServerDataCopy())
			{
				// The Epic level must be unlocked in the data before the host starts, or the
				// second `nextLevelBtn` click would not reach it.
				data.Change("missions.json", root => Epic((JsonObject)JsonData.Arr(ServerDataCopy.Record(root, "mission", 1), "quests")[1])["locked"] = false);
				using (var host = ShipJobTests.AtBattleStart(data))
				{
					// Each click steps up one difficulty: Normal, then Elite, then Epic.
					Assert.Null(host.Click("ShipBattleStartPanel/nextLevelBtn"));
					Assert.Null(host.Click("ShipBattleStartPanel/nextLevelBtn"));
					Assert.Contains("difficultyTitle \"Epic\"", host.Screen());
					Assert.Null(host.Click("opponentItem/btn/button"));
					Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
					// A longer wait than the won battle, so the stronger opponent has time to win.
					host.Wait(60);

					string screen = host.Screen();
					Assert.Contains("RewardsPanel [panel HudPanel]", screen);
					Assert.Contains("failBtnTitle \"Improve ship\"", screen);
					Assert.DoesNotContain("successTxt", screen);
					Assert.DoesNotContain("difficultyPlayBtn", screen);
					Assert.DoesNotContain("warpButtons", screen);
					var game = Game(host);
					Assert.Null(game.Store.Get("ship_battle", 1));
					// The loss pays nothing, so money stays at its starting 25000.
					Assert.Equal(25000, JsonData.Long(game.Player, "money"));
					var quest = (JsonObject)JsonData.Arr(game.Store.Get("mission", 1), "quests")[1];
					Assert.Equal(0, JsonData.Int(JsonData.Obj(Epic(quest), "progress"), "goal_progress"));

					Assert.Null(host.Click("RewardsPanel/failureInfo/failShipShopBtn"));
					host.Wait(2);
					Assert.Contains("StoreFront", host.Screen());
				}
			}
		}

		/// <summary>
		/// Takes index 2, the level two `nextLevelBtn` clicks past Normal.
		/// </summary>
		static JsonObject Epic(JsonObject quest)
		{
			return (JsonObject)JsonData.Arr(quest, "mastery_levels")[2];
		}

		// A crew member put at a battle station starts the battle stations tutorial: Worf explains, the first battle's
		// first action is pointed out once ready, and that battle's rewards come without their panel.
		[Fact]
		public void TheBattleStationsTutorialPointsOutTheFirstActionOfTheNextBattle()
		{
			using (var host = ShipJobTests.AtBattleStart())
			{
				// Putting a crew member in action slot 0 starts the tutorial dialog. Its continue
				// button must be clicked before the crew panel can be closed.
				Assert.Null(host.Click("battleStations/actionSlots0/button"));
				Assert.Null(host.Click("crewPanel/scrollRect/m_Content/prefab(Clone)[Sulu]/button"));
				Assert.Contains("characterNameTxt \"Worf\"", host.Screen());
				Assert.Null(host.Click("TutorialTooltipPanel/characterGroup/characterContinueBtn"));
				Assert.Null(host.Click("battleStations/crewPanel/closeBtn"));
				Assert.Null(host.Click("opponentItem/btn/button"));
				Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
				host.Wait(3);

				string ready = host.Screen();
				Assert.Contains("tooltipTxt \"Your first action is ready: fire it!\"", ready);
				// a plain tooltip: the dialog before it, with its continue button, is gone
				Assert.DoesNotContain("characterContinueBtn", ready);
				// The mask stays up until the pointed-out action button is clicked.
				Assert.Contains("TutorialMaskPanel [panel TutorialMask]", ready);
				Assert.Null(host.Click("ShipBattlePanel/actionButtons0"));
				host.Wait(1);
				Assert.DoesNotContain("TutorialMaskPanel", host.Screen());

				// The tutorial battle still pays the same 300 credits as a normal win, but no
				// rewards panel is shown.
				host.Wait(40);
				Assert.DoesNotContain("RewardsPanel", host.Screen());
				Assert.Equal(25300, JsonData.Long(Game(host).Player, "money"));
				var progress = Game(host).Character["tutorials"].AsArray();
				Assert.Contains(progress, p => JsonData.Str((JsonObject)p, "symbol") == "battle_stations" && JsonData.Str((JsonObject)p, "state") == "completed");
			}
		}

		[Fact]
		public void TooFewChronitonsForTheBattleAreBoughtWithDilithiumAtTheExchangesPrice()
		{
			using (var data = new ServerDataCopy())
			{
				// Clearing the stored overflow leaves the player short of chronitons, so picking
				// the opponent opens the purchase offer instead of the confirmation.
				data.Change("player.json", root => JsonData.Obj(root, "character")["replay_energy_overflow"] = 0);
				using (var host = ShipJobTests.AtBattleStart(data))
				{
					Assert.Contains("difficultyTitle \"Normal\"", host.Screen());
					Assert.Null(host.Click("opponentItem/btn/button"));
					string offer = host.Screen();
					Assert.Contains("initialTxt \"You need 6 more Chronitons.", offer);
					Assert.Contains("costTxt \"30 Dilithium\"", offer);
					Assert.DoesNotContain("Watch video", offer);

					Assert.Null(host.Click("PurchasePopupPanel/confirmObj/confirmBtn/button"));
					host.Wait(2);
					Assert.Contains("currentEnergy \"100\"", host.Screen());
					// After paying 30 dilithium, 90 is left, so the player started with 120.
					Assert.Equal(90, JsonData.Long(Game(host).Player, "premium_purchasable"));
				}
			}
		}

		[Fact]
		public void TheBattlesActionButtonsFireTheShipsActionsAndTheTimerRunsDown()
		{
			using (var host = Engaged())
			{
				host.Wait(3);
				string battle = host.Screen();
				Assert.Contains("ShipBattlePanel [panel Fullscreen]", battle);
				Assert.Contains("characterName \"Commander Tomalak\"", battle);
				// The timer reads 179 after three waited seconds.
				Assert.Contains("timerText \"179\"", battle);

				// Firing action 0 shows its name on the button and starts its cooldown text.
				Assert.Null(host.Click("ShipBattlePanel/actionButtons0"));

				string after = host.Screen();
				Assert.Contains("textSmall \"Evasive Maneuvers\"", after);
				Assert.Contains("cooldownText", after);
			}
		}

		[Fact]
		public void ABossFightAttemptStartsABattleAgainstItsBoss()
		{
			using (var host = Started())
			{
				// Attempts the first boss fight through the model rather than the UI. `Settle`
				// lets the resulting work finish before the store is read.
				var fight = Account.Instance.character.bossFights[0];

				fight.Attempt();
				host.Settle();

				var battle = Game(host).Store.Get("ship_battle", 1);
				var started = JsonData.Obj(battle, "battle");
				Assert.True(JsonData.Bool(started, "boss_fight"));
				Assert.Equal("The Borg Cube", JsonData.Str(started, "opponent_name"));
				Assert.Equal(1, JsonData.Int(Game(host).Store.Get("boss_fight", 1), "attempts"));
			}
		}

		[Fact]
		public void TheBossBattlesFleetFliesAtNoMoreThanItsShipsTopSpeedsAndItsModelsFollowTheSimulation()
		{
			// A fixed seed makes ship placement and steering repeat from run to run.
			Random.InitState(7);
			var sim = new BossBattleSimulation();
			sim.init(8);
			var reps = new List<GameObject>();
			foreach (var ship in sim.ships)
			{
				// Every ship gets a `rep` object and the simulation gets a camera, so `update` has
				// transforms to move.
				ship.rep = new GameObject("ship");
				reps.Add(ship.rep);
			}
			sim.camera = new GameObject("camera");

			// 600 steps of 0.05 seconds is 30 simulated seconds. Speed is checked after every
			// step, with 0.001 of float slack.
			for (int i = 0; i < 600; i++)
			{
				sim.update(0.05f);
				foreach (var ship in sim.ships)
				{
					Assert.True(ship.momentum.magnitude <= ship.maxSpeed + 0.001f);
				}
			}

			Assert.Equal(8, sim.ships.Count);
			// The player's ship is the second of the eight.
			Assert.Same(sim.ships[1], sim.player_ship);
			foreach (var ship in sim.ships)
			{
				// Each model's local position is the simulated position multiplied by
				// `ShipState.scale`.
				Assert.Equal(ship.position * ShipState.scale, ship.rep.transform.localPosition);
			}
			Assert.NotEqual(Vector3.zero, sim.camera.transform.localPosition);
		}
	}
}
