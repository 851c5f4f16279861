/*
 * Holds an opponent's identity, display images and battle stats as read from JSON, and exposes
 * them through IStatBase. Serialize maps each field to a snake_case key. CondensedWithBonus takes
 * accuracy, attack or evasion, converts it through the server-supplied ship config and adds the
 * bonus. GetCondensed is private here, so outside code can reach the condensed stats only through
 * the bonus form.
 */
using static JsonSerializable;


namespace ShipBattle
{
	public class OpponentInfo : IStatBase, ISerializable
	{
		public ImageRef shipIcon;
		public string name;
		public string shipName;
		public int shipLevel;
		public int rarity;
		public ImageRef icon;
		public int shields;
		public int hull;
		
		public int evasion;
		public int attack;
		public int accuracy;
		public int critChance;
		public int critBonus;
		public float attacksPerSecond;
		public int shieldRegen;
		
		public UnitAction[] actions;
		
		public virtual void Serialize(IStreamSerializer s)
		{
			s.Serialize("ship_icon", ref shipIcon);
			s.Serialize("ship_name", ref shipName);			
			s.Serialize("ship_level", ref shipLevel);
			s.Serialize("rarity", ref rarity);
			s.Serialize("name", ref name);
			s.Serialize("icon", ref icon);
			s.Serialize("shields", ref shields);
			s.Serialize("hull", ref hull);
			
			s.Serialize("evasion", ref evasion);
			s.Serialize("attack", ref attack);
			s.Serialize("accuracy", ref accuracy);
			s.Serialize("crit_chance", ref critChance);
			s.Serialize("crit_bonus", ref critBonus);
			s.Serialize("shield_regen", ref shieldRegen);
			s.Serialize("attacks_per_second", ref attacksPerSecond);
			
			s.SerializeArray("actions", ref actions);
		}
		
		
		///////////////////////////////////////////////////////////////////////////////
		// ShipBattle.IStatBase
		///////////////////////////////////////////////////////////////////////////////
		
		private int GetCondensed(CondensedStatType type)
		{
			// Other stat types condense a raw value of 0.
			int rawStat = 0;
			switch(type)
			{
			case CondensedStatType.Accuracy:
				rawStat = accuracy;
				break;
			case CondensedStatType.Attack:
				rawStat = attack;
				break;
			case CondensedStatType.Evasion:
				rawStat = evasion;
				break;
			}
			
			return ConfigFromServer.Instance.ship.RawToCondensed(rawStat);
		}
		
		public int CondensedWithBonus(CondensedStatType type, int bonus)
		{
			// The bonus is added in condensed units, after conversion.
			return bonus + GetCondensed(type);
		}
	}
}
