/*
 * Tracks whether a UI root is entered and whether it is hidden, shows its canvas only while both
 * allow it, and turns each change into ordered callbacks and UIReaction events. Shown means
 * entered and not hidden; Activate and Deactivate fire only when Shown changes, so Activate always
 * follows Enter or Show and Deactivate comes before Exit or Hide.
 */
using UnityEngine;

public class UIReactionRoot : MonoBehaviour
{
	bool mEntered;
	bool mHidden;
	bool mActive;
	UIReaction mReaction;
	Canvas mCanvas;

	public bool Entered
	{
		get { return mEntered; }
		set { SetEntered(value); }
	}

	public bool Shown
	{
		get { return mEntered && !mHidden; }
	}

	// A root draws through its own canvas: closed or covered, the canvas is off and its objects keep their state.
	protected virtual void Awake()
	{
		mReaction = GetComponent<UIReaction>();
		mCanvas = GetComponent<Canvas>();
		if (mCanvas == null)
		{
			mCanvas = gameObject.AddComponent<Canvas>();
		}
		mCanvas.enabled = Shown;
	}

	protected virtual void SetEntered(bool entered)
	{
		ApplyEntered(entered);
	}

	public virtual void Resume()
	{
		// The base version enters directly; UIPanel overrides SetEntered to go through UIMgr.
		Entered = true;
	}

	protected virtual void OnEnter()
	{
	}

	protected virtual void OnExit()
	{
	}

	protected virtual void OnShow()
	{
	}

	protected virtual void OnHide()
	{
	}

	protected virtual void OnActivate()
	{
	}

	protected virtual void OnDeactivate()
	{
	}

	internal void ApplyEntered(bool entered)
	{
		if (mEntered == entered)
		{
			return;
		}
		mEntered = entered;
		if (entered)
		{
			SetCanvasVisible(!mHidden);
			OnEnter();
			React(UIReaction.UIEventType.Enter);
			UpdateActive();
		}
		else
		{
			// On exit, Deactivate runs before OnExit and the canvas goes off last, mirroring the
			// order used on enter.
			UpdateActive();
			OnExit();
			React(UIReaction.UIEventType.Exit);
			SetCanvasVisible(false);
		}
	}

	internal void ApplyHidden(bool hidden)
	{
		if (mHidden == hidden)
		{
			return;
		}
		mHidden = hidden;
		// A root that is not entered only records the flag and raises nothing; the flag takes
		// effect on the next enter.
		if (!mEntered)
		{
			return;
		}
		SetCanvasVisible(!hidden);
		if (hidden)
		{
			UpdateActive();
			OnHide();
			React(UIReaction.UIEventType.Hide);
		}
		else
		{
			OnShow();
			React(UIReaction.UIEventType.Show);
			UpdateActive();
		}
	}

	void UpdateActive()
	{
		bool active = Shown;
		if (active == mActive)
		{
			return;
		}
		mActive = active;
		if (active)
		{
			OnActivate();
			React(UIReaction.UIEventType.Activate);
		}
		else
		{
			OnDeactivate();
			React(UIReaction.UIEventType.Deactivate);
		}
	}

	void React(UIReaction.UIEventType type)
	{
		if (mReaction != null)
		{
			mReaction.DoReaction(type);
		}
	}

	void SetCanvasVisible(bool visible)
	{
		if (mCanvas != null)
		{
			mCanvas.enabled = visible;
		}
	}
}
