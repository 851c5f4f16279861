// Stand-in for the Unity engine: AudioSource, AudioClip, AudioListener and the mixer types (UnityEngine.Audio).
// Nothing is heard: a source keeps its settings and its playing state (Play until Stop; a non-looping clip of known
// length ends after that much game time).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic,
		Linear,
		Custom
	}

	public enum AudioDataLoadState
	{
		Unloaded,
		Loading,
		Loaded,
		Failed
	}

	public enum AudioType
	{
		UNKNOWN = 0,
		ACC = 1,
		AIFF = 2,
		MPEG = 13,
		OGGVORBIS = 14,
		WAV = 20
	}

	public sealed class AudioClip : Object
	{
		int m_Samples;
		int m_Channels = 1;
		int m_Frequency = 44100;
		float[] m_Data = new float[0];

		internal AudioClip()
		{
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			var clip = new AudioClip();
			clip.name = name;
			clip.m_Samples = lengthSamples;
			clip.m_Channels = channels;
			clip.m_Frequency = frequency;
			clip.m_Data = new float[Math.Max(0, lengthSamples * channels)];
			return clip;
		}

		public float length
		{
			get { return m_Frequency == 0 ? 0f : (float)m_Samples / m_Frequency; }
		}

		public int samples
		{
			get { return m_Samples; }
		}

		public int channels
		{
			get { return m_Channels; }
		}

		public int frequency
		{
			get { return m_Frequency; }
		}

		public AudioDataLoadState loadState
		{
			// Always Loaded here; Unity reports the clip's real state, such as Unloaded before
			// LoadAudioData or Failed.
			get { return AudioDataLoadState.Loaded; }
		}

		public bool preloadAudioData
		{
			get { return true; }
		}

		public bool LoadAudioData()
		{
			return true;
		}

		public bool UnloadAudioData()
		{
			return true;
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			Array.Copy(data, 0, m_Data, offsetSamples * m_Channels, Math.Min(data.Length, m_Data.Length - offsetSamples * m_Channels));
			return true;
		}

		public bool GetData(float[] data, int offsetSamples)
		{
			Array.Copy(m_Data, offsetSamples * m_Channels, data, 0, Math.Min(data.Length, m_Data.Length - offsetSamples * m_Channels));
			return true;
		}
	}

	public sealed class AudioListener : Behaviour
	{
		static float sVolume = 1f;

		public static float volume
		{
			get { return sVolume; }
			set { sVolume = Mathf.Clamp01(value); }
		}

		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		AudioMixerGroup m_Output;

		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public bool ignoreListenerVolume;
		public bool ignoreListenerPause;
		public bool bypassEffects;
		public int priority = 128;
		public float panStereo;
		public float spatialBlend;
		public float reverbZoneMix = 1f;
		public float dopplerLevel = 1f;
		public float spread;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode;
		[NonSerialized] bool m_Playing;
		[NonSerialized] bool m_Paused;
		[NonSerialized] float m_StartedAt;
		[NonSerialized] float m_PausedAt;
		[NonSerialized] readonly List<AudioClip> m_OneShots = new List<AudioClip>();

		public AudioClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public AudioMixerGroup outputAudioMixerGroup
		{
			get { return m_Output; }
			set { m_Output = value; }
		}

		float Elapsed
		{
			get { return (m_Paused ? m_PausedAt : Time.time) - m_StartedAt; }
		}

		void Expire()
		{
			if (m_Playing && !m_Paused && !loop && m_Clip != null && m_Clip.length > 0f && Elapsed * Mathf.Abs(pitch) >= m_Clip.length)
			{
				m_Playing = false;
			}
		}

		public bool isPlaying
		{
			get
			{
				Expire();
				return m_Playing && !m_Paused;
			}
		}

		public float time
		{
			get
			{
				Expire();
				if (!m_Playing)
				{
					return 0f;
				}
				float t = Elapsed * Mathf.Abs(pitch);
				return m_Clip != null && m_Clip.length > 0f ? t % m_Clip.length : t;
			}
			set
			{
				float now = m_Paused ? m_PausedAt : Time.time;
				m_StartedAt = now - value / Mathf.Max(Mathf.Abs(pitch), 0.0001f);
			}
		}

		public int timeSamples
		{
			get { return m_Clip == null ? 0 : (int)(time * m_Clip.frequency); }
			set { time = m_Clip == null || m_Clip.frequency == 0 ? 0f : (float)value / m_Clip.frequency; }
		}

		internal IList<AudioClip> oneShots
		{
			get { return m_OneShots; }
		}

		public void Play()
		{
			m_Playing = true;
			m_Paused = false;
			m_StartedAt = Time.time;
		}

		/// <summary>
		/// The delay is ignored and playback starts at once; Unity first waits that many samples at
		/// 44.1 kHz.
		/// </summary>
		public void Play(ulong delay)
		{
			Play();
		}

		public void PlayDelayed(float delay)
		{
			Play();
			m_StartedAt = Time.time + delay;
		}

		/// <summary>
		/// The time is ignored and playback starts at once; Unity starts at that dspTime.
		/// </summary>
		public void PlayScheduled(double time)
		{
			Play();
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
		}

		public void Pause()
		{
			if (m_Playing && !m_Paused)
			{
				m_Paused = true;
				m_PausedAt = Time.time;
			}
		}

		public void UnPause()
		{
			if (m_Paused)
			{
				m_StartedAt += Time.time - m_PausedAt;
				m_Paused = false;
			}
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		/// <summary>
		/// The clip is only added to oneShots and volumeScale is ignored; Unity mixes the clip over
		/// the source.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null)
			{
				m_OneShots.Add(clip);
			}
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			PlayClipAtPoint(clip, position, 1f);
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip == null)
			{
				return;
			}
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			var source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.volume = volume;
			source.spatialBlend = 1f;
			source.Play();
			Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
		}
	}

	public static class AudioSettings
	{
		public static int outputSampleRate = 44100;

		public static double dspTime
		{
			get { return Time.realtimeSinceStartup; }
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		AudioMixerGroup m_Master;

		public AudioMixerUpdateMode updateMode;

		internal AudioMixer()
		{
		}

		public AudioMixerGroup outputAudioMixerGroup
		{
			get { return null; }
		}

		/// <summary>
		/// Any name is stored and true returned; Unity gives false for a name that is not an
		/// exposed parameter.
		/// </summary>
		public bool SetFloat(string name, float value)
		{
			m_Floats[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return m_Floats.TryGetValue(name, out value);
		}

		public bool ClearFloat(string name)
		{
			return m_Floats.Remove(name);
		}

		/// <summary>
		/// subPath is ignored and only the lazily made Master group comes back; Unity returns the
		/// groups whose path matches.
		/// </summary>
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			if (m_Master == null)
			{
				m_Master = new AudioMixerGroup { name = "Master" };
				m_Master.m_Mixer = this;
			}
			return new[] { m_Master };
		}

		/// <summary>
		/// Any name gives a new snapshot here; Unity gives null when no snapshot has that name.
		/// </summary>
		public AudioMixerSnapshot FindSnapshot(string name)
		{
			return new AudioMixerSnapshot { name = name, m_Mixer = this };
		}

		public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
		{
		}
	}

	public enum AudioMixerUpdateMode
	{
		Normal,
		UnscaledTime
	}

	public class AudioMixerGroup : Object
	{
		internal AudioMixer m_Mixer;

		internal AudioMixerGroup()
		{
		}

		public AudioMixer audioMixer
		{
			get { return m_Mixer; }
		}
	}

	public class AudioMixerSnapshot : Object
	{
		internal AudioMixer m_Mixer;

		internal AudioMixerSnapshot()
		{
		}

		public AudioMixer audioMixer
		{
			get { return m_Mixer; }
		}

		public void TransitionTo(float timeToReach)
		{
		}
	}
}
