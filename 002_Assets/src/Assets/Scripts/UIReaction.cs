/*
 * Animates a UI element and plays its sounds for six event types, taking per-event settings from a
 * UITransitionSet and a UISoundSet. DoReaction tweens fade, position, pivot and scale, optionally
 * after a delay, while ResetToState snaps straight to the end state with no tweens. Each reaction
 * re-raises what it does through OnEvent and OnReset, and child reactions subscribe to their
 * parent's events in OnEnable, so one call at the top cascades down the hierarchy. Awake wires the
 * parent, adds a CanvasGroup when any transition fades, creates background audio sources and
 * places the element at its exit state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

using DG.Tweening;

public class UIReaction : MonoBehaviour
{
	public enum UIEventType
	{
		Enter,
		Exit,
		Show,
		Hide,
		Activate,
		Deactivate
	}

	[System.Serializable]
	public class ActionSet
    {
		public UnityEngine.Events.UnityEvent enter;
		public UnityEngine.Events.UnityEvent exit;
		public UnityEngine.Events.UnityEvent show;
		public UnityEngine.Events.UnityEvent hide;
		public UnityEngine.Events.UnityEvent activate;
		public UnityEngine.Events.UnityEvent deactivate;
    }

	public ActionSet actions = new ActionSet();

	/// <summary>
	/// Raised once this element's tweens have started, carrying the transition time (0 when no
	/// transition applies); children receive it as parentDelay.
	/// </summary>
	public event Action<UIEventType, float> OnEvent;
	public event Action<UIEventType, bool> OnReset;

	public UIReaction parentReaction;
	public UITransitionSet reactionSet;
	public UISoundSet soundSet;
	public UIPanel panel;
	public bool ignoreTimeScale;
	[Tooltip("If you have a parent reaction, at what point in it's reaction animation do you trigger (0 = immediate, 1 = and the end)")]
	[Range(0, 1)]
	public float sequenceDelay;
	[Tooltip("Additional delay in seconds before triggering")]
	public float delayTime;

	private Canvas mCanvas;
	private CanvasGroup mCanvasGroup;
	private RectTransform mRectTransform;

	private AudioSource mAudioSource;
	private AudioSource[] mBackgroundAudioSources;

	/// <summary>
	/// True while DelayReaction waits, so isRunning reports busy before any tween exists.
	/// </summary>
	private bool inDelay = false;

	/// <summary>
	/// Each reference is non-null only while its tween runs; OnComplete callbacks and the reset
	/// paths null them, and isRunning reads all four.
	/// </summary>
	private Tween fadeTween;
	private Tween positionTween;
	private Tween pivotTween;
	private Tween scaleTween;

	//===========================================================================
	//= Unity methods ==---------------------------------------------------------
	//===========================================================================
	public bool HasFade()
    {
		// Reports true when no transition set is assigned, though Awake returns before calling it
		// in that case.
		if (reactionSet == null)
			return true;

		// True when any of the six transitions exists and fades; Awake uses this to decide whether
		// a CanvasGroup is needed.
		return (reactionSet.activateTransition != null && reactionSet.activateTransition.fade != UITransition.FadeType.NoFade) ||
			(reactionSet.deactivateTransition != null && reactionSet.deactivateTransition.fade != UITransition.FadeType.NoFade) ||
			(reactionSet.enterTransition != null && reactionSet.enterTransition.fade != UITransition.FadeType.NoFade) ||
			(reactionSet.exitTransition != null && reactionSet.exitTransition.fade != UITransition.FadeType.NoFade) ||
			(reactionSet.showTransition != null && reactionSet.showTransition.fade != UITransition.FadeType.NoFade) ||
			(reactionSet.hideTransition != null && reactionSet.hideTransition.fade != UITransition.FadeType.NoFade);
    }

    private void OnEnable()
    {
        // Awake runs before OnEnable, so a parent found there is already set; the matching
        // unsubscribe in OnDisable stops a disabled child from reacting.
        if (parentReaction != null)
        {
            parentReaction.OnEvent += DoReaction;
			parentReaction.OnReset += ResetToState;
        }
    }

    private void OnDisable()
    {
        if (parentReaction != null)
        {
            parentReaction.OnEvent -= DoReaction;
			parentReaction.OnReset -= ResetToState;
        }
    }

	private void SetGOActive(bool val)
    {
		// Toggles the panel's children, not the panel itself, and does nothing until the panel
		// reports it is initialized.
		if (panel != null && panel.isInitialized)
        {
			for (int i = 0; i < panel.transform.childCount; ++i)
            {
				panel.transform.GetChild(i).gameObject.SetActive(val);
            }
        }
    }

    private void SetVisibility(bool val, bool doScale = false)
    {
        if (mCanvas != null)
            mCanvas.enabled = val;

		if (panel != null && panel.ParticleCamera)
			panel.ParticleCamera.enabled = val;
		
		// When the group is fully transparent, the scale is reset to one.
		if (doScale && mCanvasGroup != null)
        {
			if (mCanvasGroup.alpha == 0)
				mRectTransform.localScale = Vector3.one;
        }
    }

    private void Awake()
    {
        mCanvas = GetComponent<Canvas>();
        mCanvasGroup = GetComponent<CanvasGroup>();
        mRectTransform = GetComponent<RectTransform>();
		panel = GetComponent<UIPanel>();
		
        // An explicit parentReaction or a UIReactionRoot on this object skips the search. Starting
        // at the parent transform keeps this object's own UIReaction from being found. The result
        // is adopted only if it has no parent, or its parent is on its own GameObject.
        if (transform.parent != null && parentReaction == null &&
			GetComponent<UIReactionRoot>() == null)
        {
            UIReaction reaction = transform.parent.GetComponentInParent<UIReaction>();
            if (reaction != null)
				if (reaction.parentReaction == null || reaction.parentReaction.gameObject == reaction.gameObject)
					parentReaction = transform.parent.GetComponentInParent<UIReaction>();
        }
		
        // Without a transition set, no CanvasGroup, audio sources or exit offset are set up.
        if (reactionSet == null)
            return;

		// A CanvasGroup added here starts at alpha 0 with the canvas disabled, so fading elements
		// begin hidden until an entering reaction runs.
		if (mCanvasGroup == null && HasFade())
        {
            mCanvasGroup = gameObject.AddComponent<CanvasGroup>();
            mCanvasGroup.alpha = 0;
			SetVisibility(false);
        }

		if (soundSet != null)
        {
			mAudioSource = this.FindOrCreate<AudioSource>();
			
			if (soundSet.backgroundAudio.backgroundTracks != null)
			{
				if (soundSet.backgroundAudio.backgroundTracks.Length > 0)
				{
					// One looping, silent source per track; index i must match
					// backgroundTracks[i], which ResetToState and InvokeReaction rely on.
					mBackgroundAudioSources = new AudioSource[soundSet.backgroundAudio.backgroundTracks.Length];
					
					for (int i = 0; i < mBackgroundAudioSources.Length; ++i)
					{
						mBackgroundAudioSources[i] = gameObject.AddComponent<AudioSource>();
						mBackgroundAudioSources[i].volume = 0;
						mBackgroundAudioSources[i].loop = true;
					}
				}
			}
		}
		
        // Puts the element in its exited state at start: the exit offset is added to the local
        // position and the exit pivot is applied.
        if (reactionSet.exitTransition != null)
        {
            if (reactionSet.exitTransition.position != Vector3.zero)
                transform.localPosition += reactionSet.exitTransition.position;

            if (reactionSet.exitTransition.doPivot)
                mRectTransform.pivot = reactionSet.exitTransition.pivot;
        }
    }
	
	//===========================================================================
	//= Private methods ==--------------------------------------------------------
	//===========================================================================
	private void GetTransitionFromEnum(UIEventType type, out UITransition trans, out AudioClip clip, out UnityEngine.Events.UnityEvent e, out bool entering, out UISoundSet.BackgroundAudio backgroundAudio)
	{
		// entering is true only for Enter, Show and Activate, and background audio is returned
		// only for Enter and Exit. With no reactionSet every output is null, so neither clip nor
		// UnityEvent fires.
		entering = false;
		backgroundAudio = null;
		if (reactionSet == null)
		{
			trans = null;
            e = null;
			clip = null;
			return;
		}
		
		switch (type)
		{
		case UIEventType.Enter:
			trans = reactionSet.enterTransition;
			e = actions.enter;
			entering = true;
			clip = soundSet == null ? null : soundSet.enter;
			backgroundAudio = soundSet == null ? null : soundSet.backgroundAudio;
			break;
		case UIEventType.Exit:
			trans = reactionSet.exitTransition;
			e = actions.exit;
			clip = soundSet == null ? null : soundSet.exit;
			backgroundAudio = soundSet == null ? null : soundSet.backgroundAudio;
			break;
		case UIEventType.Show:
			trans = reactionSet.showTransition;
			e = actions.show;
			entering = true;
			clip = soundSet == null ? null : soundSet.show;
			break;
		case UIEventType.Hide:
			trans = reactionSet.hideTransition;
			e = actions.hide;
			clip = soundSet == null ? null : soundSet.hide;
			break;
		case UIEventType.Activate:
			trans = reactionSet.activateTransition;
			e = actions.activate;
			entering = true;
			clip = soundSet == null ? null : soundSet.activate;
			break;
		case UIEventType.Deactivate:
			trans = reactionSet.deactivateTransition;
			e = actions.deactivate;
			clip = soundSet == null ? null : soundSet.deactivate;
			break;
		default:
			trans = null;
			e = null;
			clip = null;
			break;
		}
	}
	
	//===========================================================================
	public void ResetToState(UIEventType type, bool fireEvent = false)
    {
		UITransition t;
		AudioClip clip;
		UnityEngine.Events.UnityEvent e;
		bool entering = false;
		UISoundSet.BackgroundAudio backgroundAudio;
		GetTransitionFromEnum(type, out t, out clip, out e, out entering, out backgroundAudio);

		// Children are told to reset before this element changes, and the UnityEvent fires only
		// when fireEvent is true.
		if (t == null)
		{
			if (OnReset != null)
				OnReset(type, fireEvent);

			if (e != null && fireEvent)
				e.Invoke();

			return;
		}

		if (OnReset != null)
			OnReset(type, fireEvent);

		// Background tracks jump straight to full volume or to stopped, after any running volume
		// fade is killed.
		if (backgroundAudio != null && backgroundAudio.backgroundTracks != null)
		{
			for (int i = 0; i < backgroundAudio.backgroundTracks.Length; ++i)
			{
				mBackgroundAudioSources[i].DOKill();
				mBackgroundAudioSources[i].outputAudioMixerGroup = backgroundAudio.backgroundGroup;
				mBackgroundAudioSources[i].clip = backgroundAudio.backgroundTracks[i].clip;
				if (entering)
				{
					mBackgroundAudioSources[i].Play();
					mBackgroundAudioSources[i].volume = 1;
				}
				else
				{
					mBackgroundAudioSources[i].Stop();
				}
			}
		}

		// Alpha is set before the scale step below, so an exit reset with a fade leaves alpha 0
		// and that step restores scale one instead of the target.
		if (t.fade != UITransition.FadeType.NoFade)
		{
			KillTween(fadeTween);
			fadeTween = null;
			mCanvasGroup.alpha = entering ? 1 : 0;
			SetVisibility(entering, t.doScale);
            if (type == UIEventType.Enter || type == UIEventType.Exit)
                SetGOActive(entering);

		}
		if (t.position != Vector3.zero)
		{
			KillTween(positionTween);
			positionTween = null;
			// Sets the world position to t.position, whereas Awake offsets the local position.
			mRectTransform.position = t.position;
		}
		if (t.doPivot)
		{
			KillTween(pivotTween);
			pivotTween = null;
			mRectTransform.pivot = t.pivot;
		}
		if (t.doScale)
		{
			KillTween(scaleTween);
			scaleTween = null;
			// Each axis is clamped to at least 0.01, so for example a scale of (0, 0, 1) becomes
			// (0.01, 0.01, 1).
			float x = Mathf.Max(0.01f, t.scale.x);
			float y = Mathf.Max(0.01f, t.scale.y);
			float z = Mathf.Max(0.01f, t.scale.z);

			if (mCanvasGroup != null && mCanvasGroup.alpha == 0f)
            {
				mRectTransform.localScale = Vector3.one;
            }
			else
            {
				mRectTransform.localScale = new Vector3(x, y, z);
			}
		}

		if (e != null && fireEvent)
			e.Invoke();
	}

	//===========================================================================
	public void DoReaction(UIEventType type, float parentDelay = 0)
    {
		UITransition t;
		AudioClip clip;
		UnityEngine.Events.UnityEvent e;
		bool entering = false;
		UISoundSet.BackgroundAudio backgroundAudio;
		GetTransitionFromEnum(type, out t, out clip, out e, out entering, out backgroundAudio);

		// With no delay the reaction runs within this call. Otherwise the transition, clip and
		// event are resolved now and applied after the wait.
		if (sequenceDelay <= 0 && delayTime <= 0)
        {
			InvokeReaction(type, t, clip, e, entering, backgroundAudio);
        }
        else
		{
			inDelay = true;
			// The wait is a fraction of the parent's transition time plus a fixed offset: a parent
			// time of 0.4 s, sequenceDelay 0.5 and delayTime 0.1 give 0.3 s.
			StartCoroutine(DelayReaction(type, sequenceDelay * parentDelay + delayTime, t, clip, e, entering, backgroundAudio));
		}
	}

	//===========================================================================
	//= Coroutines ==------------------------------------------------------------
	//===========================================================================
	private IEnumerator DelayReaction(UIEventType type, float delay, UITransition trans, AudioClip clip, UnityEngine.Events.UnityEvent e, bool entering, UISoundSet.BackgroundAudio backgroundAudio)
	{
		// WaitForSeconds counts scaled time, whatever ignoreTimeScale is set to.
		yield return new WaitForSeconds(delay);

		inDelay = false;
		InvokeReaction(type, trans, clip, e, entering, backgroundAudio);
	}
	
	//===========================================================================
	//= TWEEN FUNCTIONS ==-------------------------------------------------------
	//===========================================================================
	private void InvokeReaction(UIEventType type, UITransition t, AudioClip clip, UnityEngine.Events.UnityEvent e, bool entering, UISoundSet.BackgroundAudio backgroundAudio)
	{
		// The one-shot clip plays even when no transition is defined.
		if (clip != null)
			mAudioSource.PlayOneShot(clip);
		
		// Without a transition the children are still notified, with zero time, so they react
		// without waiting on this element.
		if (t == null)
		{
			if (OnEvent != null)
				OnEvent(type, 0);

			if (e != null)
				e.Invoke();

			return;
		}

		if (backgroundAudio != null && backgroundAudio.backgroundTracks != null)
		{
			for (int i = 0; i < backgroundAudio.backgroundTracks.Length; ++i)
			{
				AudioSource as_ = mBackgroundAudioSources[i];
				as_.DOKill();
				as_.outputAudioMixerGroup = backgroundAudio.backgroundGroup;
				as_.clip = backgroundAudio.backgroundTracks[i].clip;
				if (entering)
				{
					as_.Play();
					as_.DOFade(1, backgroundAudio.backgroundTracks[i].fadeIn);
				}
				else
				{
					// Fades out over the track's fadeOut seconds and stops the source only when
					// that fade completes; DOKill above cancels a fade still in progress.
					as_.DOFade(0, backgroundAudio.backgroundTracks[i].fadeOut).OnComplete(() =>
					{
						as_.Stop();
					});
				}
			}
		}

		if (t.fade != UITransition.FadeType.NoFade)
		{
			KillTween(fadeTween);
			fadeTween = null;
			// An entering element is made visible before its fade so the fade-in can be seen; an
			// exiting one stays visible until its fade completes.
			if (entering)
			{
                SetVisibility(true, t.doScale);
                if (type == UIEventType.Enter || type == UIEventType.Exit)
                    SetGOActive(true);
			}
			
			// InstantAtEnd snaps alpha. Entering sets alpha to 1 at once. Exiting uses a
			// zero-length tween delayed by t.time, so alpha drops to 0 and the element hides once
			// the transition time has passed.
			if (t.fade == UITransition.FadeType.InstantAtEnd)
			{
                if (entering)
                {
                    mCanvasGroup.alpha = 1;
                    SetVisibility(true, t.doScale);
                    if (type == UIEventType.Enter || type == UIEventType.Exit)
                        SetGOActive(true);
                }
                else
                {
                    fadeTween = DOTween.To(() => mCanvasGroup.alpha, x => mCanvasGroup.alpha = x, entering ? 1 : 0, 0).SetDelay(t.time).SetUpdate(ignoreTimeScale).OnComplete(() =>
                    {
                        fadeTween = null;
                        if (!entering)
                        {
                            SetVisibility(false, t.doScale);
                            if (type == UIEventType.Enter || type == UIEventType.Exit)
                                SetGOActive(false);
                        }
                    });
                }
            }
			else
			{
				fadeTween = DOTween.To(() => mCanvasGroup.alpha, x => mCanvasGroup.alpha = x, entering ? 1 : 0, t.time).SetUpdate(ignoreTimeScale).SetEase(t.fadeCurve).OnComplete(() =>
				{
					fadeTween = null;
					if (!entering)
                    {
                        SetVisibility(false, t.doScale);
                        if (type == UIEventType.Enter || type == UIEventType.Exit)
                            SetGOActive(false);
                    }
				});
			}
		}
		if (t.position != Vector3.zero)
		{
			KillTween(positionTween);
			// Tweens from the current world position, so a tween killed midway is continued
			// smoothly toward the new target.
			positionTween = DOTween.To(() => mRectTransform.position, x => mRectTransform.position = x, t.position, t.time).SetUpdate(ignoreTimeScale).SetEase(t.positionCurve).OnComplete(() =>
			{
				positionTween = null;
			});
		}
		if (t.doPivot)
		{
			KillTween(pivotTween);
			pivotTween = DOTween.To(() => mRectTransform.pivot, x => mRectTransform.pivot = x, t.pivot, t.time).SetUpdate(ignoreTimeScale).SetEase(t.pivotCurve).OnComplete(() =>
			{
				pivotTween = null;
			});
		}
		if (t.doScale)
		{
			KillTween(scaleTween);
			float x = Mathf.Max(0.01f, t.scale.x);
			float y = Mathf.Max(0.01f, t.scale.y);
			float z = Mathf.Max(0.01f, t.scale.z);
			
			// Scale jumps to fromScale first, so every scale tween starts from the same size
			// rather than the current one.
			mRectTransform.localScale = t.fromScale;
			scaleTween = DOTween.To(() => mRectTransform.localScale, v => mRectTransform.localScale = v, new Vector3(x, y, z), t.time).SetUpdate(ignoreTimeScale).SetEase(t.scaleCurve).OnComplete(() =>
			{
				scaleTween = null;
			});
		}

		// Children are notified after this element's tweens start, and they receive t.time as
		// their parentDelay.
		if (OnEvent != null)
			OnEvent(type, t.time);
		
		if (e != null)
			e.Invoke();
	}

	//===========================================================================
	public bool isRunning()
    {
		// Only the delay and the four transform and fade tweens count; background audio fades are
		// not tracked.
		return inDelay || fadeTween != null || positionTween != null || pivotTween != null || scaleTween != null;
    }

	//===========================================================================
	private void KillTween(Tween t)
    {
		// Kill(false) stops without jumping to the end value, so the property stays where it was
		// and the next tween starts from there.
		if (t != null)
			t.Kill(false);
	}

}
