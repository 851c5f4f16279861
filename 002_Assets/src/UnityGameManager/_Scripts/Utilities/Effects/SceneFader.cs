using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System;

/// <summary>
/// Scene Fader - A simple component to aid in the fading  from one scene to the next. 
/// </summary>

[RequireComponent(typeof(CanvasScaler))]
[RequireComponent(typeof(Canvas), typeof(CanvasRenderer), typeof(CanvasGroup))]
public class SceneFader : SingletonMonoBehaviour<SceneFader, CreateOnRequest>
{
	private Canvas SceneFaderCanvas;            //Reference to our SceneFader Canvas
	private CanvasGroup sfCanvasGroup;          //Reference to our CanvasGroup on SceneFaderCanvas
	private Image sfImage;                      //Reference to the image being drawn
	/// <summary>
	/// A null list means not paused. While a list exists, FadeIn and FadeOut queue here instead of
	/// starting.
	/// </summary>
	private List<DelayedFade> fadeQueue = null; //List of faders to draw when no longer paused
	
	// Defined Delayed Faders
	// So that we don't overrun our faders
	private class DelayedFade
	{
		private float _fadeTime;
		private Color _color;
		private float _startIntensity;
		private float _targetIntensity;
		private bool _stayEnabled;
		private Ease _ease;
		private Action _action;
		public DelayedFade(float fadeTime, Color color, float startIntensity, float targetIntensity, bool stayEnabled, Ease ease, Action action)
		{
			_fadeTime = fadeTime;
			_color = color;
			_startIntensity = startIntensity;
			_targetIntensity = targetIntensity;
			_stayEnabled = stayEnabled;
			_ease = ease;
			_action = action;
		}
		
		/// <summary>
		/// A skipped fade still invokes its completion action, so code waiting on the callback
		/// carries on without the visual fade.
		/// </summary>
		public void Skip()
		{
			if(_action != null)
			{
				_action();
			}
		}
		
		public void Run()
		{
			instance.StartCoroutine(instance.FadeCoroutine(_fadeTime, _color, _startIntensity, _targetIntensity, _stayEnabled, _ease, _action));
		}
	}
	
	
	
	public override void Awake(){
		base.Awake();
		
		CreateFader();
		// no need to draw at first...
		SceneFaderCanvas.enabled = false;        
	}
	
	/// <summary>
	/// Creates the fader. 
	/// </summary>
	public void CreateFader(){
		
		// Get the SceneFader Panels
		
		GameObject go = this.gameObject;            // Get gameObject for caching
		go.name = "SceneFader";                     // Sets the name of the gameObject on the object for easy identification
		SceneFaderCanvas = go.gameObject.GetComponent<Canvas>();            // Save a reference to the attached Canvas
		SceneFaderCanvas.renderMode = RenderMode.ScreenSpaceOverlay;                // Always ScreenSpaceOverlay
		// At 100 it draws over ScreenSpaceOverlay canvases with a lower sorting order.
		SceneFaderCanvas.sortingOrder = 100;
		sfCanvasGroup = go.GetComponent<CanvasGroup>();    // Save reference to CanvasGroup
		sfCanvasGroup.alpha = 0;
		// Even while visible, the fader never takes input or blocks clicks.
		sfCanvasGroup.interactable = false;
		sfCanvasGroup.blocksRaycasts = false;
		sfImage = go.AddComponent<Image>();         // Draw an Image; this is the actual visible item...
		sfImage.color = Color.black;
	}
	
	public override void OnDestroy(){
	}
	
	
	/// <summary>
	/// Fade coroutine - Main method for fading from one color to another
	/// </summary>
	/// <param name="color">Color.</param>
	/// <param name="fadeTime">Fade time.</param>
	/// <param name="startIntensity">Start intensity.</param>
	/// <param name="targetIntensity">Target intensity.</param>
	/// <param name="stayEnabled">If set to <c>true</c> stay enabled the SceneFader when the coroutine completes; otherwise disable the scene fader.</param>
	public IEnumerator FadeCoroutine( float fadeTime, Color color, float startIntensity, float targetIntensity, bool stayEnabled = false, Ease ease = Ease.InOutCubic, Action a = null)
	{
		// Make sure we have all elements and components to draw...
		if( SceneFaderCanvas == null || sfCanvasGroup == null || sfImage == null)
		{
			Debug.LogError("SpaceCamera does not have Scene Fader components");
			// Kill the Co-Routine since we're lacking required components
			yield break;
		}
		
		// This works on the singleton instance, not necessarily on this component.
		instance.sfImage.color = color;
		// Enable the Panel
		instance.SceneFaderCanvas.enabled = true;
		
		// Set the starting alpha
		instance.sfCanvasGroup.alpha = startIntensity;
		
		// The tween runs on its own. The coroutine does not wait for the tween to finish; it just
		// waits the same fadeTime below before disabling.
		DOTween.To(() => instance.sfCanvasGroup.alpha, x => instance.sfCanvasGroup.alpha = x, targetIntensity, fadeTime).SetEase(ease);

		// Leave for a time while the alpha is set to one then disable
		yield return new WaitForSeconds(fadeTime);

		// FadeIn and FadeOut always pass false, so the canvas is hidden once their fade time ends.
		instance.SceneFaderCanvas.enabled = stayEnabled;
		
		if(a != null)
		{
			// The callback runs after the wait and after the canvas state is set.
			a();
		}
		
	}

	/// <summary>
	/// Fade in the specified fadeTime and color.
	/// </summary>
	/// <param name="fadeTime">Fade time.</param>
	/// <param name="color">Color.</param>
	public static void FadeIn(float fadeTime, Color color, Ease ease = Ease.InOutCubic, Action a = null)
	{
		if(instance.fadeQueue != null)
		{
			// A fade in goes from alpha 1 down to 0, uncovering the scene.
			instance.fadeQueue.Add(new DelayedFade(fadeTime, color, 1,0, false, ease, a));
		}
		else
		{
			instance.StartCoroutine(instance.FadeCoroutine(fadeTime, color, 1,0, false, ease,a));
		}
	}
	
	/// <summary>
	/// Fade out the specified fadeTime and color.
	/// </summary>
	/// <param name="fadeTime">Fade time.</param>
	/// <param name="color">Color.</param>
	public static void FadeOut(float fadeTime, Color color, Ease ease = Ease.InOutCubic, Action a = null)
	{
		if(instance.fadeQueue != null)
		{
			// A fade out goes from alpha 0 up to 1, covering the scene.
			instance.fadeQueue.Add(new DelayedFade(fadeTime, color, 0,1, false, ease,a));
		}
		else
		{
			instance.StartCoroutine(instance.FadeCoroutine(fadeTime, color, 0,1, false, ease,a));
		}
	}
	
	public static void SetPaused(bool paused)
	{
		// Pausing twice keeps the existing queue, and unpausing when not paused does nothing.
		if(paused && instance.fadeQueue == null)
		{
			instance.fadeQueue = new List<DelayedFade>();
		} else if (!paused && instance.fadeQueue != null)
		{
			// Run all but one (they can be skipped)
			for(int i=0; i < instance.fadeQueue.Count;i++)
			{
				// Only the last queued fade animates. Earlier ones just have their callbacks
				// invoked, in queue order. An empty queue does nothing.
				if( i == instance.fadeQueue.Count -1)
				{
					instance.fadeQueue[i].Run();
				}
				else 
				{
					instance.fadeQueue[i].Skip();
				}
			}
			// The queue is cleared so that later fades start immediately.
			instance.fadeQueue = null;
		}
	}
	
	/// <summary>
	/// Set the current fader canvas to a solid color; typically used for a fade effect 
	/// </summary>
	/// <param name="color">Color.</param>
	/// <param name="alpha">Alpha.</param>
	public static void DrawColor(Color color, float alpha = 1f)
	{
		// Ensure we aren't null
		if(instance.SceneFaderCanvas == null){
			// Only the canvas is checked; sfImage and sfCanvasGroup are assumed present.
			Debug.LogError("SceneFaderCanvas is null");
			return;
		}
		
		instance.sfImage.color = color;
		instance.sfCanvasGroup.alpha = alpha;
		instance.SceneFaderCanvas.enabled = true;
		
	}
	
	/// <summary>
	/// Disables the Scene Fader if it is enabled 
	/// </summary>
	public static void StopDrawing()
	{
		// There is no null check here, unlike DrawColor.
		instance.SceneFaderCanvas.enabled = false;
	}
}
