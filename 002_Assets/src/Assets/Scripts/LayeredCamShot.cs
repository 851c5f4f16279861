/*
 * Each shot is a disabled camera used only as a pose source: while enabled, it is listed in a
 * static set, and Blend combines the poses of the listed shots whose weight is positive. A shot's
 * pose is its transform and camera settings, passed through its own modifiers in priority order.
 * RampWeight tweens the weight with DOTween, so shots can fade in and out of the blend; the
 * manager reads the blend every LateUpdate.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class LayeredCamShot : MonoBehaviour
{
	/// <summary>
	/// Shared by every shot; entries are added in OnEnable and removed in OnDisable.
	/// </summary>
	private static readonly List<LayeredCamShot> sActiveShots = new List<LayeredCamShot>();

	public float weight;

	public Camera cam { get; private set; }

	private readonly List<LayeredCamShotModifier> modifiers = new List<LayeredCamShotModifier>();
	private Tween weightTween;

	void Awake()
	{
		cam = GetComponent<Camera>();
		// The camera is turned off so it never renders; only its field of view and orthographic
		// size are read.
		cam.enabled = false;
	}

	void OnEnable()
	{
		if (!sActiveShots.Contains(this))
		{
			sActiveShots.Add(this);
		}
	}

	void OnDisable()
	{
		sActiveShots.Remove(this);
	}

	void OnDestroy()
	{
		if (weightTween != null)
		{
			weightTween.Kill();
			weightTween = null;
		}
	}

	public void AddModifier(LayeredCamShotModifier modifier)
	{
		AddSorted(modifiers, modifier);
	}

	public void RemoveModifier(LayeredCamShotModifier modifier)
	{
		modifiers.Remove(modifier);
	}

	public void RampWeight(float time, float target, Ease ease)
	{
		if (weightTween != null)
		{
			weightTween.Kill();
		}
		// A new ramp kills the old one so two tweens never write weight at once; OnComplete drops
		// the reference so OnDestroy has nothing left to kill.
		weightTween = DOTween.To(() => weight, x => weight = x, target, time).SetEase(ease).OnComplete(() => weightTween = null);
	}

	public LayeredCamMgr.CamData GetData()
	{
		LayeredCamMgr.CamData data;
		data.pos = transform.position;
		data.rot = transform.rotation;
		data.FOV = cam.fieldOfView;
		data.orthoSize = cam.orthographicSize;
		for (int i = 0; i < modifiers.Count; ++i)
		{
			modifiers[i].Modify(ref data);
		}
		return data;
	}

	// The weighted mean of every enabled shot: each shot's share is its weight over the sum of the weights.
	public static bool Blend(out LayeredCamMgr.CamData result)
	{
		result = default(LayeredCamMgr.CamData);
		float total = 0f;
		// Drops entries whose object has been destroyed, which compare equal to null in Unity.
		sActiveShots.RemoveAll(s => s == null);
		for (int i = 0; i < sActiveShots.Count; ++i)
		{
			LayeredCamShot shot = sActiveShots[i];
			if (shot.weight <= 0f)
			{
				continue;
			}
			LayeredCamMgr.CamData data = shot.GetData();
			total += shot.weight;
			// Running blend: weights 1 and 3 give result = first pose, then Lerp(first, second,
			// 3/4), which is 1/4 of the first plus 3/4 of the second; the first positive shot is
			// copied whole.
			result = total == shot.weight ? data : LayeredCamMgr.CamData.Lerp(result, data, shot.weight / total);
		}
		// False when no shot has a positive weight, so the caller leaves the camera as it is.
		return total > 0f;
	}

	public static void AddSorted(List<LayeredCamShotModifier> list, LayeredCamShotModifier modifier)
	{
		// Adding a modifier that is already listed does nothing.
		if (list.Contains(modifier))
		{
			return;
		}
		int index = 0;
		// Walking past equal priorities with <= places a new modifier after the ones with the same
		// priority, so equal priorities keep the order in which they were added.
		while (index < list.Count && list[index].GetPriority() <= modifier.GetPriority())
		{
			++index;
		}
		list.Insert(index, modifier);
	}
}
