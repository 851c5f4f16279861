// Stand-in for Unity's UI module: UnityEngine.RectTransformUtility (screen/world/local conversions) and UIVertex.
using System;

namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
			{
				return new Vector2(worldPoint.x, worldPoint.y);
			}
			var p = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(p.x, p.y);
		}

		static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			if (cam != null)
			{
				return cam.ScreenPointToRay(screenPos);
			}
			return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
		}

		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector2.zero;
			var ray = ScreenPointToRay(cam, screenPoint);
			var plane = new Plane(rect.rotation * Vector3.back, rect.position);
			float distance;
			if (!plane.Raycast(ray, out distance))
			{
				return false;
			}
			worldPoint = ray.GetPoint(distance);
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 worldPoint;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out worldPoint))
			{
				return false;
			}
			localPoint = rect.InverseTransformPoint(worldPoint);
			return true;
		}
	}

	/// <summary>
	/// This stub has only position, color and uv0; Unity's UIVertex also holds normal, tangent and
	/// uv1 to uv3.
	/// </summary>
	[Serializable]
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector4 uv0;
	}
}
