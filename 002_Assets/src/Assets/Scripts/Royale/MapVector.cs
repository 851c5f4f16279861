using System;
using UnityEngine;

namespace Royale
{
	// A point of the battle map in whole grid units (gridDiv of them to a world unit), so that every client computes the same.
	[Serializable]
	public struct MapVector
	{
		public const int gridDiv = 100000;

		public int x;
		public int y;

		public MapVector(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public MapVector(Vector3 worldPos)
		{
			x = Mathf.RoundToInt(worldPos.x * gridDiv);
			y = Mathf.RoundToInt(worldPos.z * gridDiv);
		}

		public int Distance(MapVector other)
		{
			double dx = (double)other.x - x;
			double dy = (double)other.y - y;
			return (int)Math.Sqrt(dx * dx + dy * dy);
		}

		public Vector3 ToWorldSpace()
		{
			return new Vector3(x / (float)gridDiv, 0f, y / (float)gridDiv);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", x, y);
		}
	}
}
