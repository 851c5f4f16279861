/*
 * Transform helpers that remove all children, reset local position, rotation and scale, and set a
 * layer on a whole hierarchy.
 */
using UnityEngine;

public static class TransformExtensions
{
	// The children leave the hierarchy at once; the objects go at the end of the frame.
	public static void ClearChildren(this Transform transform)
	{
		// Walks backward so that detaching a child does not shift the indices still to visit.
		for (int i = transform.childCount - 1; i >= 0; i--)
		{
			Transform child = transform.GetChild(i);
			child.gameObject.SetActive(false);
			child.SetParent(null, false);
			Object.Destroy(child.gameObject);
		}
	}

	public static void DestroyAllChildren(this Transform transform)
	{
		for (int i = transform.childCount - 1; i >= 0; i--)
		{
			// Destroy is deferred, so these children stay counted and findable until the end of
			// the frame.
			Object.Destroy(transform.GetChild(i).gameObject);
		}
	}

	public static void Reset(this Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	public static void SetLayerRecursive(this Transform transform, int layer)
	{
		transform.gameObject.layer = layer;
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).SetLayerRecursive(layer);
		}
	}
}
