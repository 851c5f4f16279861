// Stands in for the DOTween library: the shortcut tweens on UI graphics (Image, RawImage, Text, TextMesh Pro text), canvas groups and sliders.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensionsUI
	{
		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return ShortcutExtensions.FloatTween(target, () => target.alpha, x => target.alpha = x, endValue, duration, false);
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return ShortcutExtensions.AlphaTween(target, () => target.color, x => target.color = x, endValue, duration);
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			return ShortcutExtensions.ColorTween(target, () => target.color, x => target.color = x, endValue, duration);
		}

		public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.FloatTween(target, () => target.value, x => target.value = x, endValue, duration, snapping);
		}
	}
}
