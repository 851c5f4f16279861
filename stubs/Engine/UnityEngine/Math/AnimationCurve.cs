// Stand-in for the Unity engine: UnityEngine.AnimationCurve.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve : IEquatable<AnimationCurve>
	{
		private List<Keyframe> m_Keys = new List<Keyframe>();
		private WrapMode m_PreWrapMode = WrapMode.ClampForever;
		private WrapMode m_PostWrapMode = WrapMode.ClampForever;

		public AnimationCurve()
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			SetKeys(keys);
		}

		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set { SetKeys(value); }
		}

		public int length
		{
			get { return m_Keys.Count; }
		}

		public Keyframe this[int index]
		{
			get { return m_Keys[index]; }
		}

		public WrapMode preWrapMode
		{
			get { return m_PreWrapMode; }
			set { m_PreWrapMode = value; }
		}

		public WrapMode postWrapMode
		{
			get { return m_PostWrapMode; }
			set { m_PostWrapMode = value; }
		}

		private void SetKeys(Keyframe[] keys)
		{
			m_Keys = new List<Keyframe>();
			if (keys != null)
			{
				m_Keys.AddRange(keys);
			}
			SortKeys();
		}

		private void SortKeys()
		{
			Keyframe[] arr = m_Keys.ToArray();
			float[] times = new float[arr.Length];
			for (int i = 0; i < arr.Length; i++)
			{
				times[i] = arr[i].time;
			}
			Array.Sort(times, arr);
			m_Keys = new List<Keyframe>(arr);
		}

		private int IndexOfTime(float time)
		{
			for (int i = 0; i < m_Keys.Count; i++)
			{
				if (m_Keys[i].time == time)
				{
					return i;
				}
			}
			return -1;
		}

		public int AddKey(float time, float value)
		{
			if (IndexOfTime(time) >= 0)
			{
				return -1;
			}
			int index = AddKey(new Keyframe(time, value));
			SmoothTangent(index);
			return index;
		}

		public int AddKey(Keyframe key)
		{
			if (IndexOfTime(key.time) >= 0)
			{
				return -1;
			}
			int index = 0;
			while (index < m_Keys.Count && m_Keys[index].time < key.time)
			{
				index++;
			}
			m_Keys.Insert(index, key);
			return index;
		}

		public int MoveKey(int index, Keyframe key)
		{
			if (index < 0 || index >= m_Keys.Count)
			{
				throw new ArgumentException("Index out of bounds.");
			}
			m_Keys.RemoveAt(index);
			int existing = IndexOfTime(key.time);
			if (existing >= 0)
			{
				m_Keys[existing] = key;
				return existing;
			}
			return AddKey(key);
		}

		public void RemoveKey(int index)
		{
			if (index < 0 || index >= m_Keys.Count)
			{
				throw new ArgumentException("Index out of bounds.");
			}
			m_Keys.RemoveAt(index);
		}

		// Slope through the neighbouring keys, the "auto" tangent of a key added by time and value.
		private void SmoothTangent(int index)
		{
			if (m_Keys.Count < 2)
			{
				return;
			}
			Keyframe key = m_Keys[index];
			float slope;
			if (index == 0)
			{
				slope = Slope(m_Keys[0], m_Keys[1]);
			}
			else if (index == m_Keys.Count - 1)
			{
				slope = Slope(m_Keys[index - 1], m_Keys[index]);
			}
			else
			{
				slope = Slope(m_Keys[index - 1], m_Keys[index + 1]);
			}
			key.inTangent = slope;
			key.outTangent = slope;
			m_Keys[index] = key;
		}

		private static float Slope(Keyframe a, Keyframe b)
		{
			float dt = b.time - a.time;
			return dt != 0f ? (b.value - a.value) / dt : 0f;
		}

		public float Evaluate(float time)
		{
			int n = m_Keys.Count;
			if (n == 0)
			{
				return 0f;
			}
			if (n == 1)
			{
				return m_Keys[0].value;
			}
			Keyframe first = m_Keys[0];
			Keyframe last = m_Keys[n - 1];
			float span = last.time - first.time;
			if (time < first.time)
			{
				time = Wrap(time, first.time, span, m_PreWrapMode);
			}
			else if (time > last.time)
			{
				time = Wrap(time, first.time, span, m_PostWrapMode);
			}
			if (time <= first.time)
			{
				return first.value;
			}
			if (time >= last.time)
			{
				return last.value;
			}
			int i = 1;
			while (i < n - 1 && m_Keys[i].time < time)
			{
				i++;
			}
			return Hermite(m_Keys[i - 1], m_Keys[i], time);
		}

		private static float Wrap(float time, float start, float span, WrapMode mode)
		{
			if (span <= 0f)
			{
				return time;
			}
			if (mode == WrapMode.Loop)
			{
				return start + Mathf.Repeat(time - start, span);
			}
			if (mode == WrapMode.PingPong)
			{
				return start + Mathf.PingPong(time - start, span);
			}
			return time;
		}

		/// <summary>
		/// Evaluates each segment as a plain cubic Hermite from the two tangents alone; Unity's
		/// curves can also use weighted tangents, which this stub neither stores nor applies.
		/// </summary>
		private static float Hermite(Keyframe k0, Keyframe k1, float time)
		{
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k1.value;
			}
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
		{
			return Linear(timeStart, value, timeEnd, value);
		}

		public override bool Equals(object o)
		{
			return Equals(o as AnimationCurve);
		}

		public bool Equals(AnimationCurve other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			if (m_PreWrapMode != other.m_PreWrapMode || m_PostWrapMode != other.m_PostWrapMode || m_Keys.Count != other.m_Keys.Count)
			{
				return false;
			}
			for (int i = 0; i < m_Keys.Count; i++)
			{
				if (!m_Keys[i].Equals(other.m_Keys[i]))
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			int hash = m_Keys.Count;
			for (int i = 0; i < m_Keys.Count; i++)
			{
				hash = hash * 31 + m_Keys[i].time.GetHashCode() ^ m_Keys[i].value.GetHashCode();
			}
			return hash;
		}
	}
}
