/*
 * Sector map camera that shows only the warp layer while in warp, then restores its mask.
 */
using UnityEngine;

public class SpaceCamera : SectorMapCamera
{
	public int warpLayer = 27;

	private bool inWarp;
	private int normalCullingMask;

	public void SetWarp(bool warp)
	{
		// A repeat of SetWarp(true) would otherwise save the warp mask as normal.
		if (warp == inWarp)
		{
			return;
		}
		inWarp = warp;
		if (warp)
		{
			normalCullingMask = cam.cullingMask;
			cam.cullingMask = 1 << warpLayer;
		}
		else
		{
			cam.cullingMask = normalCullingMask;
		}
	}

	protected override bool IsOrganizedInHierarchy()
	{
		return false;
	}
}
