// Stand-in for the VirtualList library: a grid; as many items per row as fit the viewport's width.
using UnityEngine;

namespace VirtualList
{
	public class VirtualGridList : AbstractVirtualList
	{
		protected override int Columns()
		{
			float width = ViewportSize().x - padding.left - padding.right;
			float cell = CellSize().x + spacing;
			if (width <= 0f || cell <= 0f)
			{
				return 1;
			}
			return Mathf.Max(1, Mathf.FloorToInt((width + spacing) / cell));
		}
	}
}
