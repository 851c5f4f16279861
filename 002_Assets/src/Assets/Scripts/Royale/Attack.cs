/*
 * Holds one attack's numbers and flags as plain Unity-serializable data, with no behaviour.
 */
using System;

namespace Royale
{
	[Serializable]
	public class Attack
	{
		public DamageType type;
		public int attackPower;
		public int attackRange;
		public int attackDelay;
		public int aoeRadius;
		public bool damageStructures;
		public bool friendlyFire;
	}
}
