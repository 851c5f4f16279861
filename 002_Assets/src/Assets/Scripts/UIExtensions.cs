/*
 * Helpers for Unity UI: showing or hiding a CanvasGroup at once or with a DOTween fade, testing
 * whether an object can really be seen, getting or adding a component, and picking a random list
 * element. A fade-in takes input from its start, and a fade-out drops input only when the fade
 * completes.
 */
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

	// Visible: active, under no canvas that is off and no canvas group faded out (up to one that ignores its parents).
	public static bool IsVisibleInHierarchy(this GameObject gameObject)
	{
		if (!gameObject.activeInHierarchy)
		{
			return false;
		}
		bool groupsCount = true;
		for (Transform t = gameObject.transform; t != null; t = t.parent)
		{
			foreach (Canvas canvas in t.GetComponents<Canvas>())
			{
				if (!canvas.enabled)
				{
					return false;
				}
			}
			foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
			{
				if (groupsCount && group.enabled)
				{
					if (group.alpha <= 0f)
					{
						return false;
					}
					// Once an enabled group with ignoreParentGroups is passed, groups further up
					// stop counting, but a disabled canvas above still hides the object.
					groupsCount = !group.ignoreParentGroups;
				}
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
		// Random.Range with int bounds excludes the maximum, so every index from 0 to Count-1 can
		// be chosen.
		return list[Random.Range(0, list.Count)];
	}
}
