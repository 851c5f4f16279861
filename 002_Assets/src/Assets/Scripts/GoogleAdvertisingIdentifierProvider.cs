/*
 * Reads the device advertising ID through Android's Java bridge: it takes the current activity
 * from UnityPlayer and asks Google Play services' AdvertisingIdClient for the ID. onComplete runs
 * synchronously, with a null ID when any call throws.
 */
using System;
using UnityEngine;

public class GoogleAdvertisingIdentifierProvider : IAdvertisingIdentifierProvider
{
	private const string ProviderName = "Google";

	public void GetIdentifier(Action<AdvertisingIdentifier> onComplete)
	{
		onComplete(new AdvertisingIdentifier(ProviderName, GetGoogleIdentifier()));
	}

	private static string GetGoogleIdentifier()
	{
		try
		{
			using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (var activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
			using (var client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient"))
			using (var info = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", activity))
			{
				return info.Call<string>("getId");
			}
		}
		catch (Exception e)
		{
			// A failure is logged, not rethrown, so the caller still gets its callback.
			Debug.LogException(e);
			return null;
		}
	}
}
