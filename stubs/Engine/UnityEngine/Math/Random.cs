// Stand-in for the Unity engine: UnityEngine.Random.
using System;

namespace UnityEngine
{
	// Xorshift128 as Unity's, seeded the same way; a fixed start seed keeps runs repeatable.
	public static class Random
	{
		private static uint s0;
		private static uint s1;
		private static uint s2;
		private static uint s3;
		/// <summary>
		/// Unity also exposes s0 to s3 through Random.state. This stub has no such property.
		/// </summary>
		private static int lastSeed;

		static Random()
		{
			// Unity seeds its generator differently on each launch. Here every run starts from
			// seed 0.
			InitState(0);
		}

		public static void InitState(int seed)
		{
			lastSeed = seed;
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		public static int seed
		{
			get { return lastSeed; }
			set { InitState(value); }
		}

		private static uint NextUInt()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		public static float value
		{
			get { return (NextUInt() & 0x7FFFFFu) * (1f / 8388607f); }
		}

		public static float Range(float min, float max)
		{
			float t = value;
			return min + (max - min) * t;
		}

		public static int Range(int min, int max)
		{
			if (min < max)
			{
				return (int)(min + (long)(NextUInt() % (uint)((long)max - min)));
			}
			if (min > max)
			{
				return (int)(min - (long)(NextUInt() % (uint)((long)min - max)));
			}
			return min;
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float angle = Range(0f, Mathf.PI * 2f);
				float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 dir = onUnitSphere;
				float radius = (float)Math.Pow(value, 1.0 / 3.0);
				return dir * radius;
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range(0f, Mathf.PI * 2f);
				float radius = (float)Math.Sqrt(value);
				return new Vector2(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle));
			}
		}

		public static Quaternion rotation
		{
			get { return rotationUniform; }
		}

		public static Quaternion rotationUniform
		{
			get
			{
				double u1 = value;
				double u2 = value * Math.PI * 2.0;
				double u3 = value * Math.PI * 2.0;
				double a = Math.Sqrt(1.0 - u1);
				double b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}
	}
}
