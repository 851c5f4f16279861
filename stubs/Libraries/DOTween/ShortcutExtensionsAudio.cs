// Stands in for the DOTween library: the shortcut tween on an audio source's volume.
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensionsAudio
	{
		public static Tweener DOFade(this AudioSource target, float endValue, float duration)
		{
			return ShortcutExtensions.FloatTween(target, () => target.volume, x => target.volume = x, endValue, duration, false);
		}
	}
}
