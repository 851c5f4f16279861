/*
 * Marks an object as clickable in the world. An event-system click goes straight to
 * RaycastClickableMgr.Click, and the manager also tests every clickable with HitBy against a ray
 * from the shared raycastCamera.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RaycastClickable : MonoBehaviour, IPointerClickHandler
{
	public static Camera raycastCamera;

	public string filterName;

	public static bool IsPointerOverUI()
	{
		return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
	}

	// A collider's bounds when there is one, else the renderers' bounds.
	public bool HitBy(Ray ray, out float distance)
	{
		Collider col = GetComponent<Collider>();
		if (col != null)
		{
			// Only the first Collider is used, and only its axis-aligned bounds.
			return col.bounds.IntersectRay(ray, out distance);
		}
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		distance = float.MaxValue;
		bool hit = false;
		for (int i = 0; i < renderers.Length; i++)
		{
			float d;
			if (renderers[i].bounds.IntersectRay(ray, out d) && d < distance)
			{
				distance = d;
				hit = true;
			}
		}
		return hit;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		RaycastClickableMgr.instance.Click(this);
	}
}
