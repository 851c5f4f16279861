/*
 * Keeps two counts that every watcher shares: claimable daily activities and the season manager's
 * notification count. Setup adds a watcher, hooks events on the current character, its season
 * manager, the entitlements and the once-a-second tick, and reports the counts at once. Each of
 * those events calls UpdateCounts, which recounts and tells watchers only when a count changed.
 * Teardown unhooks everything once the last watcher leaves.
 */
using System;
using TalreRia;

namespace Game
{
	// The count on the HUD's activities button: daily activities ready to claim and season notices.
	public static class ActivitiesBadger
	{
		static event Action sCountsChanged;
		static Character sCharacter;
		static Season.Manager sSeasons;
		static Entitlements.EntitlementInfo sEntitlements;
		static int sDailyCount;
		static int sSeasonCount;

		public static int TotalCount
		{
			get { return sDailyCount + sSeasonCount; }
		}

		public static int DailyCount
		{
			get { return sDailyCount; }
		}

		public static int SeasonCount
		{
			get { return sSeasonCount; }
		}

		public static void Setup(Action onCountsChanged)
		{
			// Removing the handler first keeps it from being added twice when Setup is called
			// again for the same handler.
			sCountsChanged -= onCountsChanged;
			sCountsChanged += onCountsChanged;
			GameDataUpdates.Watch();
			Watch();
			// a new watcher is told the counts at once, changed or not (after a restart they can be the same)
			Count();
			sCountsChanged();
		}

		public static void Teardown(Action onCountsChanged)
		{
			sCountsChanged -= onCountsChanged;
			if (sCountsChanged == null)
			{
				Unwatch();
			}
		}

		public static void UpdateCounts()
		{
			if (Count() && sCountsChanged != null)
			{
				sCountsChanged();
			}
		}

		static bool Count()
		{
			Character character = Account.Instance.character;
			// When Account holds a different character, the hooks move to it, but only while
			// someone is watching. Unwatch clears sCharacter first, because Watch returns at once
			// while it is still set.
			if (character != sCharacter && sCountsChanged != null)
			{
				Unwatch();
				Watch();
			}

			int daily = 0;
			foreach (DailyActivity activity in character.dailyActivities)
			{
				// Null entries are skipped. An activity counts only if it is daily, showable and
				// claimable.
				if (activity != null && activity.IsDaily() && activity.Showable() && activity.Claimable())
				{
					daily++;
				}
			}
			int seasons = character.seasonManager.GetNotificationCount();

			// The counts are stored even when they are unchanged; only the return value decides
			// whether watchers hear of it.
			bool changed = daily != sDailyCount || seasons != sSeasonCount;
			sDailyCount = daily;
			sSeasonCount = seasons;
			return changed;
		}

		static void Watch()
		{
			if (sCharacter != null)
			{
				return;
			}
			sCharacter = Account.Instance.character;
			sSeasons = sCharacter.seasonManager;
			sEntitlements = Account.Instance.entitlements;
			sCharacter.DailyActivitiesChanged += UpdateCounts;
			sCharacter.DailyActivitiesRefreshed += UpdateCounts;
			sCharacter.DailyRewardsStateChanged += UpdateCounts;
			sCharacter.LevelChanged += UpdateCounts;
			sSeasons.OnChanged += UpdateCounts;
			sEntitlements.OnEntitlementsUpdated += UpdateCounts;
			// a claim can become possible as time passes (daily rewards, boost windows)
			Notification.instance.EverySecond += UpdateCounts;
		}

		static void Unwatch()
		{
			if (sCharacter == null)
			{
				return;
			}
			sCharacter.DailyActivitiesChanged -= UpdateCounts;
			sCharacter.DailyActivitiesRefreshed -= UpdateCounts;
			sCharacter.DailyRewardsStateChanged -= UpdateCounts;
			sCharacter.LevelChanged -= UpdateCounts;
			sSeasons.OnChanged -= UpdateCounts;
			sEntitlements.OnEntitlementsUpdated -= UpdateCounts;
			// Notification.instance is touched only when Notification.exists reports that it is
			// there.
			if (Notification.exists)
			{
				Notification.instance.EverySecond -= UpdateCounts;
			}
			sCharacter = null;
			sSeasons = null;
			sEntitlements = null;
		}
	}
}
