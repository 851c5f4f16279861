/*
 * Adds a new component of type T to the given GameObject and returns it.
 */
using UnityEngine;

namespace Core.Coroutines
{
	public static class MonoBehaviourServiceContainer<T> where T : MonoBehaviour
	{
		public static T CreateComponent(GameObject host)
		{
			return host.AddComponent<T>();
		}
	}
}
