// Stand-in for the Unity engine: UnityEngine.Gradient.
using System;

namespace UnityEngine
{
	[Serializable]
	public class Gradient : IEquatable<Gradient>
	{
		private GradientColorKey[] m_ColorKeys;
		private GradientAlphaKey[] m_AlphaKeys;
		private GradientMode m_Mode;

		public Gradient()
		{
			m_ColorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
			m_AlphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
			m_Mode = GradientMode.Blend;
		}

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_ColorKeys.Clone(); }
			set { m_ColorKeys = SortedColorKeys(value); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
			set { m_AlphaKeys = SortedAlphaKeys(value); }
		}

		public GradientMode mode
		{
			get { return m_Mode; }
			set { m_Mode = value; }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			m_ColorKeys = SortedColorKeys(colorKeys);
			m_AlphaKeys = SortedAlphaKeys(alphaKeys);
		}

		private static GradientColorKey[] SortedColorKeys(GradientColorKey[] keys)
		{
			GradientColorKey[] copy = keys == null ? new GradientColorKey[0] : (GradientColorKey[])keys.Clone();
			Array.Sort(copy, (p, q) => p.time.CompareTo(q.time));
			return copy;
		}

		private static GradientAlphaKey[] SortedAlphaKeys(GradientAlphaKey[] keys)
		{
			GradientAlphaKey[] copy = keys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])keys.Clone();
			Array.Sort(copy, (p, q) => p.time.CompareTo(q.time));
			return copy;
		}

		public Color Evaluate(float time)
		{
			Color c = EvaluateColor(time);
			c.a = EvaluateAlpha(time);
			return c;
		}

		private Color EvaluateColor(float time)
		{
			int n = m_ColorKeys.Length;
			if (n == 0)
			{
				return Color.white;
			}
			if (time <= m_ColorKeys[0].time)
			{
				return m_ColorKeys[0].color;
			}
			for (int i = 1; i < n; i++)
			{
				GradientColorKey next = m_ColorKeys[i];
				if (time <= next.time)
				{
					if (m_Mode == GradientMode.Fixed)
					{
						return next.color;
					}
					GradientColorKey prev = m_ColorKeys[i - 1];
					float span = next.time - prev.time;
					float t = span > 0f ? (time - prev.time) / span : 1f;
					return Color.LerpUnclamped(prev.color, next.color, t);
				}
			}
			return m_ColorKeys[n - 1].color;
		}

		private float EvaluateAlpha(float time)
		{
			int n = m_AlphaKeys.Length;
			if (n == 0)
			{
				return 1f;
			}
			if (time <= m_AlphaKeys[0].time)
			{
				return m_AlphaKeys[0].alpha;
			}
			for (int i = 1; i < n; i++)
			{
				GradientAlphaKey next = m_AlphaKeys[i];
				if (time <= next.time)
				{
					if (m_Mode == GradientMode.Fixed)
					{
						return next.alpha;
					}
					GradientAlphaKey prev = m_AlphaKeys[i - 1];
					float span = next.time - prev.time;
					float t = span > 0f ? (time - prev.time) / span : 1f;
					return prev.alpha + (next.alpha - prev.alpha) * t;
				}
			}
			return m_AlphaKeys[n - 1].alpha;
		}

		public override bool Equals(object o)
		{
			return Equals(o as Gradient);
		}

		public bool Equals(Gradient other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			if (m_Mode != other.m_Mode || m_ColorKeys.Length != other.m_ColorKeys.Length || m_AlphaKeys.Length != other.m_AlphaKeys.Length)
			{
				return false;
			}
			for (int i = 0; i < m_ColorKeys.Length; i++)
			{
				if (!m_ColorKeys[i].color.Equals(other.m_ColorKeys[i].color) || m_ColorKeys[i].time != other.m_ColorKeys[i].time)
				{
					return false;
				}
			}
			for (int i = 0; i < m_AlphaKeys.Length; i++)
			{
				if (m_AlphaKeys[i].alpha != other.m_AlphaKeys[i].alpha || m_AlphaKeys[i].time != other.m_AlphaKeys[i].time)
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			int hash = (int)m_Mode;
			for (int i = 0; i < m_ColorKeys.Length; i++)
			{
				hash = hash * 31 + m_ColorKeys[i].color.GetHashCode() ^ m_ColorKeys[i].time.GetHashCode();
			}
			for (int i = 0; i < m_AlphaKeys.Length; i++)
			{
				hash = hash * 31 + m_AlphaKeys[i].alpha.GetHashCode() ^ m_AlphaKeys[i].time.GetHashCode();
			}
			return hash;
		}
	}
}
