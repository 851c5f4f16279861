using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public static class UIExtensions
{
	public static void SetVisible(this CanvasGroup group, bool isVisible = true)
	{
		group.alpha = isVisible ? 1f : 0f;
		group.interactable = isVisible;
		group.blocksRaycasts = isVisible;
	}

	public static Tweener DOVisible(this CanvasGroup group, bool isVisible, float duration = 0.25f)
	{
		if (isVisible)
		{
			group.interactable = true;
			group.blocksRaycasts = true;
		}
		Tweener tween = group.DOFade(isVisible ? 1f : 0f, duration);
		if (!isVisible)
		{
			tween.OnComplete(() =>
			{
				group.interactable = false;
				group.blocksRaycasts = false;
			});
		}
		return tween;
	}

	public static bool IsVisibleInHierarchy(this GameObject gameObject)
	{
		if (!gameObject.activeInHierarchy)
		{
			return false;
		}
		for (Transform t = gameObject.transform; t != null; t = t.parent)
		{
			CanvasGroup group = t.GetComponent<CanvasGroup>();
			if (group != null && group.enabled)
			{
				if (group.alpha <= 0f)
				{
					return false;
				}
				if (group.ignoreParentGroups)
				{
					break;
				}
			}
		}
		for (Transform t = gameObject.transform; t != null; t = t.parent)
		{
			Canvas canvas = t.GetComponent<Canvas>();
			if (canvas != null)
			{
				return canvas.enabled;
			}
		}
		return true;
	}

	public static T FindOrCreate<T>(this Component component) where T : Component
	{
		T found = component.GetComponent<T>();
		if (found == null)
		{
			found = component.gameObject.AddComponent<T>();
		}
		return found;
	}

	public static T SelectRandom<T>(this IList<T> list)
	{
		if (list == null || list.Count == 0)
		{
			return default(T);
		}
		return list[Random.Range(0, list.Count)];
	}
}
