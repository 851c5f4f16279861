/*
 * Sums the lengths of the clips in an array, skipping null entries; a null array gives 0.
 */
using UnityEngine;

namespace TelveVia
{
	public static class AnimationClipExtensions
	{
		public static float TotalClipLength(this AnimationClip[] clips)
		{
			float total = 0f;
			if (clips == null)
			{
				return total;
			}
			for (int i = 0; i < clips.Length; i++)
			{
				if (clips[i] != null)
				{
					total += clips[i].length;
				}
			}
			return total;
		}
	}
}
