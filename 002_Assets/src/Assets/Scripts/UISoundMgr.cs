/*
 * Plays UI audio through five AudioSources added on Awake: one-shot effects, pitched one-shots, a
 * looping clip whose pitch is tweened, music with a queue of clips to follow, and voice-over.
 * Music and voice-over can also be loaded by asset bundle name as exclusive channels, where a
 * newer request cancels a pending load on the same channel. The static Play methods reach the
 * instance directly, while the Stop methods do nothing when no instance exists.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class UISoundMgr : SingletonMonoBehaviour<UISoundMgr, CreateOnRequest>
{
	public enum ExclusiveChannel
	{
		Music,
		VoiceOver
	}

	const float kMusicFadeTime = 1f;

	AudioSource mEffects;
	AudioSource mPitched;
	AudioSource mPitchedLoop;
	AudioSource mMusic;
	AudioSource mVoiceOver;
	Tween mPitchTween;
	Tween mMusicFade;
	readonly Queue<KeyValuePair<AudioClip, bool>> mPlaylist = new Queue<KeyValuePair<AudioClip, bool>>();
	readonly Dictionary<ExclusiveChannel, Coroutine> mExclusiveLoads = new Dictionary<ExclusiveChannel, Coroutine>();

	public override void Awake()
	{
		base.Awake();
		mEffects = gameObject.AddComponent<AudioSource>();
		mPitched = gameObject.AddComponent<AudioSource>();
		mPitchedLoop = gameObject.AddComponent<AudioSource>();
		mPitchedLoop.loop = true;
		mMusic = gameObject.AddComponent<AudioSource>();
		mVoiceOver = gameObject.AddComponent<AudioSource>();
		foreach (AudioSource source in GetComponents<AudioSource>())
		{
			source.playOnAwake = false;
		}
	}

	void Update()
	{
		// Advances the queue only after a started clip has ended on its own: StopMusic clears the
		// clip, and a fade in progress holds the queue back.
		if (mMusic.clip != null && !mMusic.isPlaying && mMusicFade == null && mPlaylist.Count > 0)
		{
			KeyValuePair<AudioClip, bool> next = mPlaylist.Dequeue();
			StartMusic(next.Key, next.Value);
		}
	}

	public static void PlayClip(AudioClip clip)
	{
		if (clip != null)
		{
			instance.mEffects.PlayOneShot(clip);
		}
	}

	public static void PlayPitchedClip(AudioClip clip, float pitch)
	{
		if (clip != null)
		{
			instance.mPitched.pitch = pitch;
			instance.mPitched.PlayOneShot(clip);
		}
	}

	public static void PlayClipPitchedLooped(AudioClip clip, float fromPitch, float toPitch, float duration)
	{
		UISoundMgr mgr = instance;
		StopPitchedLoop();
		if (clip == null)
		{
			return;
		}
		AudioSource source = mgr.mPitchedLoop;
		source.clip = clip;
		source.pitch = fromPitch;
		source.Play();
		// Example: a pitch from 1 to 2 over 3 seconds rises steadily, and the loop then keeps
		// playing at 2.
		mgr.mPitchTween = DOTween.To(() => source.pitch, x => source.pitch = x, toPitch, duration);
	}

	public static void StopPitchedLoop()
	{
		if (!exists)
		{
			return;
		}
		UISoundMgr mgr = instance;
		if (mgr.mPitchTween != null)
		{
			mgr.mPitchTween.Kill();
			mgr.mPitchTween = null;
		}
		mgr.mPitchedLoop.Stop();
	}

	// With clearPlaylist false the clip waits for the music before it to end.
	public static void PlayMusic(AudioClip clip, bool loop, bool clearPlaylist)
	{
		if (clip == null)
		{
			return;
		}
		UISoundMgr mgr = instance;
		if (clearPlaylist)
		{
			mgr.mPlaylist.Clear();
		}
		// A track that is fading out does not count as playing, so a new clip then starts at once
		// and cuts the fade.
		if (!clearPlaylist && IsMusicPlaying())
		{
			mgr.mPlaylist.Enqueue(new KeyValuePair<AudioClip, bool>(clip, loop));
			return;
		}
		mgr.StartMusic(clip, loop);
	}

	public static void StopMusic(bool fadeOut)
	{
		if (!exists)
		{
			return;
		}
		UISoundMgr mgr = instance;
		mgr.mPlaylist.Clear();
		mgr.KillMusicFade();
		if (fadeOut && mgr.mMusic.isPlaying)
		{
			AudioSource music = mgr.mMusic;
			// While mMusicFade is set the fade is in progress: Update waits and IsMusicPlaying
			// reports false.
			mgr.mMusicFade = music.DOFade(0f, kMusicFadeTime).OnComplete(() =>
			{
				mgr.mMusicFade = null;
				music.Stop();
				music.clip = null;
			});
		}
		else
		{
			mgr.mMusic.Stop();
			mgr.mMusic.clip = null;
		}
	}

	public static bool IsMusicPlaying()
	{
		return exists && instance.mMusic.isPlaying && instance.mMusicFade == null;
	}

	public static void PlayExclusive(string bundle, ExclusiveChannel channel)
	{
		UISoundMgr mgr = instance;
		mgr.CancelExclusiveLoad(channel);
		mgr.mExclusiveLoads[channel] = mgr.StartCoroutine(mgr.LoadAndPlayExclusive(bundle, channel));
	}

	public static void StopExclusive(ExclusiveChannel channel)
	{
		if (!exists)
		{
			return;
		}
		UISoundMgr mgr = instance;
		mgr.CancelExclusiveLoad(channel);
		if (channel == ExclusiveChannel.Music)
		{
			StopMusic(false);
		}
		else
		{
			mgr.mVoiceOver.Stop();
			mgr.mVoiceOver.clip = null;
		}
	}

	IEnumerator LoadAndPlayExclusive(string bundle, ExclusiveChannel channel)
	{
		// The bundle is named in lower case, and the asset keeps the name as given.
		AssetBundleLoadAssetOperation op = AssetBundleManager.instance.LoadAssetAsync(bundle.ToLower(), bundle, typeof(AudioClip));
		yield return op;
		// The entry is removed once the load ends, so a later cancel does not stop a finished
		// coroutine.
		mExclusiveLoads.Remove(channel);
		AudioClip clip = op.GetAsset<AudioClip>();
		if (clip == null)
		{
			Debug.LogWarning("No sound '" + bundle + "' for the " + channel + " channel");
			yield break;
		}
		if (channel == ExclusiveChannel.Music)
		{
			// Music loaded this way loops and replaces any queued music.
			PlayMusic(clip, true, true);
		}
		else
		{
			mVoiceOver.Stop();
			mVoiceOver.clip = clip;
			mVoiceOver.Play();
		}
	}

	void CancelExclusiveLoad(ExclusiveChannel channel)
	{
		Coroutine load;
		if (mExclusiveLoads.TryGetValue(channel, out load))
		{
			if (load != null)
			{
				StopCoroutine(load);
			}
			mExclusiveLoads.Remove(channel);
		}
	}

	void StartMusic(AudioClip clip, bool loop)
	{
		KillMusicFade();
		mMusic.Stop();
		mMusic.clip = clip;
		mMusic.loop = loop;
		mMusic.volume = 1f;
		mMusic.Play();
	}

	void KillMusicFade()
	{
		if (mMusicFade != null)
		{
			mMusicFade.Kill();
			mMusicFade = null;
		}
		// Volume goes back to full so an interrupted fade does not leave the next track quiet.
		mMusic.volume = 1f;
	}
}
