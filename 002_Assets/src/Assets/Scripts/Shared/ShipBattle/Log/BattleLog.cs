/*
 * Records a battle simulation as a compact JSON array of events. BattleLog owns the single
 * SimpleJsonWriter. Each Logger made from it shares that writer, the start time and an actor
 * number, and writes whole objects, so events from different actors interleave in call order
 * within one array. Every event carries its type code under e, seconds since the BattleLog was
 * created under t, and the actor under a. Complete writes the closing bracket of the array opened
 * in the constructor, so it belongs after the last event and before Build.
 */
using UnityEngine;


namespace ShipBattle.Log
{
	public struct FireEvent
	{
		public bool suppressed;
		public int shotId;
		public int directAttackAction; // -1 if not a direct attack
		public int hitTarget;
		public int hitRoll;
		public int critTarget;
		public int critRoll;
		public int damage;

		/// <summary>
		/// A roll counts only when strictly below its target: with hitTarget 60, a hitRoll of 59
		/// hits and 60 misses.
		/// </summary>
		public bool IsHit { get { return hitRoll < hitTarget; } }
		public bool IsCritical { get { return critRoll < critTarget; } }
		public bool IsDirectAttack { get { return directAttackAction >= 0; } }
	}
	
	// Builds a JSON array where each element is an object describing one log event.
	// The "e" key holds the event type, the other keys hold the data for the event.
	// Use a Logger to append events to the log.
	public class BattleLog
	{
		private readonly SimpleJsonWriter _writer;
		private readonly float _startTime;
		
		public BattleLog()
		{
			_writer = new SimpleJsonWriter();
			// Time.time is captured once, so every logger measures t from the same origin.
			_startTime = Time.time;
			_writer.StartArray();
		}
		
		public Logger MakeLogger(ActorType actor)
		{
			// Loggers write into this shared writer rather than their own, so all events land in
			// the one array.
			return new Logger(_writer, _startTime, (int)actor);
		}

		public void Complete()
		{
			_writer.EndArray();
		}
		
		public byte[] Build()
		{
			return _writer.ToBytes();
		}
	}

	public class Logger
	{
		private readonly SimpleJsonWriter _writer;
		private readonly float _startTime;
		private readonly int _actor;
		
		public Logger(SimpleJsonWriter writer, float startTime, int actor)
		{
			_writer = writer;
			_startTime = startTime;
			_actor = actor;
		}


		public void LogFire(FireEvent e)
		{
			_writer.StartObject();
			WriteType(EventType.Fire);
			WriteCommon();

			// The i key is written only for direct attacks, so a reader should treat its absence
			// as -1.
			if(e.IsDirectAttack)
				_writer.WriteInt("i", e.directAttackAction);
			
			// A suppressed shot writes only the n flag, with no shot id, rolls or damage.
			if(e.suppressed)
			{
				_writer.WriteInt("n", 1); // "quiet"
			}
			else
			{
				_writer.WriteInt("s", e.shotId);
				_writer.WriteInt("ht", e.hitTarget);
				_writer.WriteInt("hr", e.hitRoll);

				// Crit and damage keys appear only on hits; with ht 60 and hr 75 the shot misses
				// and the object ends after hr.
				if(e.IsHit)
				{
					_writer.WriteInt("ct", e.critTarget);
					_writer.WriteInt("cr", e.critRoll);
					_writer.WriteInt("d", e.damage);
				}
			}
			
			_writer.EndObject();
		}
		
		public void LogHit(int shotId, int damage, bool shieldsDisrupted, int hullDamage)
		{
			_writer.StartObject();
			WriteType(EventType.Hit);
			WriteCommon();
			_writer.WriteInt("s", shotId);
			_writer.WriteInt("d", damage);
			// sd is written only when true and never as 0, so its absence means false.
			if(shieldsDisrupted)
				_writer.WriteInt("sd", 1);
			_writer.WriteInt("hd", hullDamage);
			_writer.EndObject();
		}
		
		public void LogReflected(int shotId, int enemyDamage, int reflectedDamage, bool shieldsDisrupted)
		{
			_writer.StartObject();
			WriteType(EventType.DamageReflection);
			WriteCommon();
			_writer.WriteInt("s", shotId);
			_writer.WriteInt("ed", enemyDamage);
			_writer.WriteInt("rd", reflectedDamage);
			if(shieldsDisrupted)
				_writer.WriteInt("sd", 1);
			_writer.EndObject();
		}
		
		public void LogActionStart(int actionIndex, int chargePhase = 0)
		{
			_writer.StartObject();
			WriteType(EventType.ActionStart);
			WriteCommon();
			_writer.WriteInt("i", actionIndex);
			// Phase 0 is the default and is left out, so a missing p means phase 0.
			if(chargePhase > 0)
				_writer.WriteInt("p", chargePhase);
			_writer.EndObject();
		}
		
		public void LogActionEnd(int actionIndex)
		{
			_writer.StartObject();
			WriteType(EventType.ActionEnd);
			WriteCommon();
			_writer.WriteInt("i", actionIndex);
			_writer.EndObject();
		}

		public void LogShieldRegen(int shieldsRegenerated)
		{
			_writer.StartObject();
			WriteType(EventType.ShieldRegen);
			WriteCommon();
			_writer.WriteInt("s", shieldsRegenerated);
			_writer.EndObject();
		}

		public void LogHullRepair(int actionIndex, int hullRepaired)
		{
			_writer.StartObject();
			WriteType(EventType.RepairHull);
			WriteCommon();
			_writer.WriteInt("i", actionIndex);
			_writer.WriteInt("r", hullRepaired);
			_writer.EndObject();
		}
		
		public void LogShieldRepair(int actionIndex, int shieldsRepaired)
		{
			_writer.StartObject();
			WriteType(EventType.RepairShield);
			WriteCommon();
			_writer.WriteInt("i", actionIndex);
			_writer.WriteInt("r", shieldsRepaired);
			_writer.EndObject();
		}

		public void LogHullRegen(int hullRegenerated)
		{
			_writer.StartObject();
			WriteType(EventType.HullRegen);
			WriteCommon();
			_writer.WriteInt("h", hullRegenerated);
			_writer.EndObject();
		}

		public void LogForceCooldown(int actionIndex)
		{
			_writer.StartObject();
			WriteType(EventType.ForceCooldown);
			WriteCommon();
			_writer.WriteInt("i", actionIndex);
			_writer.EndObject();
		}
		
		public void LogOvercharge(int actionIndex, int secondsToReduce)
		{
			_writer.StartObject();
			WriteType(EventType.Overcharge);
			WriteCommon();
			_writer.WriteInt("i", actionIndex);
			_writer.WriteInt("s", secondsToReduce);
			_writer.EndObject();
		}

		private void WriteType(EventType type)
		{
			// The type is stored as the enum's integer value, so reordering EventType changes the
			// codes written.
			_writer.WriteInt("e", (int)type);
		}

		private void WriteCommon()
		{
			_writer.WriteFloat("t", Time.time - _startTime); // Time (seconds) since simulation start
			_writer.WriteInt("a", _actor);
		}
	}
}
