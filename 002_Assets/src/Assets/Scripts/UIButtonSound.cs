using UnityEngine;
using UnityEngine.UI;

// Plays a click sound when its button is pressed; a press heard through nested buttons sounds once.
[RequireComponent(typeof(Button))]
public class UIButtonSound : MonoBehaviour
{
	public AudioClip clip;

	static int sLastPlayedFrame = -1;

	public static void Reset()
	{
		sLastPlayedFrame = -1;
	}

	void Awake()
	{
		GetComponent<Button>().onClick.AddListener(Play);
	}

	void Play()
	{
		if (clip == null || sLastPlayedFrame == Time.frameCount)
		{
			return;
		}
		sLastPlayedFrame = Time.frameCount;
		UISoundMgr.PlayClip(clip);
	}
}
