/*
 * Keeps one static list of prefab copies so that they can be reused instead of created anew. Spawn
 * hands back an inactive copy of the same prefab, or instantiates one under a root object that
 * persists across scene loads. ReserveMore fills the pool ahead of time with inactive copies
 * tagged by a group. Entries whose instance or prefab was destroyed are pruned before each lookup
 * or reservation.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPool
{
	sealed class Pooled
	{
		public GameObject prefab;
		public GameObject instance;
		public string groupName;
	}

	static readonly List<Pooled> sPooled = new List<Pooled>();
	static GameObject sRoot;

	// A spawned object goes back to the pool by deactivating itself; Spawn reuses it.
	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		Prune();
		foreach (Pooled pooled in sPooled)
		{
			// The prefab reference is the key. A reused instance keeps whatever parent it was last
			// given.
			if (pooled.prefab == prefab && !pooled.instance.activeSelf)
			{
				pooled.instance.transform.position = position;
				pooled.instance.transform.rotation = rotation;
				pooled.instance.SetActive(true);
				return pooled.instance;
			}
		}
		GameObject instance = Object.Instantiate(prefab, position, rotation, Root());
		// Entries made here carry no group name, so only DestroyByGroupName(null, …) reaches them.
		sPooled.Add(new Pooled { prefab = prefab, instance = instance });
		return instance;
	}

	public static void ReserveMore(GameObject prefab, int count, string groupName)
	{
		Prune();
		for (int i = 0; i < count; i++)
		{
			GameObject instance = Object.Instantiate(prefab, Root());
			instance.SetActive(false);
			sPooled.Add(new Pooled { prefab = prefab, instance = instance, groupName = groupName });
		}
	}

	public static void ReserveMoreIfNotNull(GameObject prefab, int count, string groupName)
	{
		if (prefab != null)
		{
			ReserveMore(prefab, count, groupName);
		}
	}

	public static void DestroyByGroupName(string groupName, bool destroyActive)
	{
		// Iterates over a copy because matching entries are removed from the list inside the loop.
		foreach (Pooled pooled in sPooled.ToArray())
		{
			if (pooled.groupName != groupName || pooled.instance == null)
			{
				continue;
			}
			if (destroyActive || !pooled.instance.activeSelf)
			{
				Object.Destroy(pooled.instance);
				sPooled.Remove(pooled);
			}
		}
		Prune();
	}

	public static void Reset()
	{
		foreach (Pooled pooled in sPooled)
		{
			if (pooled.instance != null)
			{
				Object.Destroy(pooled.instance);
			}
		}
		sPooled.Clear();
	}

	static void Prune()
	{
		// Unity's overloaded == makes destroyed objects compare equal to null, so this also drops
		// copies that were destroyed along with a parent.
		sPooled.RemoveAll(p => p.instance == null || p.prefab == null);
	}

	static Transform Root()
	{
		if (sRoot == null)
		{
			sRoot = new GameObject("ObjectPool");
			Object.DontDestroyOnLoad(sRoot);
		}
		return sRoot.transform;
	}
}
