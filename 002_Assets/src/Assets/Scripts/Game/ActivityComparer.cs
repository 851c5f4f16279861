using System.Collections.Generic;

namespace Game
{
	// Monthly cards first, then the daily meta activity, then what can be claimed now, then by weight; claimed ones last.
	public class ActivityComparer : IComparer<DailyActivity>
	{
		public int Compare(DailyActivity a, DailyActivity b)
		{
			int rankA = Rank(a);
			int rankB = Rank(b);
			if (rankA != rankB)
			{
				return rankA > rankB ? -1 : 1;
			}
			if (a.weight != b.weight)
			{
				return a.weight > b.weight ? -1 : 1;
			}
			return a.id.CompareTo(b.id);
		}

		static int Rank(DailyActivity activity)
		{
			if (activity.IsMonthly)
			{
				return int.MaxValue;
			}
			if (activity.IsDailyMeta())
			{
				return int.MaxValue - 1;
			}
			if (activity.IsDailyReward)
			{
				return activity.Claimable() ? int.MaxValue - 2 : int.MinValue;
			}
			if (activity.IsEnergyBoostWindow)
			{
				return int.MaxValue - 3;
			}
			if (activity.Claimable())
			{
				return int.MaxValue - 4;
			}
			if (activity.AllRewardsClaimed())
			{
				return int.MinValue + 1;
			}
			return activity.weight;
		}
	}
}
