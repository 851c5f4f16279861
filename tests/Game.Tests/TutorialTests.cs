/*
 * Drives the tutorial state machine from both ends. At the state level, `ReadState` builds states
 * from the JSON the server sends, and the tests check their enter conditions, their enter and
 * restore command lists, and how `TutorialManager` holds commands until their UI target is
 * registered and active or a panel they wait for has entered. The mask tests check the hole's
 * geometry in canvas coordinates. The served tests sign a player in against a `LocalServer`, let
 * `TutorialInitializer` fetch tutorial/list/, then push player updates and events through
 * `Receive` and `FireEvent`, and read back each state saved through tutorial/set_state/.
 */
using System.Collections.Generic;
using System.Text;
using TalreRia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TutorialTests : EngineTest
	{
		/// <summary>
		/// Deserializes the given JSON into a fresh state that already belongs to tutorial "npe",
		/// which `ClearQueuedCommands("npe")` in the clearing test depends on.
		/// </summary>
		private static TutorialState ReadState(string json)
		{
			var state = new TutorialState();
			state.Tutorial = "npe";
			JsonSerializable.Deserialize(state, (IDictionary<string, object>)SmallerJSON.Json.Deserialize(Encoding.UTF8.GetBytes(json)));
			return state;
		}

		/// <summary>
		/// Builds a button named after the id with a child "glow" that carries the highlight and
		/// its `CanvasGroup`, and returns that group, so `activeSelf` on it tells whether a
		/// highlight command has run on the button.
		/// </summary>
		private static CanvasGroup Target(string tutorialId, bool register = true)
		{
			var button = new GameObject(tutorialId);
			var glow = new GameObject("glow");
			glow.transform.SetParent(button.transform, false);
			var highlight = glow.AddComponent<TutorialHighlight>();
			highlight.glow = glow.AddComponent<CanvasGroup>();
			// Starts off, so only a command can turn it on.
			glow.SetActive(false);
			// Passing false leaves the id unknown to the manager, so a command aimed at it has to
			// wait until a later `RegisterTutorialID`.
			if (register)
			{
				TutorialManager.instance.RegisterTutorialID(tutorialId, button);
			}
			return highlight.glow;
		}

		[Fact]
		public void StateReadFromJsonEntersOnItsEventAndPollsItsCondition()
		{
			var state = ReadState("{\"state_id\": \"after_intro\", \"order\": 2, \"enter_condition\": {\"event\": \"CommandQueueEmptied\", \"slot\": 3}, \"on_enter_commands\": []}");

			Assert.Equal("after_intro", state.Id);
			Assert.Equal(2, state.Order);
			// Every key of enter_condition must be present with an equal value, and extra keys in
			// the event are ignored; the JSON number 3 matches the string "3".
			Assert.True(state.ShouldEnter(new Dictionary<string, string> { { "event", "CommandQueueEmptied" }, { "slot", "3" }, { "extra", "x" } }));
			// A different value, a missing key or a null event never enters.
			Assert.False(state.ShouldEnter(new Dictionary<string, string> { { "event", "CommandQueueEmptied" }, { "slot", "4" } }));
			Assert.False(state.ShouldEnter(new Dictionary<string, string> { { "event", "CommandQueueEmptied" } }));
			Assert.False(state.ShouldEnter(null));

			// With nothing queued, a CommandQueueEmptied condition reports itself as already met.
			bool? entered = null;
			state.ShouldAlreadyBeEntered(result => entered = result);
			Assert.True(entered);

			// An event with no such check reports false rather than staying silent, so `entered`
			// flips from true to false.
			var unknown = ReadState("{\"state_id\": \"voyage\", \"order\": 3, \"enter_condition\": {\"event\": \"enter_voyage_select\"}}");
			unknown.ShouldAlreadyBeEntered(result => entered = result);
			Assert.False(entered);
		}

		[Fact]
		public void EnterCommandsWaitForTheirUiTargetAndUnknownCommandsAreSkipped()
		{
			// The unknown type is skipped without stopping the list, and a highlight can be named
			// either "highlight" or "HighlightCommand", with one target or a list of them.
			var state = ReadState("{\"state_id\": \"s1\", \"order\": 1, \"on_enter_commands\": [" +
				"{\"type\": \"no_such_command\"}, {\"type\": \"highlight\", \"target\": \"btn_crew\"}, {\"type\": \"HighlightCommand\", \"targets\": [\"btn_map\"]}]}");
			var crew = Target("btn_crew", false);
			var map = Target("btn_map");
			// "btn_map" is registered but its button is inactive, so its highlight must wait as
			// well.
			map.transform.parent.gameObject.SetActive(false);

			state.EnteredState();
			// Commands waiting for a target are not counted in the queue.
			Assert.Equal(0, TutorialManager.instance.QueueSize());
			Assert.False(crew.gameObject.activeSelf);
			Assert.False(map.gameObject.activeSelf);

			// Registering the missing target runs its highlight at once, without a frame.
			TutorialManager.instance.RegisterTutorialID("btn_crew", crew.transform.parent.gameObject);
			Assert.True(crew.gameObject.activeSelf);

			map.transform.parent.gameObject.SetActive(true);
			// An inactive target is picked up only by a frame after it becomes active.
			EngineLoop.Frame();
			Assert.True(map.gameObject.activeSelf);
		}

		[Fact]
		public void RestoreRunsTheEnterCommandsWhereDoEnterStateStands()
		{
			// Restore runs its own list in order and inserts the enter commands where
			// do_enter_state stands: highlight a, highlight b, then hide b.
			var state = ReadState("{\"state_id\": \"s1\", \"order\": 1," +
				"\"on_enter_commands\": [{\"type\": \"highlight\", \"target\": \"b\"}]," +
				"\"on_restore_commands\": [{\"type\": \"highlight\", \"target\": \"a\"}, {\"type\": \"do_enter_state\"}, {\"type\": \"highlight\", \"target\": \"b\", \"hide\": true}]}");
			var a = Target("a");
			var b = Target("b");

			state.RestoreState();
			Assert.True(a.gameObject.activeSelf);
			// b was shown by the enter commands and then hidden by the restore list's last
			// command.
			Assert.False(b.gameObject.activeSelf);

			state.EnteredState();
			Assert.True(b.gameObject.activeSelf);
		}

		[Fact]
		public void ClearingATutorialDropsItsCommandsStillWaitingForTargets()
		{
			var state = ReadState("{\"state_id\": \"s1\", \"order\": 1, \"on_enter_commands\": [{\"type\": \"highlight\", \"target\": \"btn\"}]}");
			var other = ReadState("{\"state_id\": \"t1\", \"order\": 1, \"on_enter_commands\": [{\"type\": \"highlight\", \"target\": \"btn\"}]}");
			// The same target in a second tutorial, to show that clearing acts per tutorial.
			other.Tutorial = "voyages";
			var glow = Target("btn", false);

			state.EnteredState();
			// Drops npe's highlight while it still waits for "btn", so the registration below
			// finds nothing to run.
			TutorialManager.instance.ClearQueuedCommands("npe");
			TutorialManager.instance.RegisterTutorialID("btn", glow.transform.parent.gameObject);
			Assert.False(glow.gameObject.activeSelf);

			// btn is registered now, so the voyages highlight runs at once.
			other.EnteredState();
			Assert.True(glow.gameObject.activeSelf);
		}

		[Fact]
		public void QueueWaitsForAPanelBeforeItsNextCommandAndThenCountsAsEmptied()
		{
			// The panel exists but has not entered, so wait_for_panel blocks.
			var panel = new GameObject("subtitles").AddComponent<NPESubtitlesPanel>();
			var state = ReadState("{\"state_id\": \"s1\", \"order\": 1, \"on_enter_commands\": [" +
				"{\"type\": \"wait_for_panel\", \"panel\": \"NPESubtitlesPanel\", \"operation\": \"Entered\"}, {\"type\": \"highlight\", \"target\": \"btn\"}]}");
			var next = ReadState("{\"state_id\": \"s2\", \"order\": 2, \"enter_condition\": {\"event\": \"CommandQueueEmptied\"}}");
			var glow = Target("btn");
			bool? emptied = null;

			state.EnteredState();
			EngineLoop.Frames(3);
			// Both commands stay queued while the wait holds, the wait itself included.
			Assert.Equal(2, TutorialManager.instance.QueueSize());
			Assert.False(glow.gameObject.activeSelf);
			// A non-empty queue keeps a CommandQueueEmptied condition unmet.
			next.ShouldAlreadyBeEntered(result => emptied = result);
			Assert.False(emptied);

			panel.Open();
			// Opening the panel releases the wait; within two frames the highlight runs and the
			// queue drains.
			EngineLoop.Frames(2);
			Assert.True(glow.gameObject.activeSelf);
			Assert.Equal(0, TutorialManager.instance.QueueSize());
			next.ShouldAlreadyBeEntered(result => emptied = result);
			Assert.True(emptied);
		}

		[Fact]
		public void MaskLeavesAHoleOverItsTargetAndFollowsIt()
		{
			var canvas = new GameObject("canvas", typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler));
			canvas.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution = new Vector2(Screen.width, Screen.height);
			var mask = new GameObject("mask");
			mask.transform.SetParent(canvas.transform, false);
			var panel = mask.AddComponent<TutorialMaskPanel>();
			panel.topLeft = Part(mask, "topLeft");
			panel.topRight = Part(mask, "topRight");
			panel.bottomLeft = Part(mask, "bottomLeft");
			panel.bottomRight = Part(mask, "bottomRight");
			var button = new GameObject("btn_crew");
			button.transform.SetParent(canvas.transform, false);
			var rect = (RectTransform)button.transform;
			rect.sizeDelta = new Vector2(100, 50);
			// A 100 by 50 button centred at (500, 300) spans x 450 to 550 and y 275 to 325.
			rect.position = new Vector3(500, 300, 0);
			TutorialManager.instance.RegisterTutorialID("btn_crew", button);
			EngineLoop.Frame();

			var state = ReadState("{\"state_id\": \"s1\", \"order\": 1, \"on_enter_commands\": [{\"type\": \"mask\", \"target\": \"btn_crew\"}]}");
			state.EnteredState();
			EngineLoop.Frame();
			Assert.True(panel.Entered);
			// The bottom-left piece reaches the target's left edge (450) and its top edge (325);
			// the top-right piece starts at the right-bottom corner (550, 275).
			Assert.Equal(new Vector2(450, 325), panel.bottomLeft.sizeDelta);
			Assert.Equal(new Vector3(550, 275, 0), panel.topRight.position);

			rect.position = new Vector3(700, 300, 0);
			EngineLoop.Frame();
			// Moving the button 200 to the right moves the left edge to 650, and the mask follows
			// it on the next frame.
			Assert.Equal(new Vector2(650, 325), panel.bottomLeft.sizeDelta);

			// A mask with no target leaves no hole: bottom-left covers the whole screen.
			ReadState("{\"state_id\": \"s2\", \"order\": 2, \"on_enter_commands\": [{\"type\": \"mask\"}]}").EnteredState();
			Assert.Equal(new Vector2(Screen.width, Screen.height), panel.bottomLeft.sizeDelta);
			// hide closes the mask panel.
			ReadState("{\"state_id\": \"s3\", \"order\": 3, \"on_enter_commands\": [{\"type\": \"mask\", \"hide\": true}]}").EnteredState();
			EngineLoop.Frame();
			Assert.False(panel.Entered);
		}

		// the reply of tutorial/list/: one tutorial, intro -> crew (on getting kirk) -> completed (on starting the game), and the events the server replays
		private static string TutorialList(string events = "")
		{
			return "{\"action\": \"ephemeral\", \"events\": [" + events + "], \"tutorials\": [{\"symbol\": \"npe\", \"is_npe\": true, \"states\": [" +
				"{\"state_id\": \"intro\", \"order\": 1}," +
				"{\"state_id\": \"crew\", \"order\": 2, \"enter_condition\": {\"event\": \"CrewObtained\", \"symbol\": \"kirk_crew\"}, \"on_enter_commands\": [{\"type\": \"highlight\", \"target\": \"btn_crew\"}]}," +
				"{\"state_id\": \"completed\", \"order\": 3, \"enter_condition\": {\"event\": \"GameStarted\"}}]}]}";
		}

		// a signed-in player whose tutorial "npe" stands at "intro"
		private static void SignedIn(LocalServer server, string crew = "")
		{
			// Clears the network layer, the account and the state machines, which are shared
			// singletons that would otherwise carry one test's player into the next.
			NetMsg.Reset();
			Account.FullReset();
			TutorialStateMachineManager.Instance.Reset();
			// Points requests at the local server and saves a token, so the tutorial calls are
			// sent as a signed-in player.
			Config.SetString("server", server.host);
			var token = new AccessToken();
			JsonSerializable.Deserialize(token, new Dictionary<string, object> { { "access_token", "tok" } });
			AccessToken.SaveInstance(token);
			// The character's saved tutorial state, which the state machine starts from.
			Receive("{\"action\": \"update\", \"player\": {\"id\": 1, \"character\": {\"id\": 2, \"crew\": [" + crew + "], \"tutorials\": [{\"symbol\": \"npe\", \"state\": \"intro\"}]}}}");
		}

		private static void Receive(string json)
		{
			// Feeds the JSON through the same handling as a server reply, with a response object
			// holding null.
			NetMsg.ProcessResponse((IDictionary<string, object>)SmallerJSON.Json.Deserialize(Encoding.UTF8.GetBytes(json)), new NetMsg.Response(null));
		}

		[Fact]
		public void ServedTutorialEntersItsNextStateOnItsEventRunsItsCommandsAndSavesTheState()
		{
			// Answers tutorial/list/ with the one-tutorial list and every other path with an empty
			// array.
			using (var server = new LocalServer(r => LocalServer.Answer(200, r.path == "tutorial/list/" ? TutorialList() : "[]")))
			{
				SignedIn(server);
				var glow = Target("btn_crew");
				bool initialized = false;

				new TutorialInitializer().Initialize(() => initialized = true);
				EngineLoop.RunUntilIdle(5f);
				Assert.True(initialized);
				// Initializing asks for the list exactly once and then calls back.
				Assert.Single(server.Received("tutorial/list/"));

				// GameStarted belongs to "completed", but npe still stands at "intro" with "crew"
				// between them, so nothing is entered or saved.
				TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> { { "event", "GameStarted" } });
				// A crew update without kirk_crew does not meet the crew state's condition.
				Receive("{\"action\": \"update\", \"player\": {\"id\": 1, \"character\": {\"id\": 2, \"crew\": [{\"id\": 5, \"symbol\": \"spock_crew\"}]}}}");
				EngineLoop.RunUntilIdle(5f);
				Assert.Empty(server.Received("tutorial/set_state/"));
				Assert.False(glow.gameObject.activeSelf);

				// Obtaining kirk_crew meets it: the highlight runs and one save follows.
				Receive("{\"action\": \"update\", \"player\": {\"id\": 1, \"character\": {\"id\": 2, \"crew\": [{\"id\": 6, \"symbol\": \"kirk_crew\"}]}}}");
				EngineLoop.RunUntilIdle(5f);
				Assert.True(glow.gameObject.activeSelf);
				var saved = Assert.Single(server.Received("tutorial/set_state/"));
				Assert.Equal("npe", saved.args["symbol"]);
				Assert.Equal("crew", saved.args["state"]);
				// The save names the tutorial and the state and carries a client_api of "13".
				Assert.Equal("13", saved.args["client_api"]);
			}
		}

		[Fact]
		public void ALoadedTutorialCatchesUpWithAStateItsConditionMeetsAndWithTheEventsTheServerReplays()
		{
			// The list replays a GameStarted event along with the tutorials.
			string list = TutorialList("{\"args\": {\"event\": \"GameStarted\"}}");
			using (var server = new LocalServer(r => LocalServer.Answer(200, r.path == "tutorial/list/" ? list : "[]")))
			{
				// The character already has kirk_crew, so the crew condition is met as soon as the
				// tutorial loads.
				SignedIn(server, "{\"id\": 6, \"symbol\": \"kirk_crew\"}");

				new TutorialInitializer().Initialize(() => { });
				EngineLoop.RunUntilIdle(5f);
				// Both catch-ups save, crew and then completed through the replayed event; sorting
				// keeps the assertion free of request order.
				var states = server.Received("tutorial/set_state/").ConvertAll(r => r.args["state"]);
				states.Sort();
				Assert.Equal(new[] { "completed", "crew" }, states);
			}
		}

		[Fact]
		public void AFailedTutorialListShowsTheErrorAndItsButtonAsksAgain()
		{
			int lists = 0;
			// Only the first list request fails, with a 500 and a message.
			using (var server = new LocalServer(r => ++lists == 1
				? LocalServer.Answer(500, "{\"message\": \"tutorials unavailable\"}")
				: LocalServer.Answer(200, TutorialList())))
			{
				SignedIn(server);
				bool initialized = false;

				new TutorialInitializer().Initialize(() => initialized = true);
				EngineLoop.RunUntilIdle(5f);
				// A failed list never calls the initializer back, and the error panel shows the
				// server's message.
				Assert.False(initialized);
				var error = Object.FindObjectOfType<ErrorPanel>();
				Assert.Contains("tutorials unavailable", error.ErrorText);

				// The exit button asks for the list again; the second answer succeeds and
				// completes the initialization.
				error.ExitButton.onClick.Invoke();
				EngineLoop.RunUntilIdle(5f);
				Assert.Equal(2, server.Received("tutorial/list/").Count);
				Assert.True(initialized);
			}
		}

		/// <summary>
		/// One of the four mask pieces, a child of the mask.
		/// </summary>
		private static RectTransform Part(GameObject mask, string name)
		{
			var part = new GameObject(name);
			part.transform.SetParent(mask.transform, false);
			return (RectTransform)part.transform;
		}
	}
}
