/*
 * A fixed set of named video ad campaigns, each with a cooldown timer. The server's rate for a
 * campaign gives its offer chance and the minutes to wait after StartTimer. The wait is tracked
 * against realtimeSinceStartup and is also scheduled as an in-game notification, whose callback
 * ends the wait and raises TimerReset.
 */
using System;
using System.Text;
using TalreRia;
using UnityEngine;

public class VideoAds
{
	public static readonly VideoAds stt_rewarded_chroniton_boost = new VideoAds("stt_rewarded_chroniton_boost");
	public static readonly VideoAds stt_rewarded_double_rewards = new VideoAds("stt_rewarded_double_rewards");
	public static readonly VideoAds stt_rewarded_dabo = new VideoAds("stt_rewarded_dabo");
	public static readonly VideoAds stt_rewarded_scan = new VideoAds("stt_rewarded_scan");
	public static readonly VideoAds stt_rewarded_warp = new VideoAds("stt_rewarded_warp");
	public static readonly VideoAds stt_cadet_warp = new VideoAds("stt_cadet_warp");
	public static readonly VideoAds stt_rewarded_shuttle = new VideoAds("stt_rewarded_shuttle");

	/// <summary>
	/// A new campaign field must be added here too, or its timer is never cleared and it is missing
	/// from the diagnostic.
	/// </summary>
	private static readonly VideoAds[] sAll =
	{
		stt_rewarded_chroniton_boost,
		stt_rewarded_double_rewards,
		stt_rewarded_dabo,
		stt_rewarded_scan,
		stt_rewarded_warp,
		stt_cadet_warp,
		stt_rewarded_shuttle
	};

	private static readonly VideoAdProvider sProvider = new VideoAdProvider();

	private readonly string _name;
	/// <summary>
	/// Real time at which the wait ends; 0 means no wait, so IsTimerRunning is false.
	/// </summary>
	private float _availableAt;

	public event Action<VideoAds> TimerReset;

	private VideoAds(string name)
	{
		_name = name;
	}

	public static VideoAdProvider AdProvider
	{
		get { return sProvider; }
	}

	public string Name
	{
		get { return _name; }
	}

	public bool IsTimerRunning
	{
		get { return Time.realtimeSinceStartup < _availableAt; }
	}

	// The server names each campaign's limit: the chance that an offer is made, and the wait after one. A campaign it does not name is not offered.
	private PlayerEnvironment.VideoAdRate Rate
	{
		get
		{
			PlayerEnvironment.VideoAdRate rate;
			// Null when the account is not yet loaded or the server names no limit for this
			// campaign.
			if (Account.Loaded && Account.Instance.environment.videoAdCampaignLimit.TryGetValue(_name, out rate))
			{
				return rate;
			}
			return null;
		}
	}

	public float Chance
	{
		get
		{
			var rate = Rate;
			return rate == null ? 0f : rate.chance;
		}
	}

	private string TimerKey
	{
		get { return "video_ad_timer." + _name; }
	}

	public void StartTimer()
	{
		var rate = Rate;
		// Example: a period of 30 minutes gives 1800 seconds; a missing rate, or a period of zero
		// or less, starts no timer.
		float seconds = rate == null ? 0f : rate.period_minutes * 60f;
		if (seconds <= 0f)
		{
			return;
		}
		_availableAt = Time.realtimeSinceStartup + seconds;
		Notification.instance.ScheduleInGameNotification(TimerKey, string.Empty, TimeSpan.FromSeconds(seconds), (key, message) => ResetTimer());
	}

	private void ResetTimer()
	{
		_availableAt = 0f;
		if (TimerReset != null)
		{
			TimerReset(this);
		}
	}

	public static void ClearAllTimers()
	{
		foreach (var channel in sAll)
		{
			if (Notification.exists)
			{
				Notification.instance.CancelInGameNotification(channel.TimerKey);
			}
			// TimerReset is raised for every campaign, even one whose timer was not running.
			channel.ResetTimer();
		}
	}

	public static string RunDiagnostic()
	{
		var report = new StringBuilder();
		report.AppendLine("Provider ready: " + sProvider.IsReady);
		foreach (var channel in sAll)
		{
			var rate = channel.Rate;
			report.AppendFormat("{0}: chance {1}, period {2} min, wait {3:0}s, active {4}",
				channel._name,
				rate == null ? "(not offered)" : rate.chance.ToString(),
				rate == null ? 0 : rate.period_minutes,
				Mathf.Max(0f, channel._availableAt - Time.realtimeSinceStartup),
				JalvoLio.Ads.AdContext.Default.IsActive(channel));
			report.AppendLine();
		}
		return report.ToString();
	}
}
