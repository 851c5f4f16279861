/*
 * Battle unit data and two stat forms. UnitSpec serializes the model, current and maximum shields
 * and hull, seed, icon, raw stats, bonuses and actions. CondensedStats holds three stats, attack,
 * evasion and accuracy. It supports lookup by type, penalties clamped at zero, bonus copies,
 * field-wise max merging and conversion to RawStats. RawStats has ten fields with field-wise
 * addition and subtraction. It converts its three shared stats to condensed form through
 * BattleConfig.
 */
using System;

namespace ShipBattle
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
		public int shields;
		public int hull;
		public ImageRef icon;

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
			s.Serialize( "shields", ref shields );
			s.Serialize( "hull", ref hull );
			s.Serialize( "icon", ref icon );

			// stats and bonuses use SerializeInline, unlike the nested objects above.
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

		/// <summary>
		/// A type outside the three handled cases returns 0.
		/// </summary>
		public int Get( CondensedStatType type )
		{
			switch ( type )
			{
				case CondensedStatType.Attack: return attack;
				case CondensedStatType.Evasion: return evasion;
				case CondensedStatType.Accuracy: return accuracy;
			}

			return 0;
		}

		public void AddPenalty( CondensedStatType type, Int32 amount )
		{
			switch ( type )
			{
				// The result is clamped at zero: attack 5 with penalty 8 becomes 0, not -3.
				case CondensedStatType.Attack: attack = Math.Max( 0, attack - amount ); break;
				case CondensedStatType.Evasion: evasion = Math.Max( 0, evasion - amount ); break;
				case CondensedStatType.Accuracy: accuracy = Math.Max( 0, accuracy - amount ); break;
			}
		}

		/// <summary>
		/// Equal only when all three fields match.
		/// </summary>
		public static bool operator == ( CondensedStats a, CondensedStats b )
		{
			return a.attack == b.attack && a.evasion == b.evasion && a.accuracy == b.accuracy;
		}

		public static bool operator != ( CondensedStats a, CondensedStats b )
		{
			return !( a == b );
		}

		/// <summary>
		/// Works on a copy of this struct, so the original is unchanged. There is no clamp: attack
		/// 4 with bonus -6 gives -2.
		/// </summary>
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

		/// <summary>
		/// Keeps the larger value per field: (3,7,2) merged with (5,1,2) becomes (5,7,2).
		/// </summary>
		public void Merge( CondensedStats other )
		{
			attack = Math.Max( attack, other.attack );
			evasion = Math.Max( evasion, other.evasion );
			accuracy = Math.Max( accuracy, other.accuracy );
		}

		/// <summary>
		/// Only attack, evasion and accuracy are converted; the other seven RawStats fields stay
		/// zero.
		/// </summary>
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
		public Int32 reduceDamage;
		public Int32 reflectDamage;
		public Int32 boardingBonus;

		/// <summary>
		/// As with CondensedStats, any other type yields 0.
		/// </summary>
		public Int32 Get( CondensedStatType type )
		{
			switch ( type )
			{
				case CondensedStatType.Attack: return attack;
				case CondensedStatType.Evasion: return evasion;
				case CondensedStatType.Accuracy: return accuracy;
			}

			return 0;
		}

		/// <summary>
		/// Only seven fields are read or written; reduceDamage, reflectDamage and boardingBonus
		/// keep their current values. critRate maps to the key crit_chance and critDamage to
		/// crit_bonus.
		/// </summary>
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

		/// <summary>
		/// Converts just the three stats shared with CondensedStats.
		/// </summary>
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
				reduceDamage = a.reduceDamage + b.reduceDamage,
				reflectDamage = a.reflectDamage + b.reflectDamage,
				boardingBonus = a.boardingBonus + b.boardingBonus,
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
				reduceDamage = a.reduceDamage - b.reduceDamage,
				reflectDamage = a.reflectDamage - b.reflectDamage,
				boardingBonus = a.boardingBonus - b.boardingBonus,
			};
		}
	}
}
