/*
 * Feeds whole server messages through NetMsg.ProcessResponse, the way a reply arrives. It checks
 * the root objects that are created, merged and deleted, and data classes whose values depend on
 * the server config. The constructor resets NetMsg and ConfigFromServer, and xUnit builds a new
 * instance for each test, so no instances or config carry over between tests.
 */
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace Game.Tests
{
	// The server data classes that are NetMsg root objects or lean on Account.
	public class ServerRootObjectTests : EngineTest
	{
		public ServerRootObjectTests()
		{
			NetMsg.Reset();
			ConfigFromServer.Reset();
		}

		static IDictionary<string, object> Json(string json)
		{
			return (IDictionary<string, object>)SmallerJSON.Json.Deserialize(Encoding.UTF8.GetBytes(json));
		}

		static void Receive(string json)
		{
			// Wraps the JSON as a reply, passing null to the Response.
			NetMsg.ProcessResponse(Json(json), new NetMsg.Response(null));
		}

		[Fact]
		public void ServerUpdatesCreateMergeAndDeleteVoyagesById()
		{
			// An update for an unknown id creates the instance and registers it under that id.
			Receive("{\"action\": \"update\", \"voyage\": {\"id\": 9, \"state\": \"started\", \"hp\": 100, \"recall_time_left\": 0}}");
			Voyage voyage = NetMsg.GetInstanceById<Voyage>(9);
			Assert.NotNull(voyage);
			Assert.Equal(Voyage.State.started, voyage.state);

			Receive("{\"action\": \"update\", \"voyage\": {\"id\": 9, \"hp\": 80, \"state\": \"recalled\", \"recall_time_left\": 120}}");
			// A second update with the same id merges into the same object rather than replacing
			// it. recall_time_left is read back as a float countdown.
			Assert.Same(voyage, NetMsg.GetInstanceById<Voyage>(9));
			Assert.Equal(80, voyage.hp);
			Assert.Equal(Voyage.State.recalled, voyage.state);
			Assert.InRange(voyage.recallTimeLeft, 119f, 120f);

			// A delete needs only the id.
			Receive("{\"action\": \"delete\", \"voyage\": {\"id\": 9}}");
			Assert.Null(NetMsg.GetInstanceById<Voyage>(9));
		}

		[Fact]
		public void StatIdsFromTheConfigBecomeCrewSkillValues()
		{
			// The config maps numeric stat ids to a skill and stat name. FromIds turns bonuses
			// keyed by those ids into per-skill SkillValue entries and drops id 99, which the
			// config lacks. Both known ids land in one command_skill entry, as Single shows.
			Receive("{\"action\": \"update\", \"config\": {\"id\": 1, \"stats_config\": {\"stat_descriptions\": {" +
				"\"2\": {\"symbol\": \"command_skill_core\", \"skill\": \"command_skill\", \"stat\": \"core\"}," +
				"\"4\": {\"symbol\": \"command_skill_range_max\", \"skill\": \"command_skill\", \"stat\": \"range_max\"}}}}}");

			// like Account, the config counts as loaded once the game has taken its instance (SkillValue does)
			var bonuses = SkillValue.FromIds(new Dictionary<string, int> { { "2", 50 }, { "4", 10 }, { "99", 7 } });
			Assert.True(ConfigFromServer.Loaded);
			Assert.Single(bonuses);
			Assert.Equal(50, bonuses[Skill.command_skill].core);
			Assert.Equal(10, bonuses[Skill.command_skill].range_max);

			var crew = new UnownedCrew();
			JsonSerializable.Deserialize(crew, Json("{\"id\": 3, \"symbol\": \"picard_crew\", \"traits\": [\"diplomat\"]," +
				" \"skills\": {\"command_skill\": {\"core\": 100, \"range_min\": 20, \"range_max\": 41}}}"));
			// The value is core plus the midpoint of the range: 100 + (20 + 41) / 2 = 130.5.
			// Passing true gives 130 instead.
			Assert.Equal(130.5f, crew.GetSkillValue(Skill.command_skill));
			Assert.Equal(130f, crew.GetSkillValue(Skill.command_skill, true));
			Assert.True(crew.HasSkill(Skill.command_skill));
			Assert.False(crew.HasSkill(Skill.science_skill));
			Assert.Null(crew.GetSkill(Skill.science_skill));
			Assert.True(crew.HasTrait("diplomat"));
		}

		[Fact]
		public void EventContentFollowsItsTypeAndItsTimesDecideWhetherItRuns()
		{
			var gameEvent = new GameEvent();
			// The event starts 10 s from now and ends 100 s from now. A hull of 60 out of max 100
			// gives a HullDamage of 40.
			JsonSerializable.Deserialize(gameEvent, Json("{\"id\": 4, \"instance_id\": 40, \"seconds_to_start\": 10, \"seconds_to_end\": 100," +
				" \"opened_phase\": 0, \"phases\": [{\"id\": 1, \"index\": 0, \"goals\": [{\"faction_id\": 2, \"victory_points\": 30," +
				" \"rewards\": [{\"points\": 20}, {\"points\": 50}]}]}]," +
				" \"ranked_brackets\": [{\"first\": 1, \"last\": 1}, {\"first\": 2, \"last\": 10}, {\"first\": 11, \"last\": -1}]," +
				" \"content\": {\"content_type\": \"skirmish\", \"current_difficulty\": \"easy\", \"hull\": 60, \"max_hull\": 100}}"));

			Assert.Equal(GameEvent.ContentTypes.Skirmish, gameEvent.ContentType);
			Assert.Equal(40, gameEvent.SkirmishContent.HullDamage);
			Assert.False(gameEvent.IsRunning());
			Assert.False(gameEvent.IsSkirmishPhase);

			// After 11 s the event is running, and with skirmish content it is in the skirmish
			// phase.
			UnityEngine.EngineLoop.Run(11f);
			Assert.True(gameEvent.IsRunning());
			Assert.True(gameEvent.IsSkirmishPhase);
			// With 30 victory points against rewards at 20 and 50, the result is 50, the reward
			// not yet reached.
			Assert.Equal(50, gameEvent.CurrentPhase().goals[0].CurrentRewardVictoryPoints());
			Assert.True(gameEvent.rankBrackets[1].ContainsRank(10));
			// A last of -1 leaves the bracket open, so rank 500 falls in it. Rank 0 is outside the
			// first bracket.
			Assert.True(gameEvent.rankBrackets[2].ContainsRank(500));
			Assert.False(gameEvent.rankBrackets[0].ContainsRank(0));

			// Content of another type replaces the content object, so SkirmishContent becomes
			// null.
			JsonSerializable.Deserialize(gameEvent, Json("{\"content\": {\"content_type\": \"gather\", \"craft_bonus\": 0.25}}"));
			Assert.Null(gameEvent.SkirmishContent);
			Assert.Equal(0.25f, ((GameEvent.GatherEventContent)gameEvent.content).craft_bonus);

			// 11 + 90 = 101 s, which is past the 100 s end.
			UnityEngine.EngineLoop.Run(90f);
			Assert.True(gameEvent.HasEnded());
			Assert.False(gameEvent.IsRunning());
		}
	}
}
