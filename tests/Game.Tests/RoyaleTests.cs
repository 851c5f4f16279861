using System;
using System.Collections.Generic;
using Matchmaking;
using SimLog;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The lockstep simulation under the Royale card battler.
	public class RoyaleTests : EngineTest
	{
		[Serializable]
		public struct EvtAdd
		{
			public int amount;
		}

		public class Tally : SimBehavior
		{
			public readonly List<string> log = new List<string>();
			public int total;
			public bool exited;

			public override void SimEnter()
			{
				On<EvtAdd>(e => { total += e.amount; log.Add(SimClient.Tick + " add " + e.amount); });
				OnTick(tick =>
				{
					if (tick % 5 == 0)
					{
						log.Add(tick + " roll " + RandomInt() % 100);
					}
				});
			}

			public override void SimExit()
			{
				exited = true;
			}
		}

		sealed class Session
		{
			public readonly SimClient sim;
			public readonly Dictionary<string, Tally> tallies = new Dictionary<string, Tally>();

			public Session(SimNetwork network)
			{
				sim = new SimClient(network, 20, 4);
				var prefab = Resources.Load<Tally>("tests/tally");
				sim.OnConnect(id => tallies[id] = sim.Spawn(prefab, id));
			}
		}

		static void Run(float seconds, params Session[] sessions)
		{
			int frames = Mathf.CeilToInt(seconds / EngineLoop.FrameTime);
			for (int i = 0; i < frames; i++)
			{
				EngineLoop.Frame();
				foreach (var s in sessions)
				{
					s.sim.Update();
				}
			}
		}

		[Fact]
		public void ClientsOfOneRoomRunTheSameStepsAndAReplayRunsThemAgain()
		{
			string room = "room-" + Guid.NewGuid();
			var first = new Session(new SimNetworkEventStream(room));
			Run(0.5f, first);
			var second = new Session(new SimNetworkEventStream(room));
			Run(0.5f, first, second);

			first.sim.SendEvent(new EvtAdd { amount = 3 });
			Run(0.3f, first, second);
			second.sim.SendEvent(new EvtAdd { amount = 40 });
			first.sim.SendEvent(new EvtAdd { amount = 500 });
			Run(1f, first, second);

			Assert.Equal(first.sim.Tick, second.sim.Tick);
			Assert.Equal(2, first.tallies.Count);
			foreach (var id in new[] { first.sim.ClientId, second.sim.ClientId })
			{
				Assert.Equal(first.tallies[id].log, second.tallies[id].log);
			}
			Assert.Equal(503, first.tallies[first.sim.ClientId].total);
			Assert.Equal(40, second.tallies[second.sim.ClientId].total);
			Assert.Contains(first.tallies[first.sim.ClientId].log, line => line.EndsWith("add 500"));

			var snapshot = JsonUtility.FromJson<Snapshot>(JsonUtility.ToJson(first.sim.TakeSnapshot()));
			var replay = new Session(new SimNetworkLocal(true));
			replay.sim.RestoreSnapshot(snapshot);
			Run(3f, replay);
			replay.sim.SendEvent(new EvtAdd { amount = 7 });
			Run(0.5f, replay);

			Assert.Equal(first.sim.ClientId, replay.sim.ClientId);
			var original = first.tallies[first.sim.ClientId].log;
			Assert.Equal(original, replay.tallies[first.sim.ClientId].log.GetRange(0, original.Count));
			Assert.Equal(503, replay.tallies[first.sim.ClientId].total);
		}

		[Fact]
		public void EventsActAfterTheInputDelayAndALeavingBehaviourGoesAtTheEndOfTheStep()
		{
			var session = new Session(new SimNetworkLocal(false));
			Run(0.5f, session);
			var tally = session.tallies[session.sim.ClientId];
			var other = session.sim.Spawn(Resources.Load<Tally>("tests/tally"), "someone else");

			long sentAt = session.sim.Tick;
			session.sim.SendEvent(new EvtAdd { amount = 2 });
			Run(0.1f, session);
			Assert.Equal(0, tally.total);
			Run(0.3f, session);
			Assert.Equal(2, tally.total);
			Assert.Equal(0, other.total);
			Assert.Equal((sentAt + 4) + " add 2", tally.log.Find(line => line.Contains("add")));

			session.sim.OnTick(tick =>
			{
				if (!tally.IsSimDestroyed)
				{
					tally.Destroy();
					Assert.False(tally.exited);
				}
			});
			Run(0.1f, session);
			Assert.True(tally.exited);
			int logged = tally.log.Count;
			session.sim.SendEvent(new EvtAdd { amount = 9 });
			Run(1f, session);
			Assert.Equal(logged, tally.log.Count);
		}
	}
}
