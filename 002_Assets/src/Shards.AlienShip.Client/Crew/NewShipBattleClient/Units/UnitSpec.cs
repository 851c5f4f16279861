using System;

namespace NewShipBattle
{
	/// <summary>
	/// Specification of a battle unit (ship or station).
	/// </summary>
	[SerializedName( "UnitSpec" )]
	public sealed class UnitSpec : JsonSerializable.ISerializable
	{
		public string model;
		public int maxShields;
		public int maxHull;
		public int seed;

		/// <summary>
		/// Raw (unscaled) stats, before penalties and caps have been applied.
		/// </summary>
		public RawStats stats;

		/// <summary>
		/// Bonuses from effects.  These may result in stats that exceeds normal caps.
		/// </summary>
		public RawStats bonuses;

		/// <summary>
		/// Limited-use abilities a unit can implement.
		/// </summary>
		public UnitAction[] actions;

		public void Serialize( JsonSerializable.IStreamSerializer s )
		{
			s.Serialize( "model", ref model );
			s.Serialize( "max_shields", ref maxShields );
			s.Serialize( "max_hull", ref maxHull );
			s.Serialize( "seed", ref seed );

			s.SerializeInline( "stats", ref stats );
			s.SerializeInline( "bonuses", ref bonuses );

			s.SerializeArray( "actions", ref actions );
		}
	}


	/// <summary>
	/// Three condensed stats
	/// </summary>
	public struct CondensedStats
	{
		public int attack;
		public int evasion;
		public int accuracy;

		public CondensedStats WithBonus( CondensedStatType type, Int32 amount )
		{
			CondensedStats result = this;

			switch ( type )
			{
				case CondensedStatType.Attack: result.attack += amount; break;
				case CondensedStatType.Evasion: result.evasion += amount; break;
				case CondensedStatType.Accuracy: result.accuracy += amount; break;
			}

			return result;
		}

		public void Merge( CondensedStats other )
		{
			attack = Math.Max( attack, other.attack );
			evasion = Math.Max( evasion, other.evasion );
			accuracy = Math.Max( accuracy, other.accuracy );
		}

		public RawStats ToRaw( BattleConfig config )
		{
			return new RawStats
			{
				attack = config.CondensedToRaw( attack ),
				evasion = config.CondensedToRaw( evasion ),
				accuracy = config.CondensedToRaw( accuracy ),
			};
		}
	}


	/// <summary>
	/// Raw (unscaled) battle stats. The server will provide these when given
	/// a unit definition, and will scale and apply caps.
	/// </summary>
	public struct RawStats : JsonSerializable.ISerializable
	{
		public Int32 attack;
		public Single attacksPerSecond;
		public Int32 shieldRegen;
		public Int32 critRate;
		public Int32 critDamage;
		public Int32 accuracy;
		public Int32 evasion;

		public void Serialize( JsonSerializable.IStreamSerializer s )
		{
			s.Serialize( "attack", ref attack );
			s.Serialize( "attacks_per_second", ref attacksPerSecond );
			s.Serialize( "shield_regen", ref shieldRegen );
			s.Serialize( "crit_chance", ref critRate );
			s.Serialize( "crit_bonus", ref critDamage );
			s.Serialize( "accuracy", ref accuracy );
			s.Serialize( "evasion", ref evasion );
		}

		public CondensedStats ToCondensed( BattleConfig config )
		{
			return new CondensedStats
			{
				attack = config.RawToCondensed( attack ),
				evasion = config.RawToCondensed( evasion ),
				accuracy = config.RawToCondensed( accuracy ),
			};
		}

		public static RawStats operator + ( RawStats a, RawStats b )
		{
			return new RawStats
			{
				attack = a.attack + b.attack,
				attacksPerSecond = a.attacksPerSecond + b.attacksPerSecond,
				shieldRegen = a.shieldRegen + b.shieldRegen,
				critRate = a.critRate + b.critRate,
				critDamage = a.critDamage + b.critDamage,
				accuracy = a.accuracy + b.accuracy,
				evasion = a.evasion + b.evasion,
			};
		}

		public static RawStats operator - ( RawStats a, RawStats b )
		{
			return new RawStats
			{
				attack = a.attack - b.attack,
				attacksPerSecond = a.attacksPerSecond - b.attacksPerSecond,
				shieldRegen = a.shieldRegen - b.shieldRegen,
				critRate = a.critRate - b.critRate,
				critDamage = a.critDamage - b.critDamage,
				accuracy = a.accuracy - b.accuracy,
				evasion = a.evasion - b.evasion,
			};
		}
	}


	/// <summary>
	/// Player action abilities, such as shield boost or scanner.
	/// </summary>
	[SerializedName( "UnitAction" )]
	public sealed class UnitAction : JsonSerializable.ISerializable
	{
		public string name;
		public string symbol;
		public float cooldown;
		public float initialCooldown;
		public float duration;

		/// <summary>
		/// What this unit action affects.  We use the condensed stats for balance purposes.
		/// </summary>
		public CondensedStatType bonusType;

		/// <summary>
		/// The amount to increase the action's bonus type by.
		/// </summary>
		public Int32 bonusAmount;

		public ImageRef icon;

		/// <summary>
		/// Non-zero if this action is from a crew member. We don't really care which,
		/// just want to know if it is or not.
		/// </summary>
		public Int32 crewId;

		public bool isCrew { get { return crewId > 0; } }

		public void Serialize( JsonSerializable.IStreamSerializer s )
		{
			s.Serialize( "name", ref name );
			s.Serialize( "symbol", ref symbol );
			s.Serialize( "cooldown", ref cooldown );
			s.Serialize( "initial_cooldown", ref initialCooldown );
			s.Serialize( "duration", ref duration );
			s.SerializeEnum( "bonus_type", ref bonusType );
			s.Serialize( "bonus_amount", ref bonusAmount );
			s.Serialize( "icon", ref icon );
			s.Serialize( "crew", ref crewId );
		}
	}
}
