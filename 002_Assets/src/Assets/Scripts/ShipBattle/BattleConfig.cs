/*
 * Holds tunable battle numbers with defaults and serializes them under snake_case keys. It also
 * converts raw stats to and from condensed points, and clamps crit rate into 0 to maxCritChance.
 * Both conversions return 0 when the base or growth setting is unusable.
 */
using System;
using UnityEngine;

namespace ShipBattle
{
	public class BattleConfig : JsonSerializable.ISerializable
	{
		public int boardingDamage = 10;
		public int positionBonus = 1000;
		public float sigmoidSteepness = 4f;
		public float sigmoidMidpoint = 0.75f;
		public float condensedBase = 100f;
		public float condensedGrowth = 1.1f;
		public int maxCritChance = 10000;

		// Condensed stats are logarithmic: each condensed point multiplies the raw stat by condensedGrowth.
		public int RawToCondensed(int raw)
		{
			// Zero or negative raw has no logarithm, and a growth of 1 or less would make the
			// divisor zero or negative.
			if (raw <= 0 || condensedBase <= 0f || condensedGrowth <= 1f)
			{
				return 0;
			}
			// With the defaults (base 100, growth 1.1), raw 121 gives log(1.21)/log(1.1) = 2 and
			// raw 100 gives 0, while raw 50 gives a negative value that the Max clamps to 0.
			double condensed = Math.Log(raw / (double)condensedBase) / Math.Log(condensedGrowth);
			return Math.Max(0, (int)Math.Round(condensed, MidpointRounding.AwayFromZero));
		}

		public int CondensedToRaw(int condensed)
		{
			if (condensedBase <= 0f || condensedGrowth <= 1f)
			{
				return 0;
			}
			// The inverse of RawToCondensed: condensed 2 gives 100 × 1.1² = 121, and condensed −1
			// gives 91.
			return (int)Math.Round(condensedBase * Math.Pow(condensedGrowth, condensed), MidpointRounding.AwayFromZero);
		}

		public int ComputeCritChance(int critRate)
		{
			return Mathf.Clamp(critRate, 0, maxCritChance);
		}

		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.Serialize("boarding_damage", ref boardingDamage);
			s.Serialize("position_bonus", ref positionBonus);
			s.Serialize("sigmoid_steepness", ref sigmoidSteepness);
			s.Serialize("sigmoid_midpoint", ref sigmoidMidpoint);
			s.Serialize("condensed_base", ref condensedBase);
			s.Serialize("condensed_growth", ref condensedGrowth);
			s.Serialize("max_crit_chance", ref maxCritChance);
		}
	}
}
