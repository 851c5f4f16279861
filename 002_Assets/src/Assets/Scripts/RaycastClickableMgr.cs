using System;
using UnityEngine;

public class RaycastClickableMgr : SingletonMonoBehaviour<RaycastClickableMgr, CreateOnRequest>
{
	private const float kClickSlopPixels = 10f;

	public event Action<RaycastClickable> OnClicked;

	private bool pressed;
	private Vector3 pressPosition;

	public void Click(RaycastClickable clickable)
	{
		if (OnClicked != null)
		{
			OnClicked(clickable);
		}
	}

	// A press and release in one spot, away from the UI, clicks the nearest clickable under the pointer as seen by the raycast camera.
	void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			pressed = !RaycastClickable.IsPointerOverUI();
			pressPosition = Input.mousePosition;
		}
		if (!Input.GetMouseButtonUp(0) || !pressed)
		{
			return;
		}
		pressed = false;
		Camera cam = RaycastClickable.raycastCamera;
		if (cam == null || Vector3.Distance(pressPosition, Input.mousePosition) > kClickSlopPixels)
		{
			return;
		}
		Ray ray = cam.ScreenPointToRay(Input.mousePosition);
		RaycastClickable nearest = null;
		float best = float.MaxValue;
		RaycastClickable[] all = FindObjectsOfType<RaycastClickable>();
		for (int i = 0; i < all.Length; i++)
		{
			float d;
			if (all[i].HitBy(ray, out d) && d < best)
			{
				best = d;
				nearest = all[i];
			}
		}
		if (nearest != null)
		{
			Click(nearest);
		}
	}
}
