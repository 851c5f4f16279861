using System;
using TalreRia;

// Keeps the day's activities current while the game runs: when the daily reset comes, they are read again from the server.
public static class GameDataUpdates
{
	const string kDailyActivitiesKey = "GAME_DATA_UPDATES.DAILY_ACTIVITIES";

	static Character sCharacter;

	public static void Watch()
	{
		Character character = Account.Instance.character;
		if (character == sCharacter)
		{
			return;
		}
		Reset();
		sCharacter = character;
		sCharacter.DailyActivitiesChanged += ScheduleDailyActivities;
		ScheduleDailyActivities();
	}

	public static void Reset()
	{
		if (sCharacter != null)
		{
			sCharacter.DailyActivitiesChanged -= ScheduleDailyActivities;
			sCharacter = null;
		}
		if (Notification.exists)
		{
			Notification.instance.CancelInGameNotification(kDailyActivitiesKey);
		}
	}

	// only a reset still ahead is waited for, so a server that has not moved it on is not asked again and again
	static void ScheduleDailyActivities()
	{
		Timestamp reset = sCharacter.nextDailyActivityReset;
		if (!reset.IsIncomplete)
		{
			return;
		}
		Notification.instance.ScheduleInGameNotification(kDailyActivitiesKey, string.Empty, TimeSpan.FromSeconds(reset.SecondsFromNow + 1f), RefreshDailyActivities);
	}

	static void RefreshDailyActivities(string key, string message)
	{
		if (sCharacter == null || sCharacter != Account.Instance.character)
		{
			return;
		}
		DailyActivityMessages.Refresh(response => ScheduleDailyActivities(), response => { });
	}
}
