/*
 * Holds movement settings: a chain of gears that gives a speed for each tick of acceleration, and
 * a random destination picker within a fixed rectangle.
 */
using System;

namespace Royale
{
	[Serializable]
	public class Movement
	{
		// One stage of acceleration: the speed goes on from the previous gear's end rate to endRate over ticks.
		[Serializable]
		public class Gear
		{
			public int ticks;
			public int endRate;
		}

		public const int RandomRangeX = 8;
		public const int RandomRangeY = 5;

		public MoveType type;
		public Gear[] gears = new Gear[0];
		[NonSerialized]
		public int bonusSpeed;

		public int Speed(int accelerationTicks)
		{
			if (gears == null || gears.Length == 0)
			{
				return 0;
			}
			int start = 0;
			int ticks = accelerationTicks;
			int speed = gears[gears.Length - 1].endRate;
			for (int i = 0; i < gears.Length; i++)
			{
				Gear gear = gears[i];
				if (ticks < gear.ticks)
				{
					// Speed is linear inside a gear and computed in long: gears of (10 ticks to
					// 100) and (20 to 300) give 50 at tick 5, 200 at tick 20 and 300 from tick 30
					// on. A 0-tick gear is skipped, so there is no division by zero.
					speed = start + (int)((long)(gear.endRate - start) * ticks / gear.ticks);
					break;
				}
				ticks -= gear.ticks;
				start = gear.endRate;
			}
			return Math.Max(speed + bonusSpeed, 0);
		}

		public static MapVector RandomDestination(Movement movement, int randomX, int randomY)
		{
			int spanX = RandomRangeX * MapVector.gridDiv;
			int spanY = RandomRangeY * MapVector.gridDiv;
			// The uint casts keep negative inputs from giving negative remainders. Results span -8
			// to 8 and -5 to 5 world units inclusive, in grid units.
			return new MapVector(-spanX + (int)((uint)randomX % (uint)(2 * spanX + 1)), -spanY + (int)((uint)randomY % (uint)(2 * spanY + 1)));
		}
	}
}
