// Stand-in for the Unity engine: legacy Animation, AnimationClip, AnimationState and Animator. Nothing is animated:
// Play starts a state under that name (made on demand) that plays for its clip's length of game time (a blank clip
// lasts 0 s, so it ends on the next frame) unless it loops; parameters and states are kept.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2
	}

	public enum AnimationBlendMode
	{
		Blend,
		Additive
	}

	public enum AnimationCullingType
	{
		AlwaysAnimate,
		BasedOnRenderers
	}

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName = "";
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
	}

	public sealed class AnimationClip : Object
	{
		[SerializeField] float m_Length;
		[SerializeField] float m_FrameRate = 60f;
		[SerializeField] WrapMode m_WrapMode;
		[SerializeField] bool m_Legacy = true;
		[SerializeField] List<AnimationEvent> m_Events = new List<AnimationEvent>();
		[NonSerialized] Dictionary<string, AnimationCurve> m_Curves = new Dictionary<string, AnimationCurve>();

		public AnimationClip()
		{
		}

		public float length
		{
			get { return m_Length; }
		}

		public float frameRate
		{
			get { return m_FrameRate; }
			set { m_FrameRate = value; }
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		public bool legacy
		{
			get { return m_Legacy; }
			set { m_Legacy = value; }
		}

		public bool isLooping
		{
			get { return m_WrapMode == WrapMode.Loop || m_WrapMode == WrapMode.PingPong; }
		}

		public Bounds localBounds { get; set; }

		public AnimationEvent[] events
		{
			get { return m_Events.ToArray(); }
			set { m_Events = new List<AnimationEvent>(value ?? new AnimationEvent[0]); }
		}

		public void AddEvent(AnimationEvent evt)
		{
			m_Events.Add(evt);
		}

		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			var key = relativePath + "|" + type.Name + "|" + propertyName;
			if (curve == null)
			{
				m_Curves.Remove(key);
			}
			else
			{
				m_Curves[key] = curve;
				if (curve.length > 0)
				{
					m_Length = Mathf.Max(m_Length, curve[curve.length - 1].time);
				}
			}
		}

		public void ClearCurves()
		{
			m_Curves.Clear();
			m_Length = 0f;
		}

		/// <summary>
		/// Empty in this stub; Unity samples the clip at the given time and applies it to the
		/// GameObject.
		/// </summary>
		public void SampleAnimation(GameObject go, float time)
		{
		}
	}

	public sealed class AnimationState
	{
		internal Animation m_Owner;
		internal bool m_Playing;
		internal float m_StartedAt;

		public string name;
		public AnimationClip clip;
		public float speed = 1f;
		public float weight;
		public int layer;
		public bool enabled;
		public WrapMode wrapMode;
		public AnimationBlendMode blendMode;
		internal float m_Time;

		public float length
		{
			get { return clip == null ? 0f : clip.length; }
		}

		internal bool Loops
		{
			get
			{
				var mode = wrapMode != WrapMode.Default ? wrapMode : (m_Owner != null && m_Owner.wrapMode != WrapMode.Default ? m_Owner.wrapMode : (clip != null ? clip.wrapMode : WrapMode.Default));
				return mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever;
			}
		}

		internal void Refresh()
		{
			if (!m_Playing)
			{
				return;
			}
			float elapsed = (Time.time - m_StartedAt) * Mathf.Abs(speed);
			if (elapsed < 0f)
			{
				m_Time = 0f;
				return;
			}
			m_Time = elapsed;
			if (!Loops && elapsed > length)
			{
				m_Playing = false;
				enabled = false;
				m_Time = 0f;
			}
		}

		public float time
		{
			get
			{
				Refresh();
				return m_Time;
			}
			set
			{
				m_Time = value;
				m_StartedAt = Time.time - value / Mathf.Max(Mathf.Abs(speed), 0.0001f);
			}
		}

		public float normalizedTime
		{
			get { return length <= 0f ? 0f : time / length; }
			set { time = value * length; }
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		[SerializeField] AnimationClip m_Clip;
		[SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
		[NonSerialized] List<AnimationState> m_States;

		public bool playAutomatically = true;
		public WrapMode wrapMode;
		public bool animatePhysics;
		public AnimationCullingType cullingType;

		public AnimationClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		List<AnimationState> States
		{
			get
			{
				if (m_States == null)
				{
					m_States = new List<AnimationState>();
					if (m_Clip != null)
					{
						Add(m_Clip, m_Clip.name);
					}
					foreach (var c in m_Clips)
					{
						if (c != null && Find(c.name) == null)
						{
							Add(c, c.name);
						}
					}
				}
				return m_States;
			}
		}

		AnimationState Find(string name)
		{
			foreach (var s in States)
			{
				if (s.name == name)
				{
					return s;
				}
			}
			return null;
		}

		AnimationState Add(AnimationClip clip, string name)
		{
			var state = new AnimationState { m_Owner = this, name = name, clip = clip };
			m_States.Add(state);
			return state;
		}

		AnimationState Get(string name)
		{
			var state = Find(name);
			if (state == null)
			{
				var blank = new AnimationClip();
				blank.name = name;
				state = Add(blank, name);
				m_Clips.Add(blank);
			}
			return state;
		}

		public AnimationState this[string name]
		{
			get
			{
					return Find(name);
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (var s in States)
				{
					s.Refresh();
					if (s.m_Playing)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			var state = Find(name);
			if (state == null)
			{
				return false;
			}
			state.Refresh();
			return state.m_Playing;
		}

		string DefaultName
		{
			get { return m_Clip != null ? m_Clip.name : (States.Count > 0 ? m_States[0].name : null); }
		}

		public bool Play()
		{
			return Play(PlayMode.StopSameLayer);
		}

		public bool Play(PlayMode mode)
		{
			var name = DefaultName;
			return name != null && Play(name, mode);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		public bool Play(string animation, PlayMode mode)
		{
			if (animation == null)
			{
				return false;
			}
			// Unity's Play returns false when no clip has that name; this stub instead makes a
			// state with a blank clip and returns true.
			var state = Get(animation);
			foreach (var s in m_States)
			{
				if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer))
				{
					s.m_Playing = false;
					s.enabled = false;
				}
			}
			StartState(state, Time.time);
			return true;
		}

		static void StartState(AnimationState state, float at)
		{
			state.m_Playing = true;
			state.enabled = true;
			state.weight = 1f;
			state.m_StartedAt = at;
			state.m_Time = 0f;
		}

		public void CrossFade(string animation)
		{
			Play(animation);
		}

		/// <summary>
		/// fadeLength is ignored and the switch is instant, where Unity fades over that time.
		/// </summary>
		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			Play(animation, mode);
		}

		public void Blend(string animation)
		{
			Blend(animation, 1f, 0.3f);
		}

		/// <summary>
		/// Unity fades the weight to targetWeight over fadeLength; this stub sets it at once and
		/// ignores fadeLength.
		/// </summary>
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			var state = Get(animation);
			if (!state.m_Playing)
			{
				StartState(state, Time.time);
			}
			state.weight = targetWeight;
		}

		public AnimationState PlayQueued(string animation)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer);
		}

		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			return PlayQueued(animation, queue, PlayMode.StopSameLayer);
		}

		public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
		{
			var state = Get(animation);
			float start = Time.time;
			if (queue == QueueMode.CompleteOthers)
			{
				foreach (var s in m_States)
				{
					s.Refresh();
					if (s != state && s.m_Playing && !s.Loops)
					{
						start = Mathf.Max(start, s.m_StartedAt + s.length / Mathf.Max(Mathf.Abs(s.speed), 0.0001f));
					}
				}
			}
			StartState(state, start);
			return state;
		}

		public AnimationState CrossFadeQueued(string animation)
		{
			return PlayQueued(animation);
		}

		public AnimationState CrossFadeQueued(string animation, float fadeLength)
		{
			return PlayQueued(animation);
		}

		public void Stop()
		{
			foreach (var s in States)
			{
				s.m_Playing = false;
				s.enabled = false;
				s.m_Time = 0f;
			}
		}

		public void Stop(string name)
		{
			var state = Find(name);
			if (state != null)
			{
				state.m_Playing = false;
				state.enabled = false;
				state.m_Time = 0f;
			}
		}

		public void Rewind()
		{
			foreach (var s in States)
			{
				s.time = 0f;
			}
		}

		public void Rewind(string name)
		{
			var state = Find(name);
			if (state != null)
			{
				state.time = 0f;
			}
		}

		/// <summary>
		/// Empty in this stub, while Unity samples all current states onto the object.
		/// </summary>
		public void Sample()
		{
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			var state = Find(newName);
			if (state == null)
			{
				Add(clip, newName);
			}
			else
			{
				state.clip = clip;
			}
			if (!m_Clips.Contains(clip))
			{
				m_Clips.Add(clip);
			}
		}

		public void RemoveClip(string clipName)
		{
			var state = Find(clipName);
			if (state != null)
			{
				m_States.Remove(state);
			}
		}

		public void RemoveClip(AnimationClip clip)
		{
			States.RemoveAll(s => s.clip == clip);
			m_Clips.Remove(clip);
		}

		public AnimationClip GetClip(string name)
		{
			var state = Find(name);
			return state == null ? null : state.clip;
		}

		public int GetClipCount()
		{
			return States.Count;
		}

		public IEnumerator GetEnumerator()
		{
			return States.ToArray().GetEnumerator();
		}
	}
}
