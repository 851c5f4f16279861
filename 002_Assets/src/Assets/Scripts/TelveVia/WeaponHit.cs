/*
 * Plain record of one weapon hit: shield and hull damage, critical bonus, deadline and processed
 * flag.
 */
namespace TelveVia
{
	public class WeaponHit
	{
		public int id;
		public int shieldDamage;
		public int hullDamage;
		public bool critical;
		public int critBonus;
		public bool useSuper;
		public float deadline;
		public bool processed;
	}
}
