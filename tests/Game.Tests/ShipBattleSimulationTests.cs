/*
 * Exercises the ship battle engine directly, with no game host. `Fight` pairs two
 * `ShipBattleUnit`s, each with a display and a ship model, as the battle panel does. `Spec` parses
 * single-quoted JSON built by `Ship` into a `UnitSpec`. `Run` steps engine frames and then each
 * unit's `Update`. `Events` completes the shared `BattleLog` and parses its JSON back into
 * dictionaries keyed by short codes. Tests set up a fight, start actions or send `WeaponHit`s, run
 * time forward, and then check stat labels, hull and shields, action modes and the logged events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ShipBattle;
using ShipBattle.Behaviors;
using ShipBattle.Log;
using TelveVia;
using UnityEngine;
using Xunit;
using EventType = ShipBattle.Log.EventType;

namespace Game.Tests
{
	public class ShipBattleSimulationTests : EngineTest
	{
		// Two units as ShipBattlePanel joins them: each with its ship model and its display, hits landing through the models.
		sealed class Fight
		{
			/// <summary>
			/// One log serves both units. Each unit gets its own logger tagged with its
			/// `ActorType`, so events say which side acted.
			/// </summary>
			public readonly BattleLog log = new BattleLog();
			public readonly ShipBattleUnit player;
			public readonly ShipBattleUnit enemy;
			public readonly NewShipBattleUnitDisplay playerDisplay;
			public readonly NewShipBattleUnitDisplay enemyDisplay;
			public readonly SpaceShipModel playerModel;
			public readonly SpaceShipModel enemyModel;

			public Fight(string playerJson, string enemyJson)
			{
				var config = new BattleConfig();
				playerDisplay = UnityEngine.Object.Instantiate(Resources.Load<NewShipBattleUnitDisplay>("PlayerDisplay"));
				enemyDisplay = UnityEngine.Object.Instantiate(Resources.Load<NewShipBattleUnitDisplay>("EnemyDisplay"));
				playerModel = new GameObject("player ship").AddComponent<SpaceShipModel>();
				enemyModel = new GameObject("enemy ship").AddComponent<SpaceShipModel>();
				// One engine frame runs after the displays and models are created and before the
				// units are built on them.
				EngineLoop.Frame();

				player = new ShipBattleUnit(Spec(playerJson), playerModel, config, log.MakeLogger(ActorType.Player), playerDisplay);
				enemy = new ShipBattleUnit(Spec(enemyJson), enemyModel, config, log.MakeLogger(ActorType.Enemy), enemyDisplay);
				// Each unit must know its enemy, so that reflection, boarding and shield
				// disruption can act on the other side.
				player.SetEnemy(enemy);
				enemy.SetEnemy(player);
				// Shots reach a unit only through its model's hit event, so a fired shot lands
				// when its model reports the hit.
				playerModel.OnHitByWeapon += (weapon, hit, model) => player.ProcessHit(hit);
				enemyModel.OnHitByWeapon += (weapon, hit, model) => enemy.ProcessHit(hit);
			}

			public void Run(float seconds)
			{
				// Runs 30 frames a second, rounding up. For example, 2.1 seconds gives 62.999,
				// which becomes 63 frames. The 0.001 keeps an exact time such as 3 seconds at 90
				// frames when the float product comes out slightly above 90.
				int frames = Mathf.CeilToInt(seconds * 30f - 0.001f);
				for (int i = 0; i < frames; i++)
				{
					EngineLoop.Frame();
					// The player updates before the enemy in every frame.
					player.Update();
					enemy.Update();
				}
			}

			public List<Dictionary<string, object>> Events()
			{
				// The log is completed before it is built, so call this once, after the last `Run`
				// of a test.
				log.Complete();
				var list = (List<object>)SmallerJSON.Json.Deserialize(log.Build());
				return list.ConvertAll(e => (Dictionary<string, object>)e);
			}
		}

		static UnitSpec Spec(string json)
		{
			var spec = new UnitSpec();
			// Single quotes become double quotes so specs can be written inside C# strings. The
			// text is then passed to the parser as UTF-8 bytes.
			JsonSerializable.Deserialize(spec, (IDictionary<string, object>)SmallerJSON.Json.Deserialize(Encoding.UTF8.GetBytes(json.Replace('\'', '"'))));
			return spec;
		}

		// raw 1000 condenses to 24 with the default config; attacks_per_second 0 holds fire
		static string Ship(string actions, int seed = 1, float attacksPerSecond = 0f, int attack = 1000, string bonuses = "{}")
		{
			// The rate is written with the invariant culture, so 1.5 keeps a decimal point on any
			// machine.
			return "{'model': 'ship', 'max_shields': 1000, 'max_hull': 2000, 'shields': 1000, 'hull': 2000, 'seed': " + seed +
				", 'stats': {'attack': " + attack + ", 'attacks_per_second': " + attacksPerSecond.ToString(System.Globalization.CultureInfo.InvariantCulture) +
				", 'shield_regen': 0, 'crit_chance': 1000, 'crit_bonus': 5000, 'accuracy': 1000, 'evasion': 1000}, 'bonuses': " + bonuses +
				", 'actions': [" + actions + "]}";
		}

		static string Label(BattleStat stat)
		{
			return stat.label.text;
		}

		static int Code(Dictionary<string, object> e, string key)
		{
			// `Convert` accepts whichever numeric type the JSON parser produced.
			return Convert.ToInt32(e[key]);
		}

		[Fact]
		public void ActionsWithStatusesAbilitiesOrPenaltiesThisClientDoesNotKnowLoseThem()
		{
			// The first action gives its status, ability and penalty as numbers or unknown codes,
			// so they come back as `None` or null. The second uses known names, which parse.
			UnitSpec spec = Spec(Ship("{'name': 'New', 'status': 64, 'ability': {'type': 99, 'amount': 5}, 'penalty': {'type': 42, 'amount': 1}}," +
				"{'name': 'Old', 'status': 'cloak', 'ability': {'type': 'overcharge', 'condition': 'cloak', 'amount': 2}, 'penalty': {'type': 'shield_regen', 'amount': 3}}"));
			Assert.Equal(UnitStatus.None, spec.actions[0].status);
			Assert.Null(spec.actions[0].ability);
			Assert.Null(spec.actions[0].penalty);
			Assert.Equal(UnitStatus.Cloak, spec.actions[1].status);
			Assert.Equal(AbilityType.Overcharge, spec.actions[1].ability.type);
			Assert.Equal(PenaltyType.ShieldRegen, spec.actions[1].penalty.type);
		}

		[Fact]
		public void ChargePhasesRaiseTheBonusAndThePenaltyHoldsOnlyWhileActive()
		{
			var fight = new Fight(Ship("{'name': 'Evasive', 'initial_cooldown': 2, 'cooldown': 10, 'duration': 4, 'bonus_type': 'evasion', 'bonus_amount': 2," +
				" 'penalty': {'type': 'attack', 'amount': 3}," +
				" 'charge_phases': [{'charge_time': 3, 'bonus_amount': 4, 'cooldown': 12}, {'charge_time': 3, 'bonus_amount': 6, 'penalty_amount': 5}]}"), Ship(""));
			ActionState action = fight.player.actions[0];
			// An initial cooldown of 2 means the action starts cooling down and is not ready.
			Assert.Equal(ActionMode.CoolingDown, action.Mode);
			Assert.False(action.Ready);

			// After 2.1 seconds it is charging and already usable, at phase 0 with the base bonus
			// of 2.
			fight.Run(2.1f);
			Assert.Equal(ActionMode.Charging, action.Mode);
			Assert.True(action.Ready);
			Assert.Equal(0, action.ChargePhase);
			Assert.Equal(2, action.ExpectedBonus(false));

			// Each 3-second charge time moves up one phase. The expected bonus rises to 4, and
			// after phase 2 the action is fully charged and `Ready`.
			fight.Run(3f);
			Assert.Equal(1, action.ChargePhase);
			Assert.Equal(4, action.ExpectedBonus(false));
			fight.Run(3f);
			Assert.Equal(ActionMode.Ready, action.Mode);
			Assert.Equal(2, action.ChargePhase);
			// The attack penalty is not applied before the action starts, so attack still shows
			// the condensed 24.
			Assert.Equal("24", Label(fight.playerDisplay.attackStat));

			fight.player.StartAction(0);
			Assert.Equal(ActionMode.Active, action.Mode);
			// The last phase's bonus of 6 lifts evasion from 24 to 30. Its penalty amount of 5
			// replaces the base 3, taking attack from 24 to 19.
			Assert.Equal("30", Label(fight.playerDisplay.evasionStat));
			Assert.Equal("19", Label(fight.playerDisplay.attackStat));
			Assert.Equal(19, fight.player.CondensedWithBonus(CondensedStatType.Attack, 0));

			fight.Run(4.1f);
			Assert.Equal(ActionMode.CoolingDown, action.Mode);
			Assert.Equal(0, action.ChargePhase);
			// After the 4-second duration, the action cools down for about 10 seconds and is back
			// at phase 0. The 12-second cooldown belongs only to phase 0.
			Assert.InRange(action.TimeUntilReady(), 9.5f, 10f);
			Assert.Equal("24", Label(fight.playerDisplay.attackStat));
			Assert.Equal("24", Label(fight.playerDisplay.evasionStat));

			var events = fight.Events();
			var start = events.Find(e => Code(e, "e") == (int)EventType.ActionStart);
			// The start event records the phase the action was fired at.
			Assert.Equal(2, Code(start, "p"));
			Assert.Contains(events, e => Code(e, "e") == (int)EventType.ActionEnd && Code(e, "i") == 0);
		}

		[Fact]
		public void ActiveBonusesOnOneStatDoNotStackAndSpecBonusesAddOnTop()
		{
			var fight = new Fight(Ship("{'name': 'Fire', 'duration': 5, 'cooldown': 5, 'bonus_type': 'attack', 'bonus_amount': 3}," +
				"{'name': 'Focus', 'duration': 5, 'cooldown': 5, 'bonus_type': 'attack', 'bonus_amount': 5}"), Ship("", bonuses: "{'attack': 500}"));
			fight.Run(0.1f);
			// The enemy's spec bonus of 500 raw attack shows as 28 rather than 24.
			Assert.Equal("24", Label(fight.playerDisplay.attackStat));
			Assert.Equal("28", Label(fight.enemyDisplay.attackStat));
			// The second argument adds to the condensed value: 28 plus 2 is 30.
			Assert.Equal(30, fight.enemy.CondensedWithBonus(CondensedStatType.Attack, 2));

			fight.player.StartAction(0);
			Assert.Equal("27", Label(fight.playerDisplay.attackStat));
			fight.player.StartAction(1);
			// Both actions boost attack, and only the larger applies: 24 plus 5 is 29, not 32.
			Assert.Equal("29", Label(fight.playerDisplay.attackStat));
			// `CondensedWithBonus` leaves out active action bonuses while keeping spec bonuses, so
			// the player still reads 24 here.
			Assert.Equal(24, fight.player.CondensedWithBonus(CondensedStatType.Attack, 0));
		}

		[Fact]
		public void BasicBehaviourTakesTheFirstReadyActionWhoseStatIsNotBoosted()
		{
			var fight = new Fight(Ship(""), Ship("{'name': 'A', 'duration': 5, 'bonus_type': 'attack', 'bonus_amount': 2}," +
				"{'name': 'B', 'duration': 5, 'bonus_type': 'attack', 'bonus_amount': 4}," +
				"{'name': 'C', 'initial_cooldown': 3, 'duration': 5, 'bonus_type': 'evasion', 'bonus_amount': 2}"));
			IBehavior behaviour = BehaviorFactory.Create(BehaviorType.Basic, fight.enemy);
			fight.Run(0.1f);

			ActionState chosen = behaviour.SelectAction();
			// A and B are both ready. A, the first in order, is chosen.
			Assert.Equal(0, chosen.Index);
			fight.enemy.StartAction(chosen.Index);
			// With attack now boosted by A, B is skipped, and C is still cooling down, so nothing
			// is chosen.
			Assert.Null(behaviour.SelectAction());

			fight.Run(3f);
			// C's 3-second initial cooldown has run out, and evasion is not boosted.
			Assert.Equal(2, behaviour.SelectAction().Index);
		}

		[Fact]
		public void ComboingBehaviourWaitsItsDelayAndHoldsARepairUntilTheHullNeedsIt()
		{
			var fight = new Fight(Ship(""), Ship("{'name': 'Repair', 'duration': 2, 'bonus_type': 'evasion', 'bonus_amount': 1," +
				" 'ability': {'type': 'repair_hull', 'condition': 'none', 'amount': 20}}"));
			IBehavior behaviour = BehaviorFactory.Create(BehaviorType.WithCombos, fight.enemy);
			fight.Run(0.1f);
			// Even with Repair ready, the comboing behaviour chooses nothing this early or a
			// second later.
			Assert.Null(behaviour.SelectAction());

			fight.Run(1f);
			Assert.Null(behaviour.SelectAction());

			fight.enemy.ProcessHit(new WeaponHit { id = 1, hullDamage = 1300 });
			Assert.Equal(1700, fight.enemy.Hull);
			// 1300 damage leaves 1700 hull, which is not yet low enough for the repair to be
			// chosen.
			Assert.Null(behaviour.SelectAction());
			fight.enemy.ProcessHit(new WeaponHit { id = 2, hullDamage = 200 });

			ActionState chosen = behaviour.SelectAction();
			Assert.Equal("Repair", chosen.Name);
			fight.enemy.StartAction(chosen.Index);
			Assert.Equal(ActionMode.AbilityActive, chosen.Mode);
			// A hull of 1500 plus a 20% repair of the 2000 maximum gives 1900.
			Assert.Equal(1900, fight.enemy.Hull);
		}

		[Fact]
		public void HitsDrainShieldsBeforeHullAndAbilitiesReduceOrReflectTheHullDamage()
		{
			var fight = new Fight(Ship("{'name': 'Brace', 'duration': 5, 'bonus_type': 'evasion', 'bonus_amount': 1, 'ability': {'type': 'reduce_damage', 'amount': 50}}," +
				"{'name': 'Mirror', 'duration': 5, 'bonus_type': 'accuracy', 'bonus_amount': 1, 'ability': {'type': 'reflect_damage', 'amount': 25}}"), Ship(""));
			fight.Run(0.1f);

			var hit = new WeaponHit { id = 1, shieldDamage = 600 };
			Assert.True(fight.player.ProcessHit(hit));
			Assert.Equal(400, fight.player.Shields);
			Assert.Equal(2000, fight.player.Hull);
			// A hit whose id has already been processed is rejected and changes nothing.
			Assert.False(fight.player.ProcessHit(hit));
			Assert.Equal(400, fight.player.Shields);

			fight.player.StartAction(0);
			hit = new WeaponHit { id = 2, hullDamage = 600 };
			// 600 hull damage meets 400 shields: the shields absorb 400, and the remaining 200 is
			// halved by Brace to 100. The hit object is rewritten to show what actually landed.
			fight.player.ProcessHit(hit);
			Assert.Equal(0, fight.player.Shields);
			Assert.Equal(1900, fight.player.Hull);
			Assert.Equal(400, hit.shieldDamage);
			Assert.Equal(100, hit.hullDamage);

			fight.player.StartAction(1);
			fight.player.ProcessHit(new WeaponHit { id = 3, hullDamage = 400 });
			// With Brace still active, 400 is halved to 200 hull. The 100 reflected onto the
			// enemy's shields is 25% of the 400 sent.
			Assert.Equal(1700, fight.player.Hull);
			Assert.Equal(900, fight.enemy.Shields);
			Assert.Contains(fight.Events(), e => Code(e, "e") == (int)EventType.DamageReflection && Code(e, "rd") == 100 && Code(e, "a") == (int)ActorType.Enemy);
		}

		[Fact]
		public void CooldownsCanBeForcedOverchargedAndUsedUp()
		{
			var fight = new Fight(Ship("{'name': 'Jam', 'duration': 1, 'cooldown': 20, 'limit': 1, 'bonus_type': 'accuracy', 'bonus_amount': 1, 'ability': {'type': 'force_cooldown'}}," +
				"{'name': 'Surge', 'initial_cooldown': 1, 'duration': 1, 'cooldown': 20, 'bonus_type': 'attack', 'bonus_amount': 1, 'ability': {'type': 'overcharge', 'amount': 5}}," +
				"{'name': 'Slow', 'initial_cooldown': 12, 'duration': 1, 'bonus_type': 'evasion', 'bonus_amount': 1}"),
				Ship("{'name': 'Ready', 'duration': 1, 'cooldown': 8, 'bonus_type': 'attack', 'bonus_amount': 1}"));
			fight.Run(0.1f);
			ActionState enemyAction = fight.enemy.actions[0];
			Assert.True(enemyAction.Ready);

			// Jam's force_cooldown puts the enemy's ready action into its full 8-second cooldown.
			fight.player.StartAction(0);
			Assert.Equal(ActionMode.CoolingDown, enemyAction.Mode);
			Assert.InRange(enemyAction.TimeUntilReady(), 7.9f, 8f);

			fight.Run(1.1f);
			// With a limit of 1, Jam is used up once its 1-second duration ends. Starting it again
			// throws.
			Assert.Equal(ActionMode.UsedUp, fight.player.actions[0].Mode);
			Assert.Equal(0, fight.player.actions[0].UsesRemaining());
			Assert.Throws<ArgumentException>(() => fight.player.StartAction(0));

			float slowBefore = fight.player.actions[2].TimeUntilReady();
			fight.player.StartAction(1);
			// Surge's overcharge of 5 cuts 5 seconds from the remaining cooldown of another of the
			// player's actions, here Slow.
			Assert.InRange(slowBefore - fight.player.actions[2].TimeUntilReady(), 4.9f, 5.1f);
			Assert.Contains(fight.Events(), e => Code(e, "e") == (int)EventType.Overcharge && Code(e, "s") == 5);
		}

		[Fact]
		public void BoardingDrainsTheEnemyHullAndTheDisruptorTakesDownItsShields()
		{
			var fight = new Fight(Ship("{'name': 'Board', 'duration': 3, 'cooldown': 10, 'status': 'boarding', 'bonus_type': 'attack', 'bonus_amount': 1}," +
				"{'name': 'Disrupt', 'duration': 3, 'cooldown': 10, 'status': 'shields_disruptor', 'bonus_type': 'accuracy', 'bonus_amount': 1}"), Ship(""));
			fight.Run(0.1f);

			fight.player.StartAction(0);
			Assert.True(fight.player.HasStatus(UnitStatus.Boarding));
			fight.Run(2f);
			// About 200 hull is lost in 2 seconds of boarding, so boarding drains roughly 100 hull
			// a second.
			Assert.InRange(fight.enemy.Hull, 1790, 1810);

			fight.player.StartAction(1);
			Assert.True(fight.player.HasStatus(UnitStatus.Boarding | UnitStatus.ShieldsDisruptor));
			Assert.Equal(0, fight.enemy.Shields);
			// While the disruptor is active, `Shields` reads 0, but the stored value of 1000 is
			// kept.
			Assert.Equal(1000, fight.enemy.ShieldsIgnoringSuppression());

			fight.Run(4f);
			Assert.False(fight.player.HasStatus(UnitStatus.Boarding));
			int hull = fight.enemy.Hull;
			// Boarding lasted its 3-second duration, so the total drain is about 300.
			Assert.InRange(hull, 1690, 1710);
			fight.Run(1f);
			// Once both statuses have ended, the hull stops falling and the shields read 1000
			// again.
			Assert.Equal(hull, fight.enemy.Hull);
			Assert.Equal(1000, fight.enemy.Shields);
		}

		[Fact]
		public void TheBattleLogRecordsFiresAndTheirHitsAsJsonAndCloakQuietsTheGuns()
		{
			var fight = new Fight(Ship("", seed: 11, attacksPerSecond: 2f, attack: 300),
				Ship("{'name': 'Cloak', 'initial_cooldown': 4, 'duration': 3, 'cooldown': 30, 'status': 'cloak', 'bonus_type': 'evasion', 'bonus_amount': 1}", seed: 22, attacksPerSecond: 2f, attack: 300));
			fight.Run(4.1f);
			fight.enemy.StartAction(0);
			fight.Run(2.9f);
			var events = fight.Events();

			var fires = events.FindAll(e => Code(e, "e") == (int)EventType.Fire);
			// Two units firing twice a second for about 7 seconds gives a loose range, because the
			// quiet fires also count.
			Assert.InRange(fires.Count, 18, 32);
			var landed = fires.FindAll(e => e.ContainsKey("d"));
			Assert.NotEmpty(landed);
			foreach (var fire in landed)
			{
				Assert.True(Code(fire, "hr") < Code(fire, "ht"));
				// Actors are 0 and 1, so the target of a fire is the other actor.
				int target = 1 - Code(fire, "a");
				// The hit is matched to its fire by the `s` and `d` codes and by the target actor.
				var hit = events.Find(e => Code(e, "e") == (int)EventType.Hit && Code(e, "s") == Code(fire, "s") && Code(e, "a") == target && Code(e, "d") == Code(fire, "d"));
				// the shot's model delivers the hit on arrival, before the unit's two-second deadline would
				Assert.InRange(Convert.ToDouble(hit["t"]) - Convert.ToDouble(fire["t"]), 0.2, 1.5);
			}

			var quiet = fires.FindAll(e => e.ContainsKey("n"));
			Assert.NotEmpty(quiet);
			// Fires with an `n` code appear only after the cloak starts at about 4.1 seconds, and
			// they carry no `hr` code. From 4.2 seconds on, every fire from either side has one.
			Assert.All(quiet, e => Assert.True(Convert.ToDouble(e["t"]) > 4f && !e.ContainsKey("hr")));
			Assert.All(fires.FindAll(e => Convert.ToDouble(e["t"]) > 4.2f), e => Assert.True(e.ContainsKey("n")));
		}

		[Fact]
		public void TheSameSeedsFightTheSameBattle()
		{
			Func<int, byte[]> battle = seed =>
			{
				// The engine loop and Unity's random state are reset before each run, so only the
				// player's seed differs between runs.
				EngineLoop.Reset();
				UnityEngine.Random.InitState(5);
				var fight = new Fight(Ship("", seed: seed, attacksPerSecond: 1.5f, attack: 600), Ship("", seed: 99, attacksPerSecond: 1f, attack: 600));
				fight.Run(8f);
				fight.log.Complete();
				return fight.log.Build();
			};

			byte[] first = battle(1234);
			// The same seed produces byte-identical logs, and a different seed changes them.
			Assert.Equal(first, battle(1234));
			Assert.NotEqual(first, battle(4321));
		}
	}
}
