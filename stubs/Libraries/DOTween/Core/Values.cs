// Stands in for the DOTween library: how each value type is interpolated, and its distance for speed-based tweens.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
	internal static class Values
	{
		internal static float Lerp(float start, float end, float t, bool snapping)
		{
			float value = start + (end - start) * t;
			return snapping ? (float)Math.Round(value) : value;
		}

		internal static int Lerp(int start, int end, float t, bool option)
		{
			return (int)Math.Round(start + (end - start) * (double)t);
		}

		internal static Vector2 Lerp(Vector2 start, Vector2 end, float t, bool snapping)
		{
			var value = Vector2.LerpUnclamped(start, end, t);
			return snapping ? new Vector2((float)Math.Round(value.x), (float)Math.Round(value.y)) : value;
		}

		internal static Vector3 Lerp(Vector3 start, Vector3 end, float t, bool snapping)
		{
			var value = Vector3.LerpUnclamped(start, end, t);
			return snapping ? Snap(value) : value;
		}

		internal static Color Lerp(Color start, Color end, float t, bool option)
		{
			return Color.LerpUnclamped(start, end, t);
		}

		internal static Quaternion Lerp(Quaternion start, Quaternion end, float t, bool option)
		{
			return Quaternion.SlerpUnclamped(start, end, t);
		}

		internal static Vector3 LerpEuler(Vector3 start, Vector3 end, float t, bool shortest)
		{
			if (shortest)
			{
				end = new Vector3(start.x + Mathf.DeltaAngle(start.x, end.x), start.y + Mathf.DeltaAngle(start.y, end.y), start.z + Mathf.DeltaAngle(start.z, end.z));
			}
			return Vector3.LerpUnclamped(start, end, t);
		}

		internal static Vector3 Snap(Vector3 value)
		{
			return new Vector3((float)Math.Round(value.x), (float)Math.Round(value.y), (float)Math.Round(value.z));
		}

		internal static float Distance(float start, float end)
		{
			return Math.Abs(end - start);
		}

		internal static float Distance(int start, int end)
		{
			return Math.Abs(end - start);
		}

		internal static float Distance(Vector2 start, Vector2 end)
		{
			return (end - start).magnitude;
		}

		internal static float Distance(Vector3 start, Vector3 end)
		{
			return (end - start).magnitude;
		}

		internal static float Distance(Color start, Color end)
		{
			return ((Vector4)end - (Vector4)start).magnitude;
		}

		internal static float Distance(Quaternion start, Quaternion end)
		{
			return Quaternion.Angle(start, end);
		}
	}
}
