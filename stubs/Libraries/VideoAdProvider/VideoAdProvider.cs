// Stands in for the video ad network (VideoAdProvider, the rewarded-video SDK the game's VideoAds ask): an ad is always ready, and one shown plays for its length and ends watched.
using System;
using System.Collections;
using UnityEngine;

public class VideoAdProvider
{
	public const float AdSeconds = 15f;

	sealed class AdPlayer : MonoBehaviour
	{
	}

	public bool IsReady
	{
		get { return true; }
	}

	public void DebugProvider()
	{
		Debug.Log("Video ads: the stand-in network, an ad is ready and plays for " + AdSeconds + "s");
	}

	public void ShowAd(string placement, Action<bool> onComplete)
	{
		Debug.Log("Video ads: playing an ad for " + (string.IsNullOrEmpty(placement) ? "(any placement)" : placement));
		var player = new GameObject("video_ad");
		UnityEngine.Object.DontDestroyOnLoad(player);
		player.AddComponent<AdPlayer>().StartCoroutine(Play(player, onComplete));
	}

	static IEnumerator Play(GameObject player, Action<bool> onComplete)
	{
		yield return new WaitForSecondsRealtime(AdSeconds);
		UnityEngine.Object.Destroy(player);
		onComplete(true);
	}
}
