using UnityEngine;

public class UIReactionRoot : MonoBehaviour
{
	bool mEntered;
	bool mHidden;
	bool mActive;
	UIReaction mReaction;

	public bool Entered
	{
		get { return mEntered; }
		set { SetEntered(value); }
	}

	public bool Shown
	{
		get { return mEntered && !mHidden; }
	}

	protected virtual void Awake()
	{
		mReaction = GetComponent<UIReaction>();
		if (!mEntered)
		{
			SetContentActive(false);
		}
	}

	protected virtual void SetEntered(bool entered)
	{
		ApplyEntered(entered);
	}

	public virtual void Resume()
	{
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
			SetContentActive(true);
			SetCanvasVisible(!mHidden);
			OnEnter();
			React(UIReaction.UIEventType.Enter);
			UpdateActive();
		}
		else
		{
			UpdateActive();
			OnExit();
			React(UIReaction.UIEventType.Exit);
			if (!FadesOut())
			{
				SetContentActive(false);
			}
		}
	}

	internal void ApplyHidden(bool hidden)
	{
		if (mHidden == hidden)
		{
			return;
		}
		mHidden = hidden;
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

	// A panel's reaction that fades the content out deactivates it itself when the fade ends.
	bool FadesOut()
	{
		return mReaction != null && mReaction.panel != null && mReaction.reactionSet != null && mReaction.reactionSet.exitTransition != null &&
			mReaction.reactionSet.exitTransition.fade != UITransition.FadeType.NoFade;
	}

	void SetContentActive(bool active)
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(active);
		}
	}

	void SetCanvasVisible(bool visible)
	{
		Canvas canvas = GetComponent<Canvas>();
		if (canvas != null)
		{
			canvas.enabled = visible;
		}
	}
}
