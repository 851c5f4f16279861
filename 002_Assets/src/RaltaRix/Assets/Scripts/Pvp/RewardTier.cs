/*
 * Pairs a reward list with a percentage and converts that percentage into a rank within a total.
 */
using static JsonSerializable;

namespace Pvp
{
	public sealed class RewardTier : ISerializable
	{
		public int percentage;
		public Reward[] rewards;

		public int PredictedRank(int total)
		{
			// Integer division truncates, so 25 percent of 10 gives rank 2.
			return (percentage * total) / 100;
		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("percentage", ref percentage);
			s.SerializeArray("rewards", ref rewards);
		}
	}
}
