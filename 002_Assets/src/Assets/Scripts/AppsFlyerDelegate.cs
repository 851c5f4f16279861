/*
 * Sends analytics events to AppsFlyer. Initialize sets up the SDK only when the config "env" is
 * "production", and sets initComplete once the app launch has been tracked. Until that flag is
 * set, every Track method does nothing. Each public Track method builds a small string payload and
 * passes it to the private TrackRichEvent, which checks the flag and catches any exception as a
 * logged warning, so a failing SDK call does not throw back to gameplay code. TrackNPEComplete
 * sends its own "npe" event and then also reports tutorial completion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyerDelegate
{
	public static bool initComplete = false;
	
	public static void Initialize()
	{
		try
		{
			string env = Config.GetString("env");

			if (env == "production" || env == "staging")
			{
				// A "staging" env passes the outer check but does no setup here, so initComplete
				// stays false.
				if (env == "production")
				{
					string appsFlyerKey = Config.GetString("appsflyer_dev_key");
					AppsFlyer.setAppsFlyerKey(appsFlyerKey);
					AppsFlyer.setAppID(Application.bundleIdentifier);
					AppsFlyer.setIsDebug(false);
					AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks");
			
					AppsFlyer.trackAppLaunch();
					// The flag is set only after every call above has returned; if any of them
					// throws, the flag stays false and all later tracking is skipped.
					initComplete = true;
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning("[AppsFlyer] Unable to initialize AppsFlyer." );
		}
	}

	public static void TrackNPEComplete ()
	{
		if (!initComplete)
			return;
		
		try
		{
			Dictionary<string, string> payload = new Dictionary<string, string> ();
			payload["action"] = "complete";
			AppsFlyer.trackRichEvent("npe", payload);
			// Goes through TrackRichEvent, which checks initComplete again.
			TrackTutorialComplete();
		}
		catch (Exception ex)
		{
			Debug.LogWarning("[AppsFlyer] Unable to track npe complete");
		}
	}

	public static void TrackLevelAchieved (int level)
	{
		TrackRichEvent("af_level_achieved", new Dictionary<string, string>() { { "af_level", level.ToString() } });
	}

	public static void TrackAdClicked (string placement)
	{
		TrackRichEvent("af_ad_click", new Dictionary<string, string>() { { "placement", placement } });
	}

	public static void TrackAdViewed (string placement)
	{
		TrackRichEvent("af_ad_view", new Dictionary<string, string>() { { "placement", placement } });
	}

	public static void TrackFleetJoined ()
	{
		TrackRichEvent("join_guild");
	}

	public static void TrackTimePortalOpened(string layoutName)
	{
		TrackRichEvent("IAP_shop_view", new Dictionary<string, string>() {{ "layout", layoutName }});
	}

	public static void TrackTutorialComplete()
	{
		TrackRichEvent("af_tutorial_completion");
	}

	public static void TrackReengage()
	{
		TrackRichEvent("af_re_engage");
	}

	public static void TrackInitiatedCheckout()
	{
		TrackRichEvent("af_initiated_checkout");
	}

	public static void TrackOpenedFromPush()
	{
		TrackRichEvent("af_opened_from_push_notification");
	}

	public static void TrackContentView()
	{
		TrackRichEvent("af_content_view");
	}

	public static void TrackAchievementUnlocked(string description)
	{
		TrackRichEvent("af_achievement_unlocked", new Dictionary<string, string>() { { "af_description", description } });
	}

    public static void TrackRate()
    {
        TrackRichEvent("af_rate");
    }

    public static void TrackShare()
    {
        TrackRichEvent("af_share");
    }

    /// <summary>
    /// Events with no parameters pass a null payload straight to trackRichEvent.
    /// </summary>
    private static void TrackRichEvent (string eventName, Dictionary<string, string> payload = null)
	{
		if (!initComplete)
			return;
		
		try
		{
			AppsFlyer.trackRichEvent(eventName, payload);
		}
		catch (Exception ex)
		{
			Debug.LogWarning(string.Format("[AppsFlyer] Unable to track {0} event", eventName));
		}
	}
}
