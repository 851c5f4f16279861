/*
 * Manager holds the player's seasons. Serialize sorts them by start time, reschedules the
 * "seasons_refresh" in-game notification for the current season's end and raises OnChanged. The
 * queries filter that sorted list with predicates, so a single-season query yields the
 * earliest-starting match. When the notification fires, RefreshSeasons asks for fresh season data
 * and, if the activities panel is showing, reopens it on its daily view.
 */
using System;
using System.Collections.Generic;
using TalreRia;
using static ZentaLor.Payments.CommerceService;
using UnityEngine;
using static JsonSerializable;

namespace Game.Season
{
	public class Manager
	{
		#region Datastructures

		public event Action OnChanged;

		public List<Season>			seasons = new List<Season>();
		/// <summary>
		/// Caches keyed by season id holding the last seen unclaimed-rewards and in-progress flags.
		/// OnAfterSeasonsDeserialized uses them to detect changes.
		/// </summary>
		private Dictionary<int, bool> _seasonClaimLookup = new Dictionary<int, bool>();
		private Dictionary<int, bool> _seasonStartedLookup = new Dictionary<int, bool>();
		#endregion

		#region Serialization / Deserialization
		public void Serialize(JsonSerializable.IStreamSerializer s)
		{
			// The sort must come before SetupRefreshNotification, since CurrentSeason takes the
			// first in-progress season in list order.
			if (s.SerializeList("seasons", ref seasons))
			{
				seasons.Sort(Season.SortByStartAt);

				SetupRefreshNotification();

				if (OnChanged != null)
					OnChanged();
			}
		}

		#endregion

		#region API
		
		#region Access Seasons
		/// <summary>
		/// Requires both a season in progress and a character level at or above the unlock level
		/// for "gf_seasons".
		/// </summary>
		public bool IsSeasonEnabled()
		{
			int requiredLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature ("gf_seasons");
			var hasLevelToUse = Account.Instance.character.level >= requiredLevel;
			return CurrentSeason () != null && hasLevelToUse;
		}

		public Season CurrentSeason()
		{
			return SeasonSuchThat(season => season.IsInProgress);
		}

		
		// Defined as complete and acknowledged but not yet concluded.
		// Used for concluding and cleanup.
		public Season SeasonToConclude()
		{
			return SeasonSuchThat(season => !season.IsUnacknowledged && season.IsComplete
			                      && season.IsNotConcluded);
		}
		
		List<Season> SeasonsToConclude()
		{
			return SeasonsSuchThat(season => !season.IsUnacknowledged && season.IsComplete
			                       && season.IsNotConcluded);
		}

		#endregion
		
		
		#region Searching
		
		/// <summary>
		/// With getLatest the last match is returned instead of the first. An empty match list
		/// yields null either way.
		/// </summary>
		Season SeasonSuchThat(Func<Season, bool> predicate, bool getLatest = false)
		{
			List<Season> seasonsThatMeetPredicate = SeasonsSuchThat(predicate);
			int indexToReturn = getLatest 
				? seasonsThatMeetPredicate.Count - 1
					: 0;
			return seasonsThatMeetPredicate.Count == 0 
					? null 
					: seasonsThatMeetPredicate[indexToReturn];
		}
		
		List<Season> SeasonsSuchThat(Func<Season, bool> predicate)
		{
			List<Season> returnList = new List<Season>();
			
			foreach (var season in seasons)
			{
				if (predicate(season))
				{
					returnList.Add(season);
				}
			}

			return returnList;
		}
		// OnChanged action
		void OnAfterSeasonsDeserialized(NetMsg.Response response)
		{
			// Dispatches happen only on a transition. A season seen for the first time dispatches
			// when it already has unclaimed rewards or is already in progress. A known season
			// dispatches only when its cached flag was false and is now true. Each cache is
			// updated after its check.
			if (OnChanged != null)
			{
				OnChanged();
			}
			bool hasStartedCache = false;
			bool hasUnclaimedRewardsCache = false;
			for (int i = 0; i < seasons.Count; ++i)
			{
				var season = seasons[i];

				bool containsSeason = _seasonClaimLookup.TryGetValue(season.id, out hasUnclaimedRewardsCache);
				if (!containsSeason)
				{
					if (season.HasUnclaimedRewards)
						DispatchSeasonClaimNotification(season);
				}
				else
				{
					if (!hasUnclaimedRewardsCache && season.HasUnclaimedRewards)
					{
						DispatchSeasonClaimNotification(season);
					}
				}
				_seasonClaimLookup[season.id] = season.HasUnclaimedRewards;
				
				containsSeason = _seasonStartedLookup.TryGetValue(season.id, out hasStartedCache);
				if (!containsSeason)
				{
					if (season.IsInProgress)
						DispatchSeasonIsInProgressNotification(season);
				}
				else
				{
					if (!hasStartedCache &&  season.IsInProgress)
					{
						DispatchSeasonHasStartedNotification(season);
					}
				}
				_seasonStartedLookup[season.id] = season.IsInProgress;
			}
		}

		static void DispatchSeasonClaimNotification(Season season)
		{
			if (!season.HasUnclaimedRewards)
			{
				return;
			}
		}
		static void DispatchSeasonHasStartedNotification(Season season)
		{
		}
		static void DispatchSeasonIsInProgressNotification(Season season)
		{
		}
		#endregion

		#region Count

		#region Notifications
	    #region NotificationCount
	    /// <summary>
	    /// Counts every completed, acknowledged, unconcluded season. It adds one if the current
	    /// season is unacknowledged and one if it has unclaimed rewards, but only while seasons are
	    /// enabled. For example, two seasons awaiting conclusion plus an unacknowledged current
	    /// season with claimable tiers give 4.
	    /// </summary>
	    public int GetNotificationCount()
	    {
            int result = 0;

	        int cnt = SeasonsToConclude().Count;
	        result += cnt;

	        Season currSeason = CurrentSeason();
	        bool seasonExists = currSeason != null;

	        if (seasonExists && IsSeasonEnabled())
	        {
                if (currSeason.IsUnacknowledged)
	            {
	                ++result;
	            }
	            if (currSeason.HasUnclaimedRewards)
	            {
	                ++result;
	            }
	        }

	        return result;
	    }
	    #endregion

		/// <summary>
		/// Null when no season is in progress, otherwise that season's end time.
		/// </summary>
		public System.Nullable<Timestamp> GetNextSeasonTransitionTime()
		{
			Season currSeason = CurrentSeason();
			return currSeason == null ? null as System.Nullable<Timestamp> : currSeason.endAt;
		}

		void SetupRefreshNotification()
		{
			Notification notification = SingletonMonoBehaviour<Notification, CreateOnRequest>.instance;
			
			// Cancelling first leaves at most one pending refresh, even when no current season
			// exists.
			notification.CancelInGameNotification("seasons_refresh");
			
			var endTimestamp = GetNextSeasonTransitionTime();
			if (endTimestamp == null)
				return;
			// Fires two seconds after the season ends, so a season ending in 100 seconds schedules
			// the refresh for 102 seconds.
			notification.ScheduleInGameNotification("seasons_refresh", string.Empty, TimeSpan.FromSeconds(endTimestamp.Value.SecondsFromNow + 2),
		                                        RefreshSeasons);
		}
		#endregion
		#endregion
		#endregion


		/// <summary>
		/// The parameters match the notification callback signature and are not used. Errors go to
		/// ErrorPanel.DoStandardError.
		/// </summary>
		public void RefreshSeasons( string notificationKey, string message)
		{
			SeasonMessages.Refresh(response =>
			{
				var activitiesPanel = UIMgr.Instance.FindPanel<Activities.ActivitiesPanel>();
				if (activitiesPanel != null  && activitiesPanel.Shown)
				{
					Activities.ActivitiesPanel.OpenTo(Activities.ActivitiesPanel.View.Daily);
				}
			}
            , ErrorPanel.DoStandardError);
		}

		public static bool IsSeasonsFeatureEnabledForYou()
		{
			return false;
		}
	}
}
