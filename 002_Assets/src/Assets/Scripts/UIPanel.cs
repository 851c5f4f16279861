/*
 * A base for UI panels built on UIReactionRoot: each panel names its layer, registers with UIMgr
 * on Awake, and routes every open, close and resume through UIMgr so the layer rules apply.
 * Escape, whether from the key or from the panel's EscapeButton, closes panels above the Hud layer
 * unless a subclass overrides it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class UIPanel : UIReactionRoot
{
	public Button EscapeButton;

	bool mInitialized;

	public event Action<UIPanel> OnInitialized;
	public event Action OnExited;

	public abstract UIMgr.LayerNames Layer { get; }

	public bool isInitialized
	{
		get { return mInitialized; }
	}

	public bool Active
	{
		get { return Shown; }
	}

	// an open panel that blocks the world covers it as a covering layer does
	public bool BlockWorld { get; set; }

	public Camera ParticleCamera
	{
		get
		{
			Canvas canvas = GetComponentInChildren<Canvas>(true);
			return canvas != null ? canvas.worldCamera : null;
		}
	}

	protected override void Awake()
	{
		// Decides whether OnInitialized fires before or after the base Awake sets up the canvas.
		if (CanInitializeBeforeDisablingChildren())
		{
			MarkInitialized();
			base.Awake();
		}
		else
		{
			base.Awake();
			MarkInitialized();
		}
		if (EscapeButton != null)
		{
			EscapeButton.onClick.AddListener(OnEscapeButtonClicked);
		}
		UIMgr.Instance.Register(this);
	}

	protected virtual void OnDestroy()
	{
		// Skips unregistering when no UIMgr exists.
		if (UIMgr.exists)
		{
			UIMgr.Instance.Unregister(this);
		}
	}

	protected virtual bool CanInitializeBeforeDisablingChildren()
	{
		return true;
	}

	void MarkInitialized()
	{
		mInitialized = true;
		if (OnInitialized != null)
		{
			OnInitialized(this);
		}
	}

	public void Open()
	{
		UIMgr.Instance.Enter(this);
	}

	public void Close()
	{
		UIMgr.Instance.Exit(this);
	}

	protected override void SetEntered(bool entered)
	{
		if (entered)
		{
			// Going through UIMgr means that setting Entered also applies layer exclusivity and
			// cover.
			Open();
		}
		else
		{
			Close();
		}
	}

	public override void Resume()
	{
		Open();
	}

	public virtual Action Resumer()
	{
		return Open;
	}

	public virtual void OnEscapePressed()
	{
		if (Layer > UIMgr.LayerNames.Hud)
		{
			Close();
		}
	}

	internal void NotifyExited()
	{
		if (OnExited != null)
		{
			OnExited();
		}
	}

	void OnEscapeButtonClicked()
	{
		// A coroutine cannot start on an inactive object, so clicks made then are ignored.
		if (isActiveAndEnabled)
		{
			StartCoroutine(EscapeAfterOtherListeners());
		}
	}

	// The panel's own listeners on the escape button run first; escape only what they left open.
	IEnumerator EscapeAfterOtherListeners()
	{
		yield return Yielders.EndOfFrame;
		if (Entered)
		{
			OnEscapePressed();
		}
	}
}
