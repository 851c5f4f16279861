/*
 * Keeps a zoom factor within a range and places a transform at a fixed offset scaled by it.
 * DoStandardInput turns the mouse wheel or a two-finger pinch into zoom velocity; Return tweens to
 * a given zoom with DOTween, and fresh input kills that tween.
 */
using DG.Tweening;
using UnityEngine;

public class ZoomCamState
{
	private const float kPinchScale = 0.01f;

	private readonly Vector3 position;
	private readonly float damping;
	private readonly float mouseScale;

	private float zoomVelocity;
	private float lastPinchDistance;
	private Tween returnTween;

	public ZoomCamState(Vector3 position, Vector2 zoomRange, float damping, float mouseScale)
	{
		this.position = position;
		this.damping = damping;
		this.mouseScale = mouseScale;
		ZoomRange = zoomRange;
		// Starts at 1 when that lies in the range, else at the nearer bound, e.g. a range of (1.5,
		// 3) starts at 1.5.
		Zoom = Mathf.Clamp(1f, zoomRange.x, zoomRange.y);
	}

	public Vector2 ZoomRange { get; private set; }

	public float Zoom { get; set; }

	// The wheel or a pinch pushes the zoom; the push dies away by the damping each frame.
	public void DoStandardInput()
	{
		float push = 0f;
		if (Input.touchCount == 2)
		{
			float distance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
			if (lastPinchDistance > 0f)
			{
				// The first pinch frame only records the distance; spreading the fingers by 50 px
				// gives a push of -0.5, lowering Zoom.
				push = (lastPinchDistance - distance) * kPinchScale;
			}
			lastPinchDistance = distance;
		}
		else
		{
			lastPinchDistance = 0f;
			push = -Input.mouseScrollDelta.y * mouseScale;
		}

		if (push != 0f)
		{
			KillReturn();
			zoomVelocity += push;
		}

		if (zoomVelocity != 0f)
		{
			Zoom = Mathf.Clamp(Zoom + zoomVelocity, ZoomRange.x, ZoomRange.y);
			zoomVelocity *= damping;
			// E.g. damping 0.8 from a velocity of 0.1 goes under 0.0001 after 31 frames and snaps
			// to 0.
			if (Mathf.Abs(zoomVelocity) < 0.0001f)
			{
				zoomVelocity = 0f;
			}
		}
	}

	public void ComputePosition(Transform t, float scale)
	{
		// E.g. offset (0,0,-10) with zoom 2 and scale 1 puts the transform at (0,0,-20).
		t.localPosition = position * (Zoom * scale);
	}

	public void Return(float zoom, float time, Ease ease)
	{
		KillReturn();
		zoomVelocity = 0f;
		float target = Mathf.Clamp(zoom, ZoomRange.x, ZoomRange.y);
		returnTween = DOTween.To(() => Zoom, x => Zoom = x, target, time).SetEase(ease).OnComplete(() => returnTween = null);
	}

	private void KillReturn()
	{
		if (returnTween != null)
		{
			returnTween.Kill();
			returnTween = null;
		}
	}
}
