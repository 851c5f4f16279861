// Stand-in for the VirtualList library: a source that picks the view prefab per item.
using UnityEngine;

namespace VirtualList
{
	public interface IPrefabSource
	{
		GameObject PrefabAt(int index);
	}
}
