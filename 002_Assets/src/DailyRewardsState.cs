/*
 * Holds the daily login reward track read from JSON: a countdown to the next claim, the index of
 * the next day to claim, and per-day reward previews. When a read changes the countdown, the
 * "daily reward available" notifications are rescheduled. The query methods call HasNextReward
 * before they index rewardDays with nextRewardDayIndex.
 */
using System;
using System.Collections.Generic;

public class DailyRewardsState : JsonSerializable.ISerializable {
    public Timestamp timeUntilNextReward;
    public int nextRewardDayIndex;
    public DailyRewardsState.RewardDay[] rewardDays;
    public int seasonPointsPerDay;

    public DailyRewardsState() { }

    public void Serialize(JsonSerializable.IStreamSerializer s) {
        // Only the countdown feeds changed, so a new day index or new reward lists alone never
        // reschedule notifications.
        bool changed = false;

        changed |= s.SerializeTimestamp("seconds_until_next_reward", ref timeUntilNextReward);
        s.Serialize("today_reward_day_index", ref nextRewardDayIndex);
        s.SerializeArray("reward_days", ref rewardDays);
        s.Serialize("season_points_per_day", ref seasonPointsPerDay);

        if (changed) {
            UpdateNotifications();
        }
    }

    public Reward RewardForToday() {
        if (HasNextReward()) {
            return rewardDays[nextRewardDayIndex].rewardPreviews[0];
        }
        return null;
    }

    public Reward SeasonPointsRewardForToday() {
        if (HasNextReward()) {
            // A day with a single preview has no season points entry; with two or more previews,
            // the second one is returned.
            bool hasExtraReward = rewardDays[nextRewardDayIndex].rewardPreviews.Count > 1;
            return hasExtraReward ? rewardDays[nextRewardDayIndex].rewardPreviews[1] : null;
        }

        return null;
    }

    public bool HasNextReward() {
        // True while the index is still inside the track: with 7 days, index 6 can still be
        // claimed and index 7 means the track is used up.
        return rewardDays.Length > nextRewardDayIndex;
    }

    public bool CanClaimRewardForToday() {
        return timeUntilNextReward.IsComplete;
    }

    public void UpdateNotifications() {
        // Both pending notifications are cancelled first, so a new countdown replaces the old
        // schedule; when the countdown has already run out, nothing new is scheduled.
        TalreRia.Notification.RemoveScheduledLocalNotification("STT.DAILY.AVAIL");
        SingletonMonoBehaviour<TalreRia.Notification, CreateOnRequest>.instance.CancelInGameNotification("STT.DAILY.AVAIL");
        if (timeUntilNextReward.SecondsFromNow > 0f) {
            TimeSpan span = TimeSpan.FromSeconds(timeUntilNextReward.SecondsFromNow);
            TalreRia.NotificationDef.TryNotify("daily_avail_1", span);
            // This second notification also passes a callback that shows an in-game popup titled
            // with the delivered message.
            TalreRia.NotificationDef.TryNotify("daily_avail_2", span, null, (string key, string message) => { NotificationPopupPanel.Build().Title(message).Show(); });
        }
    }

    public class RewardDay : JsonSerializable.ISerializable {
        public string symbol;
        public int id;
        public int doubleAtVip;
        public List<Reward> rewardPreviews;

        public RewardDay() { }

        public void Serialize(JsonSerializable.IStreamSerializer s) {
            s.Serialize("id", ref id);
            s.Serialize("symbol", ref symbol);
            s.Serialize("double_at_vip", ref doubleAtVip);
            s.SerializeList("rewards", ref rewardPreviews);
        }
    }
}
