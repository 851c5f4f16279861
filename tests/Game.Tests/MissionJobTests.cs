/*
 * Plays the mission area through a host that clicks UI paths, advances simulated seconds and dumps
 * the screen as text, then checks the server's store and the client's Account. The helpers build
 * on each other, and each expects the screen the one before left: OpenEpisode opens the timeline,
 * StartTheCure travels to and starts its third item, TakeOnChallenge plays one challenge, and
 * ToTheNarrative wins the whole conflict. Some tests change a ServerDataCopy before Started(data),
 * while others change a stored record mid-test and set it back. The last three tests read game
 * model objects from JSON and check their rules with no host, resetting any global config they
 * register.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;
using Stubs.Player;
using Stubs.Server;
using Xunit;

namespace Game.Tests
{
	// Missions, quests, away-team conflicts, disputes, cadet challenges, the timeline and mission rewards (area 9), as a
	// user plays them through the Player against the server stand-in; then the rules they rest on.
	public class MissionJobTests : JobTest
	{
		/// <summary>
		/// The server's own mission record, so tests see what the server holds rather than what the
		/// client shows.
		/// </summary>
		static JsonObject Mission(Host host, long id)
		{
			return Game(host).Store.Get("mission", id);
		}

		// The episode's marker on the map opens its timeline.
		static void OpenEpisode(Host host)
		{
			// Click returns null when the click lands, so asserting null stops the test at the
			// first click that did not.
			Assert.Null(host.Click("HUD/btnSectorMap"));
			// The map is given time to open before its marker is clicked.
			host.Wait(2f);
			Assert.Null(host.Click("mainStoryMissionPrefab(Clone)/button"));
		}

		// The dispute's marker on the map opens it (its intro, until it is accepted).
		static void OpenDispute(Host host)
		{
			Assert.Null(host.Click("HUD/btnSectorMap"));
			host.Wait(2f);
			Assert.Null(host.Click("disputeInfoPrefab(Clone)/button"));
			host.Wait(3f);
		}

		// The current quest of the episode, The Cure at Vulcan Orbit: the ship travels there and the quest starts.
		static void StartTheCure(Host host)
		{
			OpenEpisode(host);
			// The timeline's third item is The Cure, as the first test checks on its popup.
			Assert.Null(host.Click("questItemPrefab(Clone)#3/btn"));
			Assert.Null(host.Click("QuestPopup/actionBtn"));
			// Ten seconds cover the travel to Vulcan Orbit and the quest's start, and callers
			// expect the crew-select panel after them.
			host.Wait(10f);
		}

		// A crew card (the n-th; the last one chosen stays selected) takes on the first open challenge; the result is
		// shown, then dismissed.
		static void TakeOnChallenge(Host host, int card)
		{
			// Crew cards and challenge buttons are clones, told apart by an index that starts at
			// 1.
			Assert.Null(host.Click("crewCardTemplate(Clone)#" + card + "/button"));
			Assert.Null(host.Click("conflictButtonTemplate(Clone)#1/button"));
			host.Wait(10f);
			// The result panel is dismissed so the next screen read shows either the next
			// challenge or the rewards.
			Assert.Null(host.Click("challengeResult/btn"));
			host.Wait(5f);
		}

		[Fact]
		public void TheEpisodesCurrentQuestTravelsToItsPlaceAndStartsThere()
		{
			using (var host = Started())
			{
				OpenEpisode(host);
				string timeline = host.Screen();
				Assert.Contains("disputeTxt \"Unnatural Selection\"", timeline);
				Assert.Contains("diffLowCountTxt \"1/3\"", timeline);

				Assert.Null(host.Click("questItemPrefab(Clone)#3/btn"));
				Assert.Contains("questName \"The Cure\"", host.Screen());
				Assert.Null(host.Click("QuestPopup/actionBtn"));
				host.Wait(10f);

				string screen = host.Screen();
				Assert.Contains("ConflictCrewSelectPanel [panel Fullscreen]", screen);
				Assert.Contains("titleTxt \"The Cure\"", screen);
				Assert.Contains("costTxt \"6\"", screen);
				// The ship's place changes on the character record, and the server's mission sets
				// its current quest's status to 1.
				Assert.Equal("vulcan_orbit", JsonData.Str(JsonData.Obj(Game(host).Character, "location"), "place"));
				Assert.Equal(1, JsonData.Int(JsonData.Obj(Mission(host, 1), "current_quest"), "status"));
			}
		}

		[Fact]
		public void AnAwayTeamTakesOnTheChallengesOneCrewMemberEach()
		{
			using (var host = Started())
			{
				StartTheCure(host);
				Assert.Null(host.Click("startButton/button"));
				host.Wait(2f);
				string first = host.Screen();
				Assert.Contains("ConflictPanel [panel Fullscreen]", first);
				Assert.Contains("stageTxt \"Analyze the pathogen\"", first);
				// This is read right after the start, so the value reflects what starting the
				// quest took; the cadet challenge test reads 60 at the same point.
				Assert.Equal(54, JsonData.Long(Game(host).Character, "replay_energy_overflow"));

				TakeOnChallenge(host, 1);

				string second = host.Screen();
				Assert.Contains("stageTxt \"Synthesize the cure\"", second);
				Assert.Contains("title \"Synthesize an Antigen\"", second);
				// The first result succeeded, and the crew member it used is the one the conflict
				// marks tired, which is why the second challenge takes another card.
				var conflict = JsonData.Obj(Game(host).Character, "active_conflict");
				var result = (JsonObject)JsonData.Arr(conflict, "results")[0];
				Assert.True(JsonData.Bool(result, "success"));
				Assert.Equal(JsonData.Long(result, "crew"), JsonData.Long(conflict, "tired_crew_id"));
			}
		}

		[Fact]
		public void WinningTheConflictShowsItsRewardsAndMakesTheEpisodesNarrativeCurrent()
		{
			using (var host = Started())
			{
				StartTheCure(host);
				Assert.Null(host.Click("startButton/button"));
				host.Wait(2f);
				TakeOnChallenge(host, 1);
				TakeOnChallenge(host, 2);

				string screen = host.Screen();
				Assert.Contains("RewardsPanel [panel", screen);
				Assert.Contains("successTxt \"Success\"", screen);
				Assert.Contains("txtAmount \"200\"", screen);
				Assert.Equal(25200, JsonData.Long(Game(host).Player, "money"));
				var mission = Mission(host, 1);
				Assert.Equal(1, JsonData.Int(mission, "state"));
				// The mission stays in state 1 while its current quest moves on to quest 14, the
				// narrative that ToTheNarrative reaches.
				Assert.Equal(14, JsonData.Long(JsonData.Obj(mission, "current_quest"), "id"));
				Assert.Null(JsonData.Obj(Game(host).Character, "active_conflict"));
				// a mission won counts toward the daily "Complete 3 missions"
				Assert.Equal(2, Account.Instance.character.dailyActivities.Find(a => a.id == 1).progress);
			}
		}

		// The episode goes on with its narrative: each answer is sent as it is chosen, with its rewards, and the last one
		// completes the episode.
		// The conflict won and its rewards dismissed, the episode's narrative opens.
		static void ToTheNarrative(Host host)
		{
			StartTheCure(host);
			Assert.Null(host.Click("startButton/button"));
			host.Wait(2f);
			TakeOnChallenge(host, 1);
			TakeOnChallenge(host, 2);
			// Dismissing the rewards opens the narrative, so callers start on its first speaker.
			Assert.Null(host.Click("RewardsPanel/actionBtn"));
			host.Wait(2f);
		}

		[Fact]
		public void TheEpisodesNarrativeAfterTheConflictTakesTheCaptainsAnswersAndCompletesTheMission()
		{
			using (var host = Started())
			{
				ToTheNarrative(host);

				string first = host.Screen();
				Assert.Contains("speakerNameTxt \"Dr. Crusher\"", first);
				Assert.Contains("Title \"Seal them and send them to Starfleet Medical.\"", first);
				// The first step offers option buttons and no confirm button, and the chosen
				// option is sent when it is clicked.
				Assert.DoesNotContain("confirmBtn", first);
				Assert.Null(host.Click("optionBtnGroup/optionButtons1/Button"));

				string second = host.Screen();
				Assert.Contains("speakerNameTxt \"Admiral Nechayev\"", second);
				Assert.Contains("confirmTxt \"On our way.\"", second);
				// The second step has a single confirm, and it is the last answer, after which the
				// mission completes.
				Assert.Null(host.Click("MissionResponsePanel/confirmBtnGroup/confirmBtn"));
				host.Wait(2f);

				// the episode's tutorial shows the next one on the map
				string map = host.Screen();
				Assert.DoesNotContain("MissionResponsePanel", map);
				Assert.Contains("SectorMapUIPanel [panel GalaxyMap]", map);
				// The marker is a scene object, so it is found by type rather than by path, and
				// its tutorial glow is checked directly.
				var marker = UnityEngine.Object.FindObjectOfType<DisputeInfoPrefab>();
				Assert.True(marker.GetComponentInChildren<TutorialHighlight>().glow.gameObject.activeSelf);
				var mission = Mission(host, 1);
				// State 2 with no current quest is the completed mission, and the premium and
				// isolinear component counts are the answers' rewards as the server holds them.
				Assert.Equal(2, JsonData.Int(mission, "state"));
				Assert.Null(mission["current_quest"]);
				Assert.Equal(125, JsonData.Long(Game(host).Player, "premium_purchasable"));
				Assert.Equal(15, JsonData.Int(Game(host).Store.Find("item", i => JsonData.Str(i, "symbol") == "isolinear_component"), "quantity"));
			}
		}

		// An answer the server refuses shows its error; the narrative goes on, and the next answer is sent.
		[Fact]
		public void AfterAnAnswerTheServerRefusesTheNextAnswerIsSent()
		{
			using (var host = Started())
			{
				ToTheNarrative(host);
				var current = JsonData.Obj(Mission(host, 1), "current_quest");
				// This record is the server's own, so changing its quest type makes the server
				// refuse the answer; setting it back before the next answer lets that one through.
				current["quest_type"] = "ConflictQuest";
				Assert.Null(host.Click("optionBtnGroup/optionButtons1/Button"));
				host.Wait(1f);
				Assert.Contains("is not a narrative under way.", host.Screen());
				Assert.Null(host.Click("ErrorPanel(Clone)/CloseButton"));
				current["quest_type"] = "NarrativeQuest";

				// The confirm button belongs to the narrative's second step, so the refused answer
				// still moved the narrative on.
				Assert.Null(host.Click("MissionResponsePanel/confirmBtnGroup/confirmBtn"));
				host.Wait(2f);
				Assert.DoesNotContain("MissionResponsePanel", host.Screen());
				Assert.Equal(2, JsonData.Int(Mission(host, 1), "state"));
			}
		}

		[Fact]
		public void ReplayingAWonQuestFromTheTimelineOpensItsAwayTeam()
		{
			using (var host = Started())
			{
				OpenEpisode(host);
				// The first item is Distress Call, which is already won, so it can be replayed
				// from the timeline.
				Assert.Null(host.Click("questItemPrefab(Clone)#1/btn"));
				// the ship is at the quest's place
				Assert.Contains("actionTxt \"Engage\"", host.Screen());
				Assert.Null(host.Click("QuestPopup/actionBtn"));
				// Two seconds are enough here, against ten for The Cure, because the ship is
				// already at the quest's place.
				host.Wait(2f);

				string screen = host.Screen();
				Assert.Contains("ConflictCrewSelectPanel [panel Fullscreen]", screen);
				Assert.Contains("titleTxt \"Distress Call\"", screen);
				Assert.Contains("rewardName \"Credits\"", screen);
				Assert.Equal("vulcan_shikahr", JsonData.Str(JsonData.Obj(Game(host).Character, "location"), "place"));
			}
		}

		[Fact]
		public void AChallengeFailedEndsTheConflictWithItsFailureShown()
		{
			using (var data = new ServerDataCopy())
			{
				data.Change("quests.json", root =>
				{
					// Every challenge of conflict quest 13 asks 9999 at each mastery level, so the
					// first challenge taken is lost, as the test then checks.
					foreach (var challenge in (JsonArray)ServerDataCopy.Record(root, "conflict_quest", 13)["challenges"])
					{
						challenge["difficulty_by_mastery"] = new JsonArray(9999, 9999, 9999);
					}
				});
				using (var host = Started(data))
				{
					// a mission won first: the rewards panel said "Success" then
					OpenEpisode(host);
					Assert.Null(host.Click("questItemPrefab(Clone)#1/btn"));
					// The warp button finishes the won quest and opens its rewards without a crew
					// being chosen.
					Assert.Null(host.Click("QuestPopup/warpButtons/warpBtn/button"));
					host.Wait(5f);
					Assert.Contains("successTxt \"Success\"", host.Screen());
					Assert.Null(host.Click("RewardsPanel/actionBtn"));
					host.Wait(2f);
					Assert.Null(host.Click("questItemPrefab(Clone)#3/btn"));
					Assert.Null(host.Click("QuestPopup/actionBtn"));
					host.Wait(10f);
					Assert.Null(host.Click("startButton/button"));
					host.Wait(2f);

					// One lost challenge is enough to end the conflict, and the failure's rewards
					// panel replaces the next challenge.
					TakeOnChallenge(host, 1);

					string screen = host.Screen();
					Assert.Contains("RewardsPanel [panel", screen);
					Assert.Contains("failBtnTitle \"Improve crew\"", screen);
					Assert.DoesNotContain("successTxt", screen);
				}
			}
		}

		[Fact]
		public void AcceptingADisputeStartsItAndItsFirstMission()
		{
			using (var host = Started())
			{
				OpenDispute(host);
				Assert.Contains("speakerNameTxt \"Major Kira\"", host.Screen());
				// Confirming Major Kira's intro accepts the dispute and shows its timeline.
				Assert.Null(host.Click("MissionResponsePanel/confirmBtnGroup/confirmBtn"));
				host.Wait(2f);
				Assert.Contains("disputeTxt \"The Bajoran Border\"", host.Screen());
				// the timeline's templates are not among its items
				Assert.Null(host.Find("tl/questItemPrefab"));
				Assert.Null(host.Find("tl/questLockPrefab"));
				// Item 2 stands for siding with a faction, and before the missions are done it
				// only explains this in a popup, which is cancelled.
				Assert.Null(host.Click("questItemPrefab(Clone)#2/btn"));
				Assert.Contains("messageTxt \"Once the episode's missions are complete, side with a faction to end it.\"", host.Screen());
				Assert.Null(host.Click("ConfirmationPopupPanel/cancelBtn"));

				Assert.Null(host.Click("questItemPrefab(Clone)#1/btn"));
				Assert.Null(host.Click("QuestPopup/actionBtn"));
				host.Wait(10f);

				Assert.Contains("titleTxt \"The Raiders\"", host.Screen());
				Assert.True(JsonData.Bool(Game(host).Store.Get("dispute", 1), "started"));
				// Accepting started the dispute on the server, and starting its first quest put
				// mission 3 in state 1 and moved the ship to Bajor orbit.
				Assert.Equal(1, JsonData.Int(Mission(host, 3), "state"));
				Assert.Equal("bajor_orbit", JsonData.Str(JsonData.Obj(Game(host).Character, "location"), "place"));

				// the map's dispute is under way now: its marker opens the dispute, not its intro again
				Assert.Null(host.Click("ConflictCrewSelectPanel/EscapeButton"));
				host.Wait(2f);
				OpenDispute(host);
				string screen = host.Screen();
				Assert.Contains("DisputePanel [panel", screen);
				Assert.DoesNotContain("Major Kira", screen);
			}
		}

		[Fact]
		public void ADisputesResolutionWonEndsItWithItsFactionVictoriousOnTheMap()
		{
			// the first mission's harder difficulties are won already: one win more completes it
			using (var data = new ServerDataCopy())
			{
				data.Change("quests.json", root =>
				{
					var levels = JsonData.Arr((JsonObject)JsonData.Arr(ServerDataCopy.Record(root, "mission_template", 3), "quests")[0], "mastery_levels");
					// The loop starts at 1, leaving the first level as the data has it, and
					// unlocks each later level with one goal met.
					for (int i = 1; i < levels.Count; i++)
					{
						levels[i]["locked"] = false;
						JsonData.Obj((JsonObject)levels[i], "progress")["goal_progress"] = 1;
					}
				});
				using (var host = Started(data))
				{
					OpenDispute(host);
					Assert.Null(host.Click("MissionResponsePanel/confirmBtnGroup/confirmBtn"));
					host.Wait(2f);
					string accepted = host.Screen();
					// Just after acceptance, the dispute shows its faction with no victor yet.
					Assert.Contains("factionNameTxt \"Federation\"", accepted);
					Assert.DoesNotContain("is victorious", accepted);

					Assert.Null(host.Click("questItemPrefab(Clone)#1/btn"));
					Assert.Null(host.Click("QuestPopup/actionBtn"));
					host.Wait(10f);
					Assert.Null(host.Click("startButton/button"));
					host.Wait(2f);
					TakeOnChallenge(host, 1);
					Assert.Null(host.Click("RewardsPanel/actionBtn"));
					host.Wait(3f);
					// With its first mission complete, the dispute now offers to side with a
					// faction.
					OpenDispute(host);

					Assert.Contains("factionTitle \"Side with Federation\"", host.Screen());
					// The first resolve button is the Federation's, and confirming it starts the
					// resolution mission, Peace Talks.
					Assert.Null(host.Click("resolveBtns0/btn"));
					Assert.Null(host.Click("ConfirmationPopupPanel/confirmBtn"));
					host.Wait(10f);
					Assert.Contains("titleTxt \"Peace Talks\"", host.Screen());
					// meanwhile the timeline's resolution tells of the side taken
					Assert.Null(host.Click("ConflictCrewSelectPanel/EscapeButton"));
					host.Wait(2f);
					OpenDispute(host);
					// Item 2 now says a side is taken, and item 3 is the resolution mission.
					Assert.Null(host.Click("questItemPrefab(Clone)#2/btn"));
					Assert.Contains("messageTxt \"A side is taken: the episode ends with its resolution mission.\"", host.Screen());
					Assert.Null(host.Click("ConfirmationPopupPanel/cancelBtn"));
					Assert.Null(host.Click("questItemPrefab(Clone)#3/btn"));
					Assert.Null(host.Click("QuestPopup/actionBtn"));
					host.Wait(10f);
					Assert.Null(host.Click("startButton/button"));
					host.Wait(2f);
					// Winning the resolution mission's one challenge resolves the dispute.
					TakeOnChallenge(host, 1);

					string resolved = host.Screen();
					Assert.Contains("DisputeResolutionPopup [panel", resolved);
					Assert.Contains("titleTxt \"Federation is victorious\"", resolved);
					Assert.Contains("subtitleTxt \"Episode 2 complete\"", resolved);
					// The server deletes the dispute and keeps it in its history with faction id
					// 1, the Federation's, and the client's list of disputes empties too.
					Assert.Null(Game(host).Store.Get("dispute", 1));
					Assert.Equal(1, JsonData.Long(Game(host).Store.Get("dispute_history", 1), "faction_id"));
					Assert.Empty(Account.Instance.character.disputes);
					// the map then shows the resolution at the dispute's system, which it draws though inactive
					Assert.Null(host.Click("DisputeResolutionPopup/continueBtn"));
					host.Wait(3f);
					// The resolved system is still found on the map.
					Assert.NotNull(host.Find("Bajor"));

					// the dispute's tutorial then sends the captain on to the Klingons' mission
					Assert.Contains("characterTxt \"Captain, the Klingon High Council summons you to Qo'noS.\"", host.Screen());
					Assert.Null(host.Click("TutorialTooltipPanel/characterGroup/characterContinueBtn"));
					Assert.Contains("txtInfo \"Travel to First City?\"", host.Screen());
				}
			}
		}

		[Fact]
		public void TodaysCadetChallengeOpensItsMissionAndTakesACadetTicket()
		{
			using (var host = Started())
			{
				Assert.Null(host.Click("HUD/challengeMarker/button"));
				string panel = host.Screen();
				Assert.Contains("CadetChallengePanel [panel Fullscreen]", panel);
				Assert.Contains("title \"Kobayashi Maru\"", panel);
				Assert.Contains("attemptNumTxt \"3/3\"", panel);

				Assert.Null(host.Click("CadetChallengePanel/engageBtn"));
				Assert.Contains("disputeTxt \"Kobayashi Maru\"", host.Screen());
				Assert.Null(host.Click("questItemPrefab(Clone)#1/btn"));
				Assert.Null(host.Click("QuestPopup/actionBtn"));
				host.Wait(2f);
				Assert.Null(host.Click("startButton/button"));
				host.Wait(2f);

				Assert.Contains("titleTxt \"The Rescue\"", host.Screen());
				// Starting takes one cadet ticket of the three the panel showed.
				Assert.Equal(2, JsonData.Int(JsonData.Obj(Game(host).Character, "cadet_tickets"), "current"));
				Assert.Equal(60, JsonData.Long(Game(host).Character, "replay_energy_overflow"));
			}
		}

		// ---- the rules the jobs rest on ----

		static IDictionary<string, object> Json(string json)
		{
			// Single quotes become double ones so the JSON literals need no escaping, which means
			// a literal cannot hold an apostrophe of its own.
			return (IDictionary<string, object>)SmallerJSON.Json.Deserialize(Encoding.UTF8.GetBytes(json.Replace('\'', '"')));
		}

		static T Read<T>(T target, string json) where T : JsonSerializable.ISerializable
		{
			// Deserialize fills the given object in place, and a later Read on the same object
			// sets only the keys it carries, which the conflict progress test relies on.
			JsonSerializable.Deserialize(target, Json(json));
			return target;
		}

		static OwnedCrew Crew(int id, string skills, string traits)
		{
			// The crew is built from two fragments, the body of a skills object and the body of a
			// traits list, with max rarity 3.
			return Read(new OwnedCrew(), "{'id': " + id + ", 'max_rarity': 3, 'traits': [" + traits + "], 'skills': {" + skills + "}}");
		}

		[Fact]
		public void AChallengeIsEasyModerateOrHardAsTheCrewsSkillRangeMeetsItsDifficulty()
		{
			// The config is registered globally with the untrained and tired coefficients, so the
			// finally block resets it for other tests.
			NetMsg.InitObjectTypesIfRequired();
			NetMsg.UpdateObject("config", 1, Json("{'id': 1, 'conflict': {'untrained_skill_coefficient': 0.5, 'tired_crew_coefficient': 0.8}}"), JsonSerializable.ListMode.kMerge);
			try
			{
				// The cases below use difficulty_by_mastery as 300 at Standard, 450 at Elite and
				// 600 at Epic.
				var quest = Read(new Conflict.ConflictQuest(), "{'quest_type': 'ConflictQuest', 'id': 7, 'starting_challenge_id': 1, 'challenges': [" +
					"{'id': 1, 'grid_x': 0, 'grid_y': 0, 'skill': 'science_skill', 'difficulty': 300, 'children': [], 'locks': [], " +
					"'trait_bonuses': [{'trait': 'doctor', 'bonuses': [50, 100, 150]}], 'difficulty_by_mastery': [300, 450, 600]}]}");
				// The cases fit one rule: Easy when the range lies wholly above the difficulty,
				// Hard when it lies wholly below, and Moderate otherwise, which includes a top
				// equal to it.
				var challenge = quest.StartingChallenge;
				var scientist = Crew(1, "'science_skill': {'core': 250, 'range_min': 20, 'range_max': 100}", "'human'");
				var doctor = Crew(2, "'science_skill': {'core': 250, 'range_min': 20, 'range_max': 100}", "'doctor'");
				var engineer = Crew(3, "'engineering_skill': {'core': 700, 'range_min': 50, 'range_max': 200}", "'human'");

				// 270..350 against 300: it may go either way
				Assert.Equal(RelativeDifficulty.Moderate, challenge.CalculateRelativeDifficulty(scientist, Quest.MasteryLevel.Standard));
				// the trait's bonus at that level lifts the whole range: 320..400
				Assert.Equal(RelativeDifficulty.Easy, challenge.CalculateRelativeDifficulty(doctor, Quest.MasteryLevel.Standard));
				// a harder level asks more than the range reaches, the bonus included: 370..450 against 600
				Assert.Equal(RelativeDifficulty.Hard, challenge.CalculateRelativeDifficulty(doctor, Quest.MasteryLevel.Epic));
				// untrained, the crew's lowest skill counts at half: 375..450 against 450
				Assert.Equal(RelativeDifficulty.Moderate, challenge.CalculateRelativeDifficulty(engineer, Quest.MasteryLevel.Elite));
				// Epic asks 600, above the untrained range's top of 450, so the challenge is Hard.
				Assert.Equal(RelativeDifficulty.Hard, challenge.CalculateRelativeDifficulty(engineer, Quest.MasteryLevel.Epic));
			}
			finally
			{
				// Both globals are reset even when an assert fails, because other tests share
				// them.
				ConfigFromServer.Reset();
				NetMsg.Reset();
			}
		}

		[Fact]
		public void AConflictsProgressIsItsResultsInOrderUpToTheOneStillOpen()
		{
			// Progress is read at Elite, and challenge 1 leads to challenge 2, which carries a
			// difficulty modifier of 40.
			var progress = Read(new Conflict.ConflictProgress(), "{'id': 13, 'status': 'Started', 'mastery_level': 'Elite', 'starting_challenge_id': 1, " +
				"'challenges': [{'id': 1, 'grid_x': 0, 'grid_y': 0, 'skill': 'science_skill', 'children': [2], 'locks': [], 'trait_bonuses': [], 'difficulty_by_mastery': [100, 200, 300]}, " +
				"{'id': 2, 'grid_x': 1, 'grid_y': 0, 'skill': 'medicine_skill', 'children': [], 'locks': [], 'trait_bonuses': [], 'difficulty_by_mastery': [150, 250, 350]}], " +
				"'difficulty_modifiers': {'2': 40}, 'results': []}");
			// With no results, the current index is -1 and nothing counts as completed.
			Assert.Equal(-1, progress.GetCurrentResultIndex());
			Assert.Null(progress.GetLastCompletedResult());
			// At Elite, challenge 1 totals its own 200, while challenge 2 totals 250 + 40 = 290
			// from the modifier keyed by its id.
			Assert.Equal(200, progress.GetTotalDifficulty(progress.FindChallengeById(1)));
			Assert.Equal(290, progress.GetTotalDifficulty(progress.FindChallengeById(2)));
			// Grid x takes the values 0 and 1, which gives a width of 2.
			Assert.Equal(2, progress.GridWidth);

			// Result 2 has crew 0 and no outcome, so it is the open one: the current index is 1
			// and the last completed result is result 1.
			Read(progress, "{'results': [{'id': 1, 'crew': 4, 'competency': 260, 'competency_bonus': 30, 'bonuses_applied': [{'type': 'Trait', 'name': 'doctor', 'value': 20}], 'success': true}, " +
				"{'id': 2, 'crew': 0}]}");
			Assert.Equal(1, progress.GetCurrentResultIndex());
			var last = progress.GetLastCompletedResult();
			Assert.Equal(1, last.id);
			// 210 fits the competency of 260 less the bonus of 30 and the trait's 20.
			Assert.Equal(210, last.BaseCompetency());
			Assert.Same(progress.FindChallengeById(1), last.GetChallenge());
			// Results alone do not complete the progress; the status does, as Failed shows below.
			Assert.False(progress.IsComplete());

			Read(progress, "{'status': 'Failed'}");
			Assert.True(progress.IsComplete());
		}

		[Fact]
		public void AMissionsStarsAndCompletionCountItsReplayableQuestsOnly()
		{
			// The mission has three quests: an unlocked conflict, a locked ship battle and a
			// narrative with no mastery levels.
			var mission = Read(new global::Mission(), "{'id': 9, 'type': 'CadetChallenge', 'quests': [" +
				"{'id': 1, 'quest_type': 'ConflictQuest', 'locked': false, 'mastery_levels': [{'progress': {'goal_progress': 3, 'goals': 3}}, {'progress': {'goal_progress': 1, 'goals': 3}}, {'progress': {'goal_progress': 0, 'goals': 3}}]}, " +
				"{'id': 2, 'quest_type': 'ShipBattleQuest', 'locked': true, 'mastery_levels': [{'progress': {'goal_progress': 0, 'goals': 3}}, {'progress': {'goal_progress': 0, 'goals': 3}}, {'progress': {'goal_progress': 0, 'goals': 3}}]}, " +
				"{'id': 3, 'quest_type': 'NarrativeQuest', 'locked': false, 'mastery_levels': []}]}");
			int stars = 0;
			int maxStars = 0;
			// At Elite only quest 1 has a goal met, which gives 1 star; the maximum of 6 is 3
			// goals each for the two quests with mastery levels, and the narrative adds none.
			mission.GetStarsForMastery(Quest.MasteryLevel.Elite, ref stars, ref maxStars);
			Assert.Equal(1, stars);
			Assert.Equal(6, maxStars);

			int completed = 0;
			int total = 0;
			// The total counts the same two quests, and quest 1, whose goals are all met only at
			// Standard, does not count as completed, so the percent is 0.
			mission.GetCompletion(ref completed, ref total);
			Assert.Equal(0, completed);
			Assert.Equal(2, total);
			Assert.Equal(0f, mission.PercentComplete());

			var first = mission.quests[0];
			// A level's stars follow its goal progress: 3 of 3 at Standard and 1 at Elite.
			Assert.Equal(3, first.Stars(Quest.MasteryLevel.Standard, 3));
			Assert.Equal(1, first.Stars(Quest.MasteryLevel.Elite, 3));
			Assert.Same(mission, first.GetMission());
			// The CadetChallenge type makes this a cadet challenge, whose quest allows warp and
			// whose quests the mission does not show.
			Assert.True(mission.IsCadetChallenge);
			Assert.True(first.AllowWarp);
			Assert.False(mission.ShowQuests());
		}
	}
}
