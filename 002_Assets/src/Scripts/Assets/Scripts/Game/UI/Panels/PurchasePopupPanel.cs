/*
 * A purchase gate that decides whether a cost is paid silently, confirmed, covered by a currency
 * exchange, blocked by a limit, or redirected to the store or another panel. The nested Builder
 * collects the cost, message, exchange currency and flags. Its Show either runs the completion
 * action at once or hands UIMgr.EnsurePanel a setup delegate that fills the panel's public fields
 * and opens it. OnEnter then picks one handler in a fixed priority order, and each handler sets
 * the texts and replaces _onConfirm, the single action the confirm button runs. While the panel is
 * open, a coroutine refreshes a currency timer every second, and OnExit stops it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PurchasePopupPanel : UIPanel
{
	public TextMeshProUGUI titleTxt;
	public TextMeshProUGUI timerTxt;
	public TextMeshProUGUI initialTxt;
	public GameObject contentObj;
	public CanvasGroup contentGroup;
	public TextMeshProUGUI obtainCountTxt;
	public WebSprite targetCurrencyImg;
	public BuyButton watchVideoBtn;
	public RectTransform watchVideoContainer;
	public BuyButton confirmBtn;
	public Button cancelBtn;
	/// <summary>
	/// When this is not Invalid, OnEnter takes the direct-exchange path, and the timer uses this
	/// currency ahead of originalCost.
	/// </summary>
	public Currency exchangeCurrency = Currency.Invalid;
	public Cost originalCost;
	/// <summary>
	/// Checked first in OnEnter, so it wins over every other path, even when an exchange currency
	/// is also set.
	/// </summary>
	public bool vipLimitHit;
	public TextMeshProUGUI exchangeLimitTxt;

	/// <summary>
	/// Builder.Show replaces this with the caller's action; the default only logs.
	/// </summary>
	public Action onCompletion = () => { NullOnCompletion(); };
	/// <summary>
	/// The confirm button's only action; OnEnter resets it to Close before a handler replaces it.
	/// </summary>
	private Action _onConfirm;
	/// <summary>
	/// Shared by DisplayExchange and ShowVipLimitMessage, and each of them clears it by setting
	/// Length to 0 before appending.
	/// </summary>
	private StringBuilder _stringBuilder = new StringBuilder();

	public GameObject offerObj;
	public LayoutInsert storeLayout;
	public Vector2 gridSize;
	public int gutterSize;
	public GameObject confirmObj;

	// Start is called before the first frame update
	void Start()
	{
		cancelBtn.onClick.AddListener(OnCancelClick);
		confirmBtn.button.onClick.AddListener(OnConfirmClick);
		disableTimerText = false;

		bool video = false;
		watchVideoContainer.gameObject.SetActive(video);

		ImageRef imgRef = new ImageRef("video_icon", "atlas_stt_icons_info");
		watchVideoBtn.SetManual("100 credits", LanguageManager.Get("WarpWatchVideo"), imgRef);
		watchVideoBtn.button.onClick.AddListener(OnWatchVideoClick);
	}

	public override UIMgr.LayerNames Layer
	{
		get
		{
			return UIMgr.LayerNames.PopupInner;
		}
	}

	#region Timer
	/// <summary>
	/// Write-only. Null, empty, or disableTimerText hides the timer label instead of showing the
	/// value.
	/// </summary>
	public string TimerText
	{
		set
		{
			//account for non-timed exchange currency
			if (string.IsNullOrEmpty(value) || disableTimerText)
			{
				timerTxt.gameObject.SetActive(false);
			}
			else
			{
				timerTxt.gameObject.SetActive(true);
				timerTxt.text = value;
			}
		}
	}

	/// <summary>
	/// Priority is the exchange currency, then the original cost's currency, then Invalid when
	/// neither is set.
	/// </summary>
	private Currency GetTimerCurrency()
	{
		if (exchangeCurrency != Currency.Invalid)
		{
			return exchangeCurrency;
		}
		else if (originalCost != null)
		{
			return originalCost.Currency;
		}
		else
		{
			return Currency.Invalid;
		}
	}

	/// <summary>
	/// Updates the timer text display and returns TRUE if a timer text was provided
	/// </summary>
	private bool UpdateTimerText()
	{
		Currency currency = GetTimerCurrency();
		string text = Account.Instance.CurrencyTimerText(currency);
		// An assignment expression yields the assigned value, so this tests the fetched text
		// itself. An empty string still counts as provided, so the coroutine runs while the label
		// stays hidden.
		return (TimerText = text) != null;
	}

	/// <summary>
	/// Loops forever and relies on StopAllCoroutines in OnExit to end it.
	/// </summary>
	private IEnumerator UpdateTimerEverySecond()
	{
		while (true)
		{
			yield return Yielders.Seconds(1.0f);
			UpdateTimerText();
		}
	}
	#endregion

	public static void OpenExchange(Currency currency, string extraMessage = "")
	{
		Build().
			Exchange(currency).
			Message(extraMessage).
			Show();
	}

	/// <summary>
	/// Handlers are tried in order: VIP limit, direct exchange, non-empty builder message, large
	/// premium cost, otherwise insufficient funds. The message test works because Builder.Show
	/// copies its message into initialTxt before opening.
	/// </summary>
	protected override void OnEnter()
	{
		base.OnEnter();

		_onConfirm = Close;

		if (vipLimitHit)
		{
			ShowVipLimitMessage(LanguageManager.Get("VipLimitTitle"), initialTxt.text);
		}
		else if (exchangeCurrency != Currency.Invalid)
		{
			HandleDirectExchange();
		}
		else if (initialTxt.text != string.Empty)
		{
			HandleConfirmation();
		}
		else if (ShowPurchaseConfirmationPopup(originalCost))
		{
			HandleDilithiumConfirmation();
		}
		else
		{
			HandleInsufficientFunds();
		}

		// The refresh coroutine starts only when the first lookup returned text, so costs without
		// a timer get no coroutine.
		if (UpdateTimerText())
		{
			StartCoroutine(UpdateTimerEverySecond());
		}
	}

	/// <summary>
	/// Either turns the panel into a second "are you sure" step whose confirm runs purchase, or
	/// runs purchase immediately when the cost is under the threshold.
	/// </summary>
	public void DilithiumPurchasePopupCheck(Cost cost, Action purchase)
	{
		if (ShowPurchaseConfirmationPopup(cost))
		{
			ToggleContent(false);
			titleTxt.text = LanguageManager.Get("PurchaseConfirm");
			initialTxt.text = LanguageManager.Get("AreYouSure");
			confirmBtn.actionTxt.text = string.Empty;
			_onConfirm = purchase;
		}
		else
		{
			purchase.Invoke();
		}
	}

	/// <summary>
	/// True only for the purchasable premium currency, with the popup enabled and the amount
	/// strictly above the threshold. For example, with a threshold of 100, an amount of 100 gives
	/// false and 101 gives true.
	/// </summary>
	public static bool ShowPurchaseConfirmationPopup(Cost cost)
	{
		if (cost.Currency == Currency.PremiumPurchasable && Account.Instance.environment.dilithiumPurchasePopupEnabled && Account.Instance.environment.dilithiumPurchasePopupThreshold < cost.Amount)
		{
			return true;
		}
		return false;
	}

	protected override void OnExit()
	{
		base.OnExit();
		StopAllCoroutines();
	}

	private void OnConfirmClick()
	{
		if (_onConfirm != null)
		{
			_onConfirm();
		}
	}

	private void OnWatchVideoClick()
	{
		Debug.Log("Watch video first then deduct credits");
	}

	private void OnCancelClick()
	{
		Close();
	}

	private void ToggleContent(bool isShown = true)
	{
		contentGroup.gameObject.SetActive(isShown);
	}

	private void GotoVIPBenefits()
	{
		Close();
		UIMgr.Instance.GotoPanel(typeof(VipPanel));
	}

	/// <summary>
	/// Predicts a single exchange into exchangeCurrency. When it is over the daily limit, only the
	/// limit message is shown and the confirm button goes to VIP.
	/// </summary>
	private void HandleDirectExchange()
	{
		Account account = Account.Instance;
		CurrencyExchange.Prediction prediction;
		account.ExchangeRate(exchangeCurrency, 1, out prediction);
		if (prediction.OverLimit)
		{
			ShowExchangeLimitMessage(prediction);
			return;
		}

		ToggleContent(true);
		titleTxt.text = LanguageManager.Get("PurchaseConfirm");
		DisplayExchange(prediction);
		// Affordability is rechecked at click time, not when the panel opened. If the source can
		// be paid, the large-amount check runs before exactly one exchange executes; otherwise the
		// store offer is shown.
		_onConfirm = delegate
		{
			if (account.CanPay(prediction.source))
			{
				DilithiumPurchasePopupCheck(prediction.source,
				delegate
				{
					account.ExecuteExchange(
						prediction.source.Currency,
						prediction.target.Currency,
						1
						);
					Close();
				});
			}
			else
			{
				DisplayStoreMessage(prediction.source);
			}
		};
	}

	/// <summary>
	/// Reached with no builder message and a premium cost over the threshold. Confirm closes first
	/// and then runs the completion, or falls back to the insufficient-funds flow if the balance
	/// has dropped.
	/// </summary>
	private void HandleDilithiumConfirmation()
	{
		ToggleContent(false);
		initialTxt.text = string.Format(LanguageManager.Get("PremiumPurchaseDilithiumConfirm"), originalCost.Amount);
		_onConfirm = delegate
		{
			if (Account.Instance.CanPay(originalCost))
			{
				Close();
				onCompletion();
			}
			else
			{
				HandleInsufficientFunds();
			}
		};
	}

	private void HandleConfirmation()
	{
		ToggleContent(false);
		string format = LanguageManager.Get("PremiumPurchaseConfirm");
		// For example, an amount of 50 gives "50 " followed by the currency's localized name.
		string costText = string.Format("{0} {1}", originalCost.Amount, originalCost.CurrencyLocalizedName);
		// The builder message becomes argument {0} and the cost text becomes {1}, replacing the
		// label's text.
		initialTxt.text = string.Format(format, initialTxt.text, costText);
		_onConfirm = delegate
		{
			if (Account.Instance.CanPay(originalCost))
			{
				Close();
				onCompletion();
			}
			else
			{
				HandleInsufficientFunds();
			}
		};
	}

	private void DisplayInsufficientFunds(Cost cost, bool content)
	{
		ToggleContent(content);

		// A shortfall, not a total: a cost of 150 with a balance of 40 gives 110.
		int needed = cost.Amount - Account.Instance.GetCurrency(cost.Currency);

		titleTxt.text = LanguageManager.Get("InsufficientCurrencyTitle", cost.CurrencyLocalizedShortName);
		initialTxt.text = LanguageManager.Get("InsufficientCurrencyMessage", needed, cost.CurrencyLocalizedName);
	}

	/// <summary>
	/// Keeps any text already in initialTxt and adds a blank line after it only when that text is
	/// non-empty, so the exchange prompt is never preceded by empty lines.
	/// </summary>
	private void DisplayExchange(CurrencyExchange.Prediction prediction)
	{
		this._stringBuilder.Length = 0;
		this._stringBuilder.Append(this.initialTxt.text);
		if (this._stringBuilder.Length > 0)
		{
			this._stringBuilder.Append("\n\n");
		}
		if (prediction.HasLimit)
		{
			this.exchangeLimitTxt.gameObject.SetActive(true);
			this.exchangeLimitTxt.text = LanguageManager.Get("CurrencyExchangesToday", new object[]
			{
				prediction.exchangesToday,
				prediction.exchangeLimit
			});
		}
		else
		{
			this.exchangeLimitTxt.gameObject.SetActive(false);
		}

		this._stringBuilder.Append(LanguageManager.Get("CurrencyExchangePrompt"));

		this.initialTxt.text = this._stringBuilder.ToString();
		Cost target = prediction.target;
		Cost source = prediction.source;
		// Shown as a count, for example "x25" for a target amount of 25.
		this.obtainCountTxt.text = "x" + target.Amount.ToString();
		this.targetCurrencyImg.ImageRef = target.CurrencyIconRef;
		// The confirm button displays the source cost, meaning what the exchange will spend.
		this.confirmBtn.Set(LanguageManager.Get("purchPopupforTxt"), source);
	}

	/// <summary>
	/// Routine for displaying the store portal when not enough currency is available.
	/// </summary>
	/// <param name="cost">Cost what is needed for this purchase.</param>
	private void DisplayStoreMessage(Cost cost)
	{
		// When real-money purchases are disabled, only the insufficient-funds text changes and
		// _onConfirm keeps its previous action.
		DisplayInsufficientFunds(cost, false);
		if (Account.Instance.RmtEnabled())
		{
			contentObj.SetActive(false);
			offerObj.SetActive(true);
			confirmObj.SetActive(false);
			// Picks a bundle by the needed amount. If none is found, the panel closes and a
			// generic error is shown instead of an empty offer.
			TalreRia.CurrencyBundle bundle = ConfigFromServer.Instance.platform.commerce.FirstAdequateStandaloneBundle(cost.Amount);
			if (bundle != null)
			{
				// The layout key is "standalone_" followed by the bundle's symbol.
				storeLayout.Set("standalone_" + bundle.symbol, gridSize, gutterSize);
				storeLayout.Open();
			}
			else
			{
				Close();
				ErrorPanel.DoStandardError(LanguageManager.Get("ErrorTitle"), LanguageManager.Get("ErrorText"));
			}
		}
	}

	/// <summary>
	/// The same prompt as the VIP limit, with a title and message built from the target currency
	/// and the exchange limit.
	/// </summary>
	private void ShowExchangeLimitMessage(CurrencyExchange.Prediction prediction)
	{
		Cost target = prediction.target;

		string title = LanguageManager.Get("CurrencyExchangeAtLimitTitle", target.CurrencyLocalizedShortName);
		string message = LanguageManager.Get("CurrencyExchangeAtLimitMessage", target.CurrencyLocalizedName, prediction.exchangeLimit);
		ShowVipLimitMessage(title, message);
	}

	/// <summary>
	/// Composed as the message, a blank line, then the VIP prompt. The confirm button shows no cost
	/// and navigates to the VIP panel.
	/// </summary>
	private void ShowVipLimitMessage(string title, string message)
	{
		_stringBuilder.Length = 0;
		_stringBuilder.Append(message);
		_stringBuilder.Append("\n\n");
		_stringBuilder.Append(LanguageManager.Get("VipLimitPrompt"));

		ToggleContent(false);
		titleTxt.text = title;
		initialTxt.text = _stringBuilder.ToString();
		confirmBtn.Set(LanguageManager.Get("GoToVip"), null);
		_onConfirm = GotoVIPBenefits;
	}

	/// <summary>
	/// First tries to cover the shortfall by exchange. Unlike the direct path, it executes
	/// prediction.exchangesNeeded exchanges and closes only from the exchange's callback.
	/// </summary>
	private void HandleInsufficientFunds()
	{
		Account account = Account.Instance;
		CurrencyExchange.Prediction prediction;
		if (Account.Instance.CanExchange(originalCost, out prediction))
		{
			if (prediction.OverLimit)
			{
				ShowExchangeLimitMessage(prediction);
			}
			else
			{
				DisplayInsufficientFunds(originalCost, true);
				DisplayExchange(prediction);
				_onConfirm = delegate
				{
					if (account.CanPay(prediction.source))
					{
						DilithiumPurchasePopupCheck(prediction.source,
						delegate
						{
							account.ExecuteExchange(
								prediction.source.Currency,
								prediction.target.Currency,
								prediction.exchangesNeeded,
								delegate
								{
									Close();
								});
						});
					}
					else
					{
						DisplayStoreMessage(prediction.source);
					}
				};
			}
		}
		else
		{
			// Only three currencies are handled. Any other leaves the builder's text in place and
			// confirm still just closes.
			switch (originalCost.Currency)
			{
				case Currency.PremiumEarnable:
					ToggleContent(false);
					initialTxt.text = LanguageManager.Get("CurrencyShortageBegin", originalCost.CurrencyLocalizedName) + "\n\n" +  LanguageManager.Get("MeritAcquisition");
					confirmBtn.Set(LanguageManager.Get("GoToDailyMissions"), null);
					_onConfirm = GotoDailyMissions;
					break;
				case Currency.Honor:
					ToggleContent(false);
					initialTxt.text = LanguageManager.Get("CurrencyShortageBegin", originalCost.CurrencyLocalizedName) + "\n\n" + LanguageManager.Get("HonorAcquisition");
					confirmBtn.Set(LanguageManager.Get("CryostasisVaultGoToCrew"), null);
					_onConfirm = GoToCrewQuarters;
					break;
				case Currency.PremiumPurchasable:
					DisplayStoreMessage(originalCost);
					break;
			}
		}
	}

	/// <summary>
	/// Returns to the HUD instead of calling Close, then opens the crew details panel.
	/// </summary>
	private void GoToCrewQuarters()
	{
		UIMgr.Instance.ReturnToHUD();
		UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
	}

	private void GoToPortal()
	{
		Close();
		UIMgr.Instance.GotoPanel(typeof(StoreFront));
	}

	/// <summary>
	/// The environment flag chooses between the newer activities panel, opened to its daily view,
	/// and the older daily activity panel.
	/// </summary>
	private void GotoDailyMissions()
	{
		UIMgr.Instance.ReturnToHUD();
		if (Account.Instance.environment.useV2ActivitiesPanel)
		{
			Game.Activities.ActivitiesPanel.OpenTo(Game.Activities.ActivitiesPanel.View.Daily, false);
		}
		else
		{
			UIMgr.Instance.GotoPanel(typeof(DailyActivityPanel));
		}
	}

    /// <summary>
    /// Copied from the builder in Show and read by the TimerText setter to suppress the timer
    /// label.
    /// </summary>
    public bool disableTimerText;

    public static void NullOnCompletion()
    {
        Debug.Log("OnCompletion not set!");
    }

    #region "Builder"
    public static PurchasePopupPanel.Builder Build()
    {
        return new PurchasePopupPanel.Builder();
    }

    /// <summary>
    /// Fluent setup: each setter stores a value and returns the builder, and Show applies them all
    /// to the panel at once.
    /// </summary>
    public class Builder
    {
        private Cost _cost;
        private string _message = string.Empty;
        private string _limitMessage = string.Empty;
        private string _titleString = string.Empty;
        private Action _onCompletion = () => { NullOnCompletion(); };
        private Currency _exchangeCurrency = Currency.Invalid;
        private bool _vipLimitHit;
        private bool _disableChronitonTimerText;

        public Builder()
        {
            _disableChronitonTimerText = false;
        }


        public Builder Cost(Cost cost)
        {
            _cost = cost;
            return this;
        }

        public Builder OnCompletion(Action onCompletion)
        {
            _onCompletion = onCompletion;
            return this;
        }

        public Builder Message(string message)
        {
            _message = message;
            return this;
        }

        /// <summary>
        /// Translated immediately, so the panel receives finished text rather than a key.
        /// </summary>
        public Builder TitleKey(string titleKey)
        {
            _titleString = LanguageManager.Get(titleKey);
            return this;
        }

        public Builder LimitMessage(string limitMessage)
        {
            _limitMessage = limitMessage;
            return this;
        }

	/// <summary>
	/// The TMessage overloads translate the key with its arguments now. They overwrite anything set
	/// by Message, and the last call wins.
	/// </summary>
	public Builder TMessage(string messageKey)
	{
	    _message = LanguageManager.Get(messageKey);
	    return this;
	}

        public Builder TMessage(string messageKey, object arg1)
        {
            _message = LanguageManager.Get(messageKey, arg1);
            return this;
        }

        public Builder TMessage(string messageKey, object arg1, object arg2)
        {
            _message = LanguageManager.Get(messageKey, arg1, arg2);
            return this;
        }

        public Builder TMessage(string messageKey, object arg1, object arg2, object arg3)
        {
            _message = LanguageManager.Get(messageKey, arg1, arg2, arg3);
            return this;
        }

        public Builder TMessage(string messageKey, params object[] args)
        {
            _message = LanguageManager.Get(messageKey, args);
            return this;
        }

        public Builder Exchange(Currency currency)
        {
            _exchangeCurrency = currency;
            return this;
        }

        public Builder VipLimitHit()
        {
            _vipLimitHit = true;
            return this;
        }
        
        public Builder DisableChronitonTimerText()
        {
            _disableChronitonTimerText = true;
            return this;
        }

        /// <summary>
        /// No panel is shown when there is no exchange, no VIP flag, and either no cost, or an
        /// affordable cost with an empty message below the large-amount threshold. For example, a
        /// null cost just runs the completion.
        /// </summary>
        public void Show()
        {
            if (_exchangeCurrency == Currency.Invalid &&
                !_vipLimitHit &&
                (_cost == null ||
                (Account.Instance.CanPay(_cost) &&
                _message == string.Empty &&
                !PurchasePopupPanel.ShowPurchaseConfirmationPopup(_cost))))
            {
                _onCompletion();
            }
            else
            {
                UIMgr.Instance.EnsurePanel<PurchasePopupPanel>(delegate (PurchasePopupPanel panel)
                {
                    // Hidden until OnEnter's first timer lookup decides whether to show it.
                    panel.timerTxt.gameObject.SetActive(false);
                    panel.initialTxt.text = _message;
                    if (_titleString != string.Empty)
                    {
                        panel.titleTxt.text = _titleString;
                    }

                    if (_limitMessage == string.Empty)
                    {
                        panel.exchangeLimitTxt.gameObject.SetActive(false);
                    }
                    else
                    {
                        panel.exchangeLimitTxt.gameObject.SetActive(true);
                        panel.exchangeLimitTxt.text = _limitMessage;
                    }

                    panel.originalCost = _cost;
                    panel.onCompletion = _onCompletion;
                    panel.exchangeCurrency = _exchangeCurrency;
                    panel.vipLimitHit = _vipLimitHit;

                    // Restores the default section visibility, because DisplayStoreMessage may
                    // have hidden the content and confirm areas and shown the offer during a
                    // previous use.
                    panel.cancelBtn.gameObject.SetActive(true);
                    panel.contentObj.SetActive(true);
                    panel.offerObj.SetActive(false);
                    panel.confirmObj.SetActive(true);
                    // Resets the confirm label and clears any cost left from a previous exchange
                    // display; handlers may overwrite it in OnEnter.
                    panel.confirmBtn.Set(LanguageManager.Get("Okay"), null);
                    panel.disableTimerText = _disableChronitonTimerText;

                    panel.Open();
                });
            }
        }
    }
    #endregion
}
