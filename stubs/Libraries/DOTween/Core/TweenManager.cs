// Stands in for the DOTween library: the list of running tweens, advanced once per engine frame by DOTweenComponent.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
	internal static class TweenManager
	{
		static readonly List<Tween> sTweens = new List<Tween>();
		static DOTweenComponent sComponent;
		internal static System.Random random = new System.Random(0);

		static TweenManager()
		{
			EngineLoop.onReset += Clear;
		}

		internal static void Add(Tween tween)
		{
			tween.createdFrame = Time.frameCount;
			sTweens.Add(tween);
			if (sComponent == null)
			{
				var go = new GameObject("[DOTween]");
				go.hideFlags = HideFlags.HideAndDontSave;
				UnityEngine.Object.DontDestroyOnLoad(go);
				sComponent = go.AddComponent<DOTweenComponent>();
			}
		}

		internal static void Remove(Tween tween)
		{
			sTweens.Remove(tween);
		}

		internal static void Update()
		{
			float scaled = Time.deltaTime * DOTween.timeScale;
			float unscaled = Time.unscaledDeltaTime * DOTween.timeScale;
			int frame = Time.frameCount;
			foreach (var tween in sTweens.ToArray())
			{
				if (!tween.active || tween.parent != null || tween.createdFrame >= frame)
				{
					continue;
				}
				var unityTarget = tween.target as UnityEngine.Object;
				if (!ReferenceEquals(unityTarget, null) && unityTarget == null)
				{
					tween.KillInternal();
					continue;
				}
				if (tween.playing && !tween.complete)
				{
					tween.Advance(tween.independentUpdate ? unscaled : scaled);
				}
			}
		}

		internal static List<Tween> Find(object targetOrId)
		{
			var found = new List<Tween>();
			if (targetOrId == null)
			{
				return found;
			}
			foreach (var tween in sTweens)
			{
				if (tween.active && tween.parent == null && (Same(tween.id, targetOrId) || Same(tween.target, targetOrId)))
				{
					found.Add(tween);
				}
			}
			return found;
		}

		static bool Same(object a, object b)
		{
			return a != null && (ReferenceEquals(a, b) || a.Equals(b));
		}

		internal static void Invoke(TweenCallback callback)
		{
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static void Failed(Tween tween, Exception e)
		{
			Debug.LogWarning("DOTween: a tween's getter or setter failed, the tween is killed: " + e);
			tween.KillRoot();
		}

		static void Clear()
		{
			foreach (var tween in sTweens)
			{
				tween.active = false;
			}
			sTweens.Clear();
			sComponent = null;
			random = new System.Random(0);
			DOTween.timeScale = 1f;
		}
	}
}
