/*
 * Describes a drawback of a unit action as a penalty type and amount; Invalid flags a type at or
 * beyond COUNT.
 */
using static JsonSerializable;
namespace ShipBattle
{
	public sealed class Penalty : JsonSerializable.ISerializable
	{
		public PenaltyType type;
		public int amount;
		public bool Invalid
		{
			get
			{
				return this.type >= PenaltyType.COUNT;
			}
		}
		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			s.SerializeEnum<PenaltyType>("type", ref this.type);
			s.Serialize("amount", ref this.amount);
		}
	}
}
