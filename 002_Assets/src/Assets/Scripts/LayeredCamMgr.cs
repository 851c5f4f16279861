/*
 * Drives the real camera from the weighted blend of the active LayeredCamShot components, then
 * applies its own modifiers in priority order and writes position, rotation, field of view and
 * orthographic size to the camera. Awake registers the component as the static Instance, and
 * OnDestroy clears Instance only if it still points here, so a newer manager is not unset.
 * Modifiers are added through LayeredCamShot.AddSorted, which keeps them ordered by priority and
 * skips duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class LayeredCamMgr : MonoBehaviour
{
	public struct CamData
	{
		public Vector3 pos;
		public Quaternion rot;
		public float FOV;
		public float orthoSize;

		/// <summary>
		/// Position, field of view and orthographic size are interpolated linearly, while rotation
		/// uses Slerp, so t = 0.5 gives the halfway rotation on the arc rather than a component
		/// average.
		/// </summary>
		public static CamData Lerp(CamData a, CamData b, float t)
		{
			CamData result;
			result.pos = Vector3.Lerp(a.pos, b.pos, t);
			result.rot = Quaternion.Slerp(a.rot, b.rot, t);
			result.FOV = Mathf.Lerp(a.FOV, b.FOV, t);
			result.orthoSize = Mathf.Lerp(a.orthoSize, b.orthoSize, t);
			return result;
		}
	}

	public static LayeredCamMgr Instance { get; private set; }

	private Camera cam;
	private readonly List<LayeredCamShotModifier> modifiers = new List<LayeredCamShotModifier>();

	void Awake()
	{
		cam = GetComponent<Camera>();
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void AddModifier(LayeredCamShotModifier modifier)
	{
		LayeredCamShot.AddSorted(modifiers, modifier);
	}

	public void RemoveModifier(LayeredCamShotModifier modifier)
	{
		modifiers.Remove(modifier);
	}

	void LateUpdate()
	{
		CamData data;
		// If no shot has a positive weight, Blend reports false and the camera keeps whatever it
		// had last frame.
		if (!LayeredCamShot.Blend(out data))
		{
			return;
		}
		// Manager modifiers run after the blend, on the combined result, while each shot's own
		// modifiers already ran inside GetData.
		for (int i = 0; i < modifiers.Count; ++i)
		{
			modifiers[i].Modify(ref data);
		}
		transform.position = data.pos;
		transform.rotation = data.rot;
		cam.fieldOfView = data.FOV;
		cam.orthographicSize = data.orthoSize;
	}
}
