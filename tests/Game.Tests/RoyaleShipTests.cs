/*
 * Runs the Royale ship simulation: cards are made from ship prefabs with stats set per test,
 * spawned by players on a SimClient and stepped tick by tick. Battle owns one local sim with a
 * left and a right player built from the same player prefab. Its Ticks method drives
 * EngineLoop.Frame and the sim's Update, and Play spawns a card and returns the new ship.
 * Positions are in map units, 100000 to a world unit, so a spawn at x 2 sits at 200000. The last
 * test instead runs two SimClients joined through one event-stream room and checks that they
 * agree.
 */
using System;
using System.Collections.Generic;
using Matchmaking;
using Royale;
using SimLog;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Ship = Royale.Ship;

	// The Royale card battler's ships, through the game's Player and Ship on the lockstep simulation.
	public class RoyaleShipTests : EngineTest
	{
		// A prefab file leaves a ship's and a player's references to other objects empty; the stand-in's prefab fills them.
		static T Prefab<T>(string path) where T : Component
		{
			// The loaded prefab itself is changed, so later spawns from it start without the
			// objects these fields held; a name the type lacks, or a field that is already empty,
			// is skipped.
			var prefab = Resources.Load<T>(path);
			foreach (var name in new[] { "recentAttacker", "attackTarget", "recentTarget", "enemy", "station", "PREFAB_STATION" })
			{
				var field = prefab.GetType().GetField(name);
				var placeholder = field != null ? field.GetValue(prefab) as Component : null;
				if (placeholder != null)
				{
					UnityEngine.Object.DestroyImmediate(placeholder.gameObject);
					field.SetValue(prefab, null);
				}
			}
			return prefab;
		}

		sealed class Battle
		{
			public readonly SimClient sim = new SimClient(new SimNetworkLocal(false), 20, 4);
			public readonly Player left;
			public readonly Player right;
			public readonly List<Card> cards = new List<Card>();

			public Battle(params Card[] deck)
			{
				cards.AddRange(deck);
				var prefab = Prefab<Player>("royale/player");
				// Both sides spawn from this one prefab, so they share the deck and the station, a
				// structure with 1000 hit points.
				prefab.allCards.cards = deck;
				prefab.myDeck.cards = deck;
				var station = Prefab<Station>("royale/station");
				prefab.PREFAB_STATION = station;
				station.stats.type = ShipType.Structure;
				station.stats.life.hitPoints = 1000;
				sim.Update();
				left = sim.Spawn(prefab, "left");
				right = sim.Spawn(prefab, "right");
				left.playerNum = 1;
				right.playerNum = 2;
				// Each player starts with the other as its opponent, and both calls are needed for
				// each side to have one.
				left.StartGame(right);
				right.StartGame(left);
			}

			public void Ticks(int count)
			{
				// The loop watches the sim's tick rather than counting frames, and it stops as
				// soon as the tick reaches the target.
				long target = sim.Tick + count;
				while (sim.Tick < target)
				{
					EngineLoop.Frame();
					sim.Update();
				}
			}

			public T Play<T>(Player player, Card card, float x, float z) where T : Ship
			{
				// The spawned ship is read at the index the list's count had before the spawn.
				int before = player.myPlayables.Count;
				player.DoSpawn(new Vector3(x, 0f, z), card);
				return (T)player.myPlayables[before];
			}
		}

		static Card MakeCard(string name, Action<ShipStats> configure)
		{
			// Each card loads its prefab and sets the prefab's stats, so ships spawned from the
			// card carry those stats.
			var ship = Prefab<Ship>("royale/" + name);
			configure(ship.stats);
			var card = ScriptableObject.CreateInstance<Card>();
			card.name = name;
			card.playablePrefab = ship;
			return card;
		}

		static Card Fighter(int hitPoints = 100, int power = 10, int delay = 4, int range = 150000)
		{
			// The name carries every parameter, so fighters with different stats load different
			// prefabs and show different names in the two-client test's state lines.
			return MakeCard("fighter" + hitPoints + "_" + power + "_" + delay + "_" + range, s =>
			{
				s.life.type = LifeType.HitPoints;
				s.life.hitPoints = hitPoints;
				s.movement.type = MoveType.Straight;
				// The fighter has two gears of 4 ticks each: its rate climbs to 8000 per tick,
				// then to 20000.
				s.movement.gears = new[] { new Movement.Gear { ticks = 4, endRate = 8000 }, new Movement.Gear { ticks = 4, endRate = 20000 } };
				s.attack.type = DamageType.Single;
				s.attack.attackPower = power;
				s.attack.attackDelay = delay;
				s.attack.attackRange = range;
				s.ai_aggroRange = range;
				s.ai_aggroPriority = 2;
				s.ai_threatLevel = 1;
			});
		}

		[Fact]
		public void StraightShipsSpeedUpThroughTheirGearsAlongTheirLaneAndSlowToFight()
		{
			var battle = new Battle(Fighter());
			var ship = battle.Play<Ship>(battle.left, battle.cards[0], 2f, 1.5f);

			battle.Ticks(1);
			// One tick after the spawn, the ship still sits at world (2, 1.5), which is 200000 and
			// 150000 in map units.
			Assert.Equal(new MapVector(200000, 150000), ship.position);
			// Eight ticks run both gears: 2000 + 4000 + 6000 + 8000 = 20000, then 11000 + 14000 +
			// 17000 + 20000 = 62000, for 82000 in all along x only.
			battle.Ticks(8);
			// 2000, 4000, 6000, 8000 over the first gear, then 11000 ... 20000 over the second, toward the enemy station's side
			Assert.Equal(200000 - 2000 - 4000 - 6000 - 8000 - 11000 - 14000 - 17000 - 20000, ship.position.x);
			Assert.Equal(150000, ship.position.y);
			battle.Ticks(1);
			// At full rate the next tick adds 20000, which brings the total to 102000.
			Assert.Equal(200000 - 102000, ship.position.x);

			var enemy = battle.Play<Ship>(battle.right, battle.cards[0], -0.5f, 1.5f);
			// The two fighters close to within their 150000 range and target each other.
			battle.Ticks(3);
			Assert.Same(enemy, ship.attackTarget);
			Assert.Same(ship, enemy.attackTarget);
			Assert.True(enemy.currentHitPoints < 100);
			// each shot starts the gears over: at most two runs of 2000 ... 11000 in ten ticks, not 200000 at full speed
			int x = ship.position.x;
			battle.Ticks(10);
			Assert.InRange(x - ship.position.x, 1, 62000);
		}

		[Fact]
		public void AttacksLandEveryDelayAndDestroyedShipsLeaveTheBattle()
		{
			var battle = new Battle(Fighter(power: 25, delay: 4), Fighter(hitPoints: 60, power: 0));
			var target = battle.Play<Ship>(battle.right, battle.cards[1], -1f, 0f);
			target.stats.movement.type = MoveType.None;
			var attacker = battle.Play<Ship>(battle.left, battle.cards[0], 0f, 0f);
			// Both ships are held still, so the distance between them stays fixed.
			attacker.stats.movement.type = MoveType.None;

			battle.Ticks(1);
			// The first shot lands on the first tick, leaving 60 − 25 = 35, and the target records
			// its attacker.
			Assert.Equal(35, target.currentHitPoints);
			Assert.Same(attacker, target.recentAttacker);
			battle.Ticks(4);
			// Four ticks then pass with no shot, matching the delay of 4, and the sixth tick's
			// shot leaves 10.
			Assert.Equal(35, target.currentHitPoints);
			battle.Ticks(1);
			Assert.Equal(10, target.currentHitPoints);
			Assert.Contains(target, battle.left.allPlayables);
			battle.Ticks(5);
			// The third shot, five ticks later, takes the target below zero, so the ship is
			// destroyed and removed from both players' lists.
			Assert.DoesNotContain(target, battle.left.allPlayables);
			Assert.DoesNotContain(target, battle.right.myPlayables);
			Assert.True(target.IsSimDestroyed);
		}

		// A ship's area attack changes its enemies' stats for the effect's ticks, and again at a later hit once it has run out.
		[Fact]
		public void AnAreaEffectThatHasRunOutIsAppliedAgainAtTheNextHit()
		{
			var jammer = MakeCard("jammer", s =>
			{
				s.life.type = LifeType.HitPoints;
				s.life.hitPoints = 100;
				s.attack.type = DamageType.AreaOfEffect;
				s.attack.attackPower = 1;
				s.attack.attackDelay = 8;
				s.attack.attackRange = 150000;
				s.attack.aoeRadius = 50000;
				s.ai_aggroRange = 150000;
				s.ai_aggroPriority = 2;
				s.modifyEnemyStats = true;
				// The jammer's hits lower its enemies' attack power by 5 for 3 ticks, applied when
				// it does damage.
				s.enemyStatModifiers = new Ship.StatModifiers { attackPower = -5 };
				s.effectMoment = EffectMoment.OnDamage;
				s.effectDuration = 3;
			});
			var battle = new Battle(jammer, Fighter(hitPoints: 500, power: 0));
			var target = battle.Play<Ship>(battle.right, battle.cards[1], -1f, 0f);
			target.stats.movement.type = MoveType.None;
			var attacker = battle.Play<Ship>(battle.left, jammer, 0f, 0f);
			attacker.stats.movement.type = MoveType.None;

			battle.Ticks(1);
			// A hit on tick 1 applies −5, and by tick 6 the 3 ticks are over and the value is back
			// to 0; the next hit comes 8 ticks after the first, as the delay counted for the
			// fighters, and applies it again on tick 10.
			Assert.Equal(-5, target.statModifiers.attackPower);
			battle.Ticks(5);
			Assert.Equal(0, target.statModifiers.attackPower);
			battle.Ticks(4);
			Assert.Equal(-5, target.statModifiers.attackPower);
		}

		[Fact]
		public void ALifespanEndsAShipAndTheStationsFallEndsTheGame()
		{
			var drone = MakeCard("drone", s =>
			{
				s.life.type = LifeType.Lifespan;
				s.life.lifespan = 6;
			});
			var bomber = MakeCard("bomber", s =>
			{
				s.life.type = LifeType.HitPoints;
				s.life.hitPoints = 10;
				s.attack.attackPower = 600;
				s.attack.attackRange = 300000;
				s.ai_stationPriority = 5;
			});
			var hull = MakeCard("hull", s =>
			{
				s.life.type = LifeType.HitPoints;
				s.life.hitPoints = 500;
			});
			var battle = new Battle(drone, bomber, hull);
			var shortLived = battle.Play<Ship>(battle.left, drone, 0f, 3f);
			// The drone's lifespan of 6 ticks keeps it alive after 5 ticks and ends it at the
			// sixth.
			battle.Ticks(5);
			Assert.False(shortLived.IsSimDestroyed);
			battle.Ticks(1);
			Assert.True(shortLived.IsSimDestroyed);

			var loserShip = battle.Play<Ship>(battle.right, hull, 5f, 3f);
			// The bomber, with its station priority, hits the right station for 600 on the first
			// tick, leaving 1000 − 600 = 400.
			battle.Play<Ship>(battle.left, bomber, -8f, 0f);
			battle.Ticks(1);
			Assert.Equal(400, battle.right.station.currentHitPoints);
			Assert.True(battle.right.isPlaying);
			// Within five more ticks a second hit destroys the station, which ends the game for
			// both players and removes the losing side's ships.
			battle.Ticks(5);
			Assert.False(battle.right.isPlaying);
			Assert.False(battle.left.isPlaying);
			Assert.True(battle.right.station.IsSimDestroyed);
			Assert.True(loserShip.IsSimDestroyed);
			Assert.DoesNotContain(loserShip, battle.left.allPlayables);
		}

		[Fact]
		public void TwoClientsOfARoomFightTheSameBattle()
		{
			var hunter = MakeCard("hunter", s =>
			{
				s.life.type = LifeType.HitPoints;
				s.life.hitPoints = 80;
				s.movement.type = MoveType.RandomXY;
				s.movement.gears = new[] { new Movement.Gear { ticks = 2, endRate = 30000 } };
				s.attack.attackPower = 7;
				s.attack.attackDelay = 2;
				s.attack.attackRange = 200000;
				s.ai_aggroRange = 200000;
				s.ai_aggroPriority = 1;
				s.ai_threatLevel = 1;
			});
			var deck = new[] { hunter, Fighter(), Fighter(hitPoints: 60) };
			// A fresh room name keeps each run's events apart from those of any other run.
			string room = "royale-" + Guid.NewGuid();
			var sessions = new List<Dictionary<string, Player>>();
			var sims = new List<SimClient>();
			for (int i = 0; i < 2; i++)
			{
				// Each client has its own player and station prefabs, so the two sims do not
				// change each other's prefabs.
				var prefab = Prefab<Player>("royale/player" + i);
				prefab.allCards.cards = deck;
				prefab.myDeck.cards = deck;
				prefab.PREFAB_STATION = Prefab<Station>("royale/station" + i);
				prefab.PREFAB_STATION.stats.life.hitPoints = 1000;
				var sim = new SimClient(new SimNetworkEventStream(room), 20, 4);
				var players = new Dictionary<string, Player>();
				// Each client spawns a player for every client id that connects, numbered in the
				// order they connect; both clients see both connections, and the game starts once
				// two players are present.
				sim.OnConnect(id =>
				{
					var player = sim.Spawn(prefab, id);
					player.playerNum = players.Count + 1;
					players[id] = player;
					if (players.Count == 2)
					{
						var both = new List<Player>(players.Values);
						both[0].StartGame(both[1]);
						both[1].StartGame(both[0]);
					}
				});
				sims.Add(sim);
				sessions.Add(players);
			}
			Action<int> run = frames =>
			{
				for (int f = 0; f < frames; f++)
				{
					EngineLoop.Frame();
					sims.ForEach(x => x.Update());
				}
			};
			run(10);
			// An event carries a card index and a position, and each one is sent by one client and
			// applied by both.
			sims[0].SendEvent(new Player.EvtSpawnPlayable(0, new Vector3(6f, 0f, 2f)));
			sims[1].SendEvent(new Player.EvtSpawnPlayable(1, new Vector3(-6f, 0f, -1f)));
			run(15);
			sims[1].SendEvent(new Player.EvtSpawnPlayable(0, new Vector3(-3f, 0f, 3f)));
			sims[0].SendEvent(new Player.EvtSpawnPlayable(2, new Vector3(4f, 0f, -2f)));
			run(10);

			// A state line holds the owner, the card's name or "station" for the cardless station,
			// the position and the hit points, so equal lists mean both sims hold the same ships
			// in the same order.
			Func<Dictionary<string, Player>, List<string>> state = players =>
			{
				var lines = new List<string>();
				foreach (var pair in players)
				{
					foreach (var p in pair.Value.myPlayables)
					{
						lines.Add(pair.Key + " " + (p.myCard != null ? p.myCard.name : "station") + " " + p.position + " " + p.currentHitPoints);
					}
				}
				return lines;
			};
			// The sum covers the hit points of every playable, so any damage taken in the fight
			// lowers it.
			Func<Dictionary<string, Player>, int> hitPoints = players =>
			{
				int sum = 0;
				foreach (var player in players.Values)
				{
					player.myPlayables.ForEach(p => sum += p.currentHitPoints);
				}
				return sum;
			};
			// each client's spawns land on its own player, in both clients
			Assert.Equal(3, sessions[0][sims[0].ClientId].myPlayables.Count);
			Assert.Equal(3, sessions[1][sims[1].ClientId].myPlayables.Count);
			Assert.Equal(state(sessions[0]), state(sessions[1]));
			int before = hitPoints(sessions[0]);

			// the fighters' lanes cross, so whatever the room's seed sends the hunters to, the ships fight: both clients see the same fight
			run(140);
			// Both clients have reached the same tick, so the state comparison looks at the same
			// moment in each.
			Assert.Equal(sims[0].Tick, sims[1].Tick);
			Assert.Equal(state(sessions[0]), state(sessions[1]));
			Assert.True(hitPoints(sessions[0]) < before);
			// isSelf is set only on the player whose id is the client's own.
			Assert.True(sessions[0][sims[0].ClientId].isSelf);
			Assert.False(sessions[0][sims[1].ClientId].isSelf);
		}
	}
}
