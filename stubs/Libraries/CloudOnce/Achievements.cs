// Stands in for the CloudOnce library (Trollpants.CloudOnce): Achievements, the class CloudOnce generates from the game's achievement list, and UnifiedAchievement. Not signed in to any service, an unlock answers false.
using System;

namespace Trollpants.CloudOnce
{
	public class UnifiedAchievement
	{
		public UnifiedAchievement(string internalId)
		{
			InternalID = internalId;
		}

		public string InternalID { get; private set; }

		public void Unlock(Action<CloudRequestResult<bool>> onComplete = null)
		{
			if (onComplete != null)
			{
				onComplete(new CloudRequestResult<bool>(false, "Not signed in"));
			}
		}
	}

	public static class Achievements
	{
		public static readonly UnifiedAchievement to_boldly_go = new UnifiedAchievement("to_boldly_go");
		public static readonly UnifiedAchievement logic_under_fire = new UnifiedAchievement("logic_under_fire");
		public static readonly UnifiedAchievement never_forgive_never_forget = new UnifiedAchievement("never_forgive_never_forget");
		public static readonly UnifiedAchievement ethical_alternatives = new UnifiedAchievement("ethical_alternatives");
		public static readonly UnifiedAchievement art_of_war = new UnifiedAchievement("art_of_war");
		public static readonly UnifiedAchievement hostile_takeover = new UnifiedAchievement("hostile_takeover");
		public static readonly UnifiedAchievement when_falcons_clash = new UnifiedAchievement("when_falcons_clash");
		public static readonly UnifiedAchievement killing_syndrome = new UnifiedAchievement("killing_syndrome");
		public static readonly UnifiedAchievement Level_10 = new UnifiedAchievement("Level_10");
		public static readonly UnifiedAchievement Level_30 = new UnifiedAchievement("Level_30");
	}
}
