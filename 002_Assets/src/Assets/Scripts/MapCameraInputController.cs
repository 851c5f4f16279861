/*
 * Pans and zooms a map camera from mouse and touch input, without being a component: the owner
 * calls ProcessInput and then Update each frame. Panning moves the pivot along a fixed plane, and
 * zoom is the camera's local distance from its parent, clamped between the minimum and maximum.
 * Two touches pinch-zoom, the mouse wheel zooms in steps, and one touch or the left mouse button
 * drags once it moves past eight pixels. After a drag ends, Update keeps the pivot gliding with
 * the last pan speed, slowed a little each frame.
 */
using UnityEngine;

public class MapCameraInputController
{
	private const float kDragThresholdPixels = 8f;
	private const float kScrollZoomFactor = 0.1f;
	/// <summary>
	/// Each frame the glide keeps 90 percent of its speed: 10 units per second becomes 9, then 8.1.
	/// </summary>
	private const float kPanDamping = 0.9f;

	private readonly Camera cam;
	private readonly Transform pivot;
	private readonly Plane plane;
	private readonly float minZoom;
	private readonly float maxZoom;

	private bool dragging;
	private bool panning;
	private Vector2 dragStartScreen;
	private Vector3 dragWorldPoint;
	private float lastPinchDistance;
	private Vector3 panVelocity;

	public MapCameraInputController(Camera cam, Transform pivot, Plane plane, float minZoom, float maxZoom)
	{
		this.cam = cam;
		this.pivot = pivot;
		this.plane = plane;
		this.minZoom = minZoom;
		this.maxZoom = maxZoom;
	}

	public float CurrentZoom
	{
		// The camera's distance from its parent in local space, which SetZoom keeps within the
		// limits.
		get { return cam.transform.localPosition.magnitude; }
	}

	public float PercentZoomedOut
	{
		// With limits 10 and 50 and the camera at 20, this gives 0.25.
		get { return Mathf.InverseLerp(minZoom, maxZoom, CurrentZoom); }
		set { SetZoom(PercentZoomedOutToZoomValue(value)); }
	}

	public float PercentZoomedIn
	{
		get { return 1f - PercentZoomedOut; }
		set { PercentZoomedOut = 1f - value; }
	}

	public float PercentZoomedOutToZoomValue(float percentZoomedOut)
	{
		return Mathf.Lerp(minZoom, maxZoom, Mathf.Clamp01(percentZoomedOut));
	}

	public void SetZoom(float zoom)
	{
		Vector3 offset = cam.transform.localPosition;
		// Keeps the camera's direction from the pivot; a zero offset falls back to straight back.
		Vector3 dir = offset.sqrMagnitude > 0f ? offset.normalized : Vector3.back;
		cam.transform.localPosition = dir * Mathf.Clamp(zoom, minZoom, maxZoom);
	}

	public void SetPosition(float x, float y, float z)
	{
		// A jump stops any glide that would carry the pivot on from the old spot.
		panVelocity = Vector3.zero;
		pivot.position = new Vector3(x, y, z);
	}

	// Pans by keeping the grabbed map point under the finger or mouse; zooms with the wheel or a pinch. True while the user pans or zooms.
	public bool ProcessInput()
	{
		bool zooming = false;
		if (Input.touchCount >= 2)
		{
			Touch t0 = Input.GetTouch(0);
			Touch t1 = Input.GetTouch(1);
			float distance = Vector2.Distance(t0.position, t1.position);
			// Skips the first frame of a pinch, when there is no earlier distance to compare to.
			if (lastPinchDistance > 0f && distance > 0f)
			{
				// Fingers spreading from 100 to 200 pixels halve the distance, zooming in;
				// pinching in moves it away.
				SetZoom(CurrentZoom * lastPinchDistance / distance);
			}
			lastPinchDistance = distance;
			// Ends any drag, so a single touch after a pinch starts a new drag instead of jumping.
			dragging = false;
			panVelocity = Vector3.zero;
			return true;
		}
		// Cleared so the next pinch does not compare against a stale distance.
		lastPinchDistance = 0f;

		float scroll = Input.mouseScrollDelta.y;
		if (scroll != 0f)
		{
			// A scroll of +1 moves the camera 10 percent closer; -1 moves it 10 percent away,
			// within the limits.
			SetZoom(CurrentZoom * (1f - scroll * kScrollZoomFactor));
			zooming = true;
		}

		bool pressed;
		Vector2 screenPos;
		if (Input.touchCount == 1)
		{
			Touch touch = Input.GetTouch(0);
			// A touch counts as held in every phase but Ended and Canceled.
			pressed = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
			screenPos = touch.position;
		}
		else
		{
			pressed = Input.GetMouseButton(0);
			screenPos = Input.mousePosition;
		}

		if (!pressed)
		{
			dragging = false;
			panning = false;
			return zooming;
		}

		Vector3 worldPoint;
		// A ray that misses the plane leaves the drag state as it is, and nothing pans this frame.
		if (!ScreenToPlane(screenPos, out worldPoint))
		{
			return zooming;
		}

		if (!dragging)
		{
			dragging = true;
			panning = false;
			dragStartScreen = screenPos;
			// The grabbed plane point is stored once per press and never updated during the drag.
			dragWorldPoint = worldPoint;
			// A new press stops any glide left over from the last one.
			panVelocity = Vector3.zero;
			return zooming;
		}

		// A movement of up to eight pixels from the press point counts as a tap and does not pan.
		if (!panning && Vector2.Distance(dragStartScreen, screenPos) > kDragThresholdPixels)
		{
			panning = true;
		}

		if (panning)
		{
			// The offset from the current plane hit back to the grabbed point is added to the
			// pivot each frame.
			Vector3 delta = dragWorldPoint - worldPoint;
			pivot.position += delta;
			if (Time.deltaTime > 0f)
			{
				// Stored as world units per second for the glide in Update; a zero frame time
				// keeps the last value instead of dividing by zero.
				panVelocity = delta / Time.deltaTime;
			}
		}
		return panning || zooming;
	}

	public void Update()
	{
		// No glide while a press is held.
		if (dragging)
		{
			return;
		}
		// A speed under 0.01 per second, whose square is under 0.0001, snaps to zero and ends the
		// glide.
		if (panVelocity.sqrMagnitude < 0.0001f)
		{
			panVelocity = Vector3.zero;
			return;
		}
		pivot.position += panVelocity * Time.deltaTime;
		panVelocity *= kPanDamping;
	}

	private bool ScreenToPlane(Vector2 screenPos, out Vector3 worldPoint)
	{
		Ray ray = cam.ScreenPointToRay(screenPos);
		float enter;
		if (plane.Raycast(ray, out enter))
		{
			worldPoint = ray.GetPoint(enter);
			return true;
		}
		worldPoint = Vector3.zero;
		return false;
	}
}
