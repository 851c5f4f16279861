namespace ShipBattle.Log
{
	// The battle's random numbers: the server replays the log with the same generator and seed.
	public sealed class XorShift32
	{
		private const uint ZERO_SEED_REPLACEMENT = 2463534242u;
		private uint _state;

		public XorShift32(uint seed)
		{
			_state = seed != 0 ? seed : ZERO_SEED_REPLACEMENT;
		}

		public uint Generate()
		{
			uint x = _state;
			x ^= x << 13;
			x ^= x >> 17;
			x ^= x << 5;
			_state = x;
			return x;
		}

		public uint GenerateUpTo(uint max)
		{
			if (max == 0)
			{
				return 0;
			}
			return Generate() % max;
		}
	}
}
