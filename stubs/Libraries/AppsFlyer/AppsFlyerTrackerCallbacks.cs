// Stands in for the AppsFlyer Unity SDK: AppsFlyerTrackerCallbacks, the object the SDK's native side calls back with the install's conversion data. No AppsFlyer service is on this machine, so nothing calls it.
using System;
using UnityEngine;

public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
	public event Action<string> OnReceivedConversionData;

	public void didReceiveConversionData(string conversionData)
	{
		if (OnReceivedConversionData != null)
		{
			OnReceivedConversionData(conversionData);
		}
	}
}
