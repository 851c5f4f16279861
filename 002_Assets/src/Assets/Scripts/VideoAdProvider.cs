using System;
using UnityEngine;

// No ad network is on this machine: no video is ever ready, and one asked for ends unwatched.
public class VideoAdProvider
{
	public bool IsReady
	{
		get { return false; }
	}

	public void DebugProvider()
	{
		Debug.Log("Video ads: no ad network, no video ready");
	}

	public void ShowAd(string placement, Action<bool> onComplete)
	{
		Debug.Log("Video ads: no video to show for " + (string.IsNullOrEmpty(placement) ? "(any placement)" : placement));
		onComplete(false);
	}
}
