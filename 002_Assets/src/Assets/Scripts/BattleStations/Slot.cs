/*
 * Reads one battle-station slot's skill from the "skill" field as an enum.
 */
namespace BattleStations
{
	public sealed class Slot : JsonSerializable.ISerializable
	{
		public Skill skill;

		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.SerializeEnum("skill", ref skill);
		}
	}
}
