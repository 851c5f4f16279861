/*
 * Describes an extra effect of a unit action: a type and amount applied under a unit status
 * condition. Invalid flags an out-of-range type or unknown condition, and UnitAction then drops
 * the ability.
 */
using static JsonSerializable;
namespace ShipBattle
{
	public sealed class Ability : JsonSerializable.ISerializable
	{
		public UnitStatus condition;
		public AbilityType type;
		public int amount;
		public bool Invalid
		{
			get
			{
				return this.type >= AbilityType.COUNT || UnitStatusUtil.IsUnknown(this.condition);
			}
		}
		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.SerializeEnum<UnitStatus>("condition", ref this.condition);
			s.SerializeEnum<AbilityType>("type", ref this.type);
			s.Serialize("amount", ref this.amount);
		}
	}
}
