/*
 * Holds extension helpers that build vectors from one component and draw floats from
 * System.Random.
 */
using UnityEngine;

public static class MathExtensions
{
	public static Vector3 asVector3(this float value)
	{
		return new Vector3(value, value, value);
	}

	public static Vector2 xx(this Vector3 v)
	{
		return new Vector2(v.x, v.x);
	}

	public static Vector2 yy(this Vector3 v)
	{
		return new Vector2(v.y, v.y);
	}

	public static Vector2 zz(this Vector3 v)
	{
		return new Vector2(v.z, v.z);
	}

	public static float Range(this System.Random rand, float min, float max)
	{
		// NextDouble lies in [0, 1), so Range(2, 6) gives values from 2 up to but not including 6.
		return (float)(min + rand.NextDouble() * (max - min));
	}

	public static float Variance(this System.Random rand, float variance)
	{
		// Variance(3) gives a value in [-3, 3).
		return rand.Range(-variance, variance);
	}
}
