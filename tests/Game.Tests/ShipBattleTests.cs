/*
 * Tests two battle pieces on the engine's clock. One is a log whose loggers, one per actor side,
 * write events to a JSON array with short keys. The other is a stats reporter that adds up attacks
 * and ship figures and turns them into percentages. The log test logs six events in order,
 * completes the log and parses the built text back. The stats test feeds one reporter and collects
 * once.
 */
using System;
using System.Collections.Generic;
using ShipBattle.Log;
using ShipBattle.Stats;
using UnityEngine;
using Xunit;
using EventType = ShipBattle.Log.EventType;
using Logger = ShipBattle.Log.Logger;

namespace Game.Tests
{
	public class ShipBattleTests : EngineTest
	{
		[Fact]
		public void TheBattleLogIsAJsonArrayOfEventsTimedFromTheBattleStart()
		{
			// The engine has already run one second before the log exists, so a first event time
			// near 0.5 shows that times count from the log's creation, not from the engine's
			// start.
			EngineLoop.Run(1f);
			var log = new BattleLog();
			Logger player = log.MakeLogger(ActorType.Player);
			Logger enemy = log.MakeLogger(ActorType.Enemy);
			EngineLoop.Run(0.5f);

			player.LogFire(new FireEvent { shotId = 1, directAttackAction = -1, hitTarget = 7000, hitRoll = 1234, critTarget = 1000, critRoll = 500, damage = 450 });
			// Arguments 1, 450, true and 0 come back in the second event as s=1, sd=1 (the flag as
			// a number) and hd=0.
			enemy.LogHit(1, 450, true, 0);
			player.LogFire(new FireEvent { shotId = 2, directAttackAction = -1, hitTarget = 7000, hitRoll = 8000 });
			enemy.LogFire(new FireEvent { suppressed = true, directAttackAction = 1 });
			enemy.LogActionStart(1, 2);
			enemy.LogActionEnd(1);
			log.Complete();

			var events = ((List<object>)SmallerJSON.Json.Deserialize(log.Build())).ConvertAll(e => (Dictionary<string, object>)e);
			Assert.Equal(6, events.Count);
			// Convert.ToInt32 accepts whichever numeric type the parser returns for a value.
			Func<int, string, int> code = (i, key) => Convert.ToInt32(events[i][key]);

			Assert.Equal((int)EventType.Fire, code(0, "e"));
			Assert.Equal((int)ActorType.Player, code(0, "a"));
			Assert.InRange(Convert.ToDouble(events[0]["t"]), 0.49, 0.51);
			Assert.Equal(450, code(0, "d"));
			Assert.Equal(500, code(0, "cr"));
			Assert.False(events[0].ContainsKey("i"));

			Assert.Equal((int)EventType.Hit, code(1, "e"));
			Assert.Equal((int)ActorType.Enemy, code(1, "a"));
			Assert.Equal(1, code(1, "s"));
			Assert.Equal(1, code(1, "sd"));
			Assert.Equal(0, code(1, "hd"));

			Assert.Equal(8000, code(2, "hr"));
			// A missed shot, with only its hit target and roll set, is written without damage or
			// crit target.
			Assert.False(events[2].ContainsKey("d") || events[2].ContainsKey("ct"));

			Assert.Equal(1, code(3, "n"));
			Assert.Equal(1, code(3, "i"));
			Assert.False(events[3].ContainsKey("s") || events[3].ContainsKey("hr"));

			Assert.Equal(2, code(4, "p"));
			Assert.Equal((int)EventType.ActionEnd, code(5, "e"));
			Assert.False(events[5].ContainsKey("p"));
		}

		[Fact]
		public void BattleStatisticsCountHitsAndCritsAndNeverGoBelowZero()
		{
			// Hit rolls 100 and 10 are under target 5000 and 9000 is not, so 2 of 3 is 66.7, shown
			// as 67. Of the two hits, only crit roll 50 is under 1000, which gives 1 critical and
			// 50 percent. Negative damage leaves damage at 0. The -5 shield report adds nothing
			// and 40 counts. Hull 333 of 1000 gives 33.
			var reporter = new ShipStats.Reporter();
			reporter.ReportAttack(new FireEvent { hitTarget = 5000, hitRoll = 100, critTarget = 1000, critRoll = 50, damage = 300 });
			reporter.ReportAttack(new FireEvent { hitTarget = 5000, hitRoll = 9000 });
			reporter.ReportAttack(new FireEvent { hitTarget = 5000, hitRoll = 10, critTarget = 1000, critRoll = 5000, damage = 200 });
			reporter.ReportDamageDealt(-1000);
			reporter.ReportShieldsRecovered(-5);
			reporter.ReportShieldsRecovered(40);
			reporter.ReportFinalHull(333, 1000);

			ShipStats stats = reporter.Collect();
			Assert.Equal(67, stats.HitPercentage);
			Assert.Equal(1, stats.Criticals);
			Assert.Equal(50, stats.CriticalPercentage);
			Assert.Equal(0, stats.DamageDealt);
			Assert.Equal(40, stats.ShieldsRecovered);
			Assert.Equal(33, stats.PercentHullRemaining);
		}
	}
}
