// Stands in for the DOTween library: the shortcut tweens on materials and cameras.
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensionsRendering
	{
		public static Tweener DOColor(this Material target, Color endValue, float duration)
		{
			return ShortcutExtensions.ColorTween(target, () => target.color, x => target.color = x, endValue, duration);
		}

		/// <summary>
		/// Neither this overload nor DOFloat checks HasProperty; DOTween returns null for a
		/// property the material lacks.
		/// </summary>
		public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
		{
			return ShortcutExtensions.ColorTween(target, () => target.GetColor(property), x => target.SetColor(property, x), endValue, duration);
		}

		public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
		{
			return ShortcutExtensions.FloatTween(target, () => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration, false);
		}

		public static Tweener DOColor(this Camera target, Color endValue, float duration)
		{
			return ShortcutExtensions.ColorTween(target, () => target.backgroundColor, x => target.backgroundColor = x, endValue, duration);
		}
	}
}
