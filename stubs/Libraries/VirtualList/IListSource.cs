// Stand-in for the VirtualList library (a Unity scroll list that keeps views only for the visible items): the list's data source.
using UnityEngine;

namespace VirtualList
{
	public interface IListSource
	{
		int Count { get; }

		void SetItem(GameObject view, int index);
	}
}
