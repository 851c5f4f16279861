/*
 * Holds four integer ship-combat bonuses. They are copied with the copy constructor and read and
 * written through IStreamSerializer under snake_case keys.
 */
using static JsonSerializable;

public class CrewShipBonus : ISerializable {
	public int accuracy;
	public int evasion;
	public int critChance;
	public int critBonus;
	
	public CrewShipBonus() {}
	public CrewShipBonus(CrewShipBonus otherBonus) {
		accuracy = otherBonus.accuracy;
		evasion = otherBonus.evasion;
		critChance = otherBonus.critChance;
		critBonus = otherBonus.critBonus;
	}
	
	public void Serialize(IStreamSerializer s) {
		s.Serialize("accuracy", ref accuracy);
		s.Serialize("evasion", ref evasion);
		s.Serialize("crit_chance", ref critChance);
		s.Serialize("crit_bonus", ref critBonus);
	}
	
	public bool HasBonus() {
		// Counts only positive values, while ToString lists every nonzero value, including
		// negative ones.
		return accuracy > 0 || evasion > 0 || critChance > 0 || critBonus > 0;
	}
	
	//for just debugging
	public override string ToString() {
		// Example: accuracy 5 and critBonus 2 give " accuracy: 5, critBonus: 2", with a leading
		// space.
		int bonusCount = 0;
		System.Text.StringBuilder builder = new System.Text.StringBuilder();
		
		if (accuracy != 0) {
			builder.Append(bonusCount > 0 ? ", " : " ");
			builder.Append("accuracy: " + accuracy.ToString());
			bonusCount += 1;
		}
		if (evasion != 0) {
			builder.Append(bonusCount > 0 ? ", " : " ");
			builder.Append("evasion: " + evasion.ToString());
			bonusCount += 1;
		}
		if (critChance != 0) {
			builder.Append(bonusCount > 0 ? ", " : " ");
			builder.Append("critChance: " + critChance.ToString());
			bonusCount += 1;
		}
		if (critBonus != 0) {
			builder.Append(bonusCount > 0 ? ", " : " ");
			builder.Append("critBonus: " + critBonus.ToString());
			bonusCount += 1;
		}
		return builder.ToString();
	}
	
}
