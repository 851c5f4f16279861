/*
 * Sun light of a scene: found but never created on request, left in place and not kept across
 * scene loads.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class SunLight : SingletonMonoBehaviour<SunLight, DontCreateOnRequest>
{
	public Color ambientColor = new Color(0.1f, 0.1f, 0.12f, 1f);

	public Light mLight { get; private set; }

	public override void Awake()
	{
		base.Awake();
		mLight = GetComponent<Light>();
	}

	protected override bool IsOrganizedInHierarchy()
	{
		return false;
	}

	protected override bool IsDontDestroyOnLoad()
	{
		return false;
	}
}
