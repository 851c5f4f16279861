/*
 * A shared yes-or-no popup that callers set up through a chained Builder: they give it text,
 * callbacks, an optional reward list and fuel-tank items, then call Show, which gets the panel and
 * passes the builder to Set. Set copies everything onto the labels, shows exactly one of two
 * button groups and fills the item areas. Either button, or Escape for cancel, closes the panel
 * first and then runs the callback that was stored.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationPopupPanel : UIPanel
{
	[Serializable]
	public class ButtonGroup
	{
		public GameObject root;
		public Button confirmBtn;
		public Button cancelBtn;
		public TextMeshProUGUI confirmTxt;
		public TextMeshProUGUI cancelTxt;

		/// <summary>
		/// Hides or shows the group's root and both of its buttons together.
		/// </summary>
		internal void Show(bool shown)
		{
			root.SetActive(shown);
			confirmBtn.gameObject.SetActive(shown);
			cancelBtn.gameObject.SetActive(shown);
		}
	}

	public TextMeshProUGUI titleTxt;
	public TextMeshProUGUI messageTxt;
	public ButtonGroup normalConfirm;
	public ButtonGroup bigConfirm;
	public RewardScrollView rewardScrollView;
	public RectTransform fuelTankRoot;
	public ItemDisplay fuelItemPrefab;

	Action _onConfirm;
	Action _onCancel;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Confirmations; }
	}

	public static bool IsAvailable()
	{
		return UIMgr.Instance.CanGotoPanel<ConfirmationPopupPanel>();
	}

	public static Builder Build()
	{
		return new Builder();
	}

	protected override void Awake()
	{
		base.Awake();
		// Both groups share the same two handlers, so whichever group is visible leads to the same
		// stored callbacks; they are hooked up once, in Awake.
		foreach (ButtonGroup group in new[] { normalConfirm, bigConfirm })
		{
			group.confirmBtn.onClick.AddListener(OnConfirmClick);
			group.cancelBtn.onClick.AddListener(OnCancelClick);
		}
	}

	public override void OnEscapePressed()
	{
		OnCancelClick();
	}

	void OnConfirmClick()
	{
		// Taken into a local before Close, so the callback of the popup the player answered is the
		// one that runs, even if that callback opens another confirmation and Set overwrites the
		// field.
		Action onConfirm = _onConfirm;
		Close();
		if (onConfirm != null)
		{
			onConfirm();
		}
	}

	void OnCancelClick()
	{
		Action onCancel = _onCancel;
		Close();
		if (onCancel != null)
		{
			onCancel();
		}
	}

	void Set(Builder builder)
	{
		titleTxt.text = builder._title;
		messageTxt.text = builder._message;
		_onConfirm = builder._onConfirm;
		_onCancel = builder._onCancel;
		normalConfirm.Show(!builder._useBigConfirm);
		bigConfirm.Show(builder._useBigConfirm);
		// Only the visible group's labels are rewritten; the hidden group keeps whatever text it
		// had.
		ButtonGroup shown = builder._useBigConfirm ? bigConfirm : normalConfirm;
		shown.confirmTxt.text = builder._confirmText;
		shown.cancelTxt.text = builder._cancelText;
		SetItems(builder);
	}

	void SetItems(Builder builder)
	{
		// A null list hides the reward view, but an empty list still shows it, with nothing in it.
		rewardScrollView.gameObject.SetActive(builder._rewards != null);
		if (builder._rewards != null)
		{
			rewardScrollView.Set(builder._rewards.ToArray(), builder._animateRewards);
		}
		fuelTankRoot.ClearChildren();
		fuelTankRoot.gameObject.SetActive(builder._fuelComponents != null);
		if (builder._fuelComponents == null)
		{
			return;
		}
		foreach (FuelComponentDisplay component in builder._fuelComponents)
		{
			// Components with a tank quantity of zero or less get no display, so the tank area can
			// show with nothing in it.
			if (component.FuelTankQuantity > 0)
			{
				ItemDisplay display = Instantiate(fuelItemPrefab, fuelTankRoot, false);
				display.Set(component.Item, component.FuelTankQuantity, UIConfig.UIColor.White, component.FuelTankQuantity.ToString(), false);
			}
		}
	}

	public class Builder
	{
		internal string _title = string.Empty;
		internal string _message = string.Empty;
		/// <summary>
		/// Default button texts are looked up when the builder is created, so the language active
		/// at that moment is used.
		/// </summary>
		internal string _confirmText = LanguageManager.Get("Confirm");
		internal string _cancelText = LanguageManager.Get("Cancel");
		internal Action _onConfirm;
		internal Action _onCancel;
		internal bool _useBigConfirm;
		internal List<Reward> _rewards;
		internal bool _animateRewards;
		internal List<FuelComponentDisplay> _fuelComponents;

		public Builder Title(string title)
		{
			_title = title;
			return this;
		}

		public Builder TTitle(string titleKey, params object[] args)
		{
			// With no arguments the plain lookup is used, otherwise the formatted one.
			_title = args.Length == 0 ? LanguageManager.Get(titleKey) : LanguageManager.Get(titleKey, args);
			return this;
		}

		public Builder Message(string message)
		{
			_message = message;
			return this;
		}

		public Builder TMessage(string messageKey, params object[] args)
		{
			_message = args.Length == 0 ? LanguageManager.Get(messageKey) : LanguageManager.Get(messageKey, args);
			return this;
		}

		public Builder ConfirmText(string confirmText)
		{
			_confirmText = confirmText;
			return this;
		}

		public Builder CancelText(string cancelText)
		{
			_cancelText = cancelText;
			return this;
		}

		public Builder OnConfirm(Action onConfirm)
		{
			_onConfirm = onConfirm;
			return this;
		}

		public Builder OnCancel(Action onCancel)
		{
			_onCancel = onCancel;
			return this;
		}

		public Builder UseBigConfirm(bool useBigConfirm = true)
		{
			_useBigConfirm = useBigConfirm;
			return this;
		}

		public Builder Rewards(List<Reward> rewards, bool animate)
		{
			_rewards = rewards;
			_animateRewards = animate;
			return this;
		}

		public Builder FuelTank(List<FuelComponentDisplay> fuelComponents)
		{
			_fuelComponents = fuelComponents;
			return this;
		}

		public void Show()
		{
			UIMgr.Instance.EnsurePanel<ConfirmationPopupPanel>(OpenPanel);
		}

		void OpenPanel(ConfirmationPopupPanel panel)
		{
			// A newer confirmation replaces the one shown; the older one's callbacks are dropped.
			panel.Close();
			panel.Set(this);
			panel.Open();
		}
	}
}
