/*
 * Three fleet types, RESTRICTED, OPEN and CLOSED, in that order.
 */
namespace Fleet
{
	public enum FleetType
	{
		RESTRICTED,
		OPEN,
		CLOSED
	}
}
