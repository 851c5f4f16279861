// Stands in for the AppsFlyer Unity SDK: AppsFlyerTrackerCallbacks, the object the SDK's native side calls back with the install's conversion data. No AppsFlyer service is on this machine: as the SDK does on an install's first launch, the conversion data of an organic install arrives once, a moment after start-up.
using System;
using System.Collections;
using UnityEngine;

public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
	const string DeliveredKey = "appsflyer.conversion_data_delivered";
	const float DeliverySeconds = 1f;

	public event Action<string> OnReceivedConversionData;

	IEnumerator Start()
	{
		if (PlayerPrefs.GetInt(DeliveredKey) == 1)
		{
			yield break;
		}
		yield return new WaitForSecondsRealtime(DeliverySeconds);
		PlayerPrefs.SetInt(DeliveredKey, 1);
		PlayerPrefs.Save();
		didReceiveConversionData("{\"af_status\":\"Organic\",\"af_message\":\"organic install\",\"is_first_launch\":true,\"install_time\":\"" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\"}");
	}

	public void didReceiveConversionData(string conversionData)
	{
		if (OnReceivedConversionData != null)
		{
			OnReceivedConversionData(conversionData);
		}
	}
}
