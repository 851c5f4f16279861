// Stand-in for the VirtualList library: a source over a list of items, each shown by the TView component of the list's prefab.
using System.Collections.Generic;
using UnityEngine;

namespace VirtualList
{
	public class SimpleSource<TData, TView> : IListSource where TView : Component, IViewFor<TData>
	{
		readonly IList<TData> m_Items;

		public SimpleSource(IList<TData> items)
		{
			m_Items = items ?? new List<TData>();
		}

		public int Count
		{
			get { return m_Items.Count; }
		}

		public void SetItem(GameObject view, int index)
		{
			view.GetComponent<TView>().Set(m_Items[index]);
		}
	}
}
