/*
 * Whether a Royale unit is a ship or a structure.
 */
namespace Royale
{
	public enum ShipType
	{
		Ship,
		Structure
	}
}
