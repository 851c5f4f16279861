/*
 * Bit flags, each a power of two, so statuses combine with bitwise OR.
 */
using System;

namespace ShipBattle
{
	[Flags]
	public enum UnitStatus
	{
		None = 0,
		Position = 1,
		Cloak = 2,
		Boarding = 4,
		BoardingBlocked = 8,
		ShieldsDisruptor = 16
	}
}
