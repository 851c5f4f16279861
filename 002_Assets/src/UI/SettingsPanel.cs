/*
 * Settings popup covering sound volume, interface language, account login and links to other
 * panels. Start runs once: it sets the slider from the current listener volume, wires the slider,
 * close, credits, bridge crew and launcher buttons, and fills the version and DBID labels. OnEnter
 * runs on each entry, syncing the language toggles to the current language before attaching their
 * listeners, then hiding every account control and showing either switch-account or create-account
 * depending on login state. OnExit removes the toggle listeners so the next entry does not stack
 * them. Choosing a language goes through a confirmation popup; confirming sends the change and
 * restarts the game, and cancelling restores the toggles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TalreRia;

public class SettingsPanel : UIPanel
{
	public Slider soundSlider;
	public Button bridgeCrewBtn;
	public Button switchAccountBtn;

	public TextMeshProUGUI switchAcctText;

	public Button createAccountBtn;
	public TextMeshProUGUI createAcctText;

	public CanvasGroup accountSettingsGroup;

	public Button closeBtn;
	public TextMeshProUGUI txtVolumeAmount;

	public TextMeshProUGUI versionText;
	public TextMeshProUGUI DBIDnumberText;

	public Button btnTheGame;
	public TextMeshProUGUI btnTheGameText;

	public Button gameCreditsBtn;

	private bool _langConfirm;
	private string _currLanguage;
	/// <summary>
	/// Maps each language code to the localisation key of its display name; a code missing here
	/// makes ToggleLanguage do nothing.
	/// </summary>
	private Dictionary<string, string> _langPairs = new Dictionary<string, string>() { { "EN", "English" }, { "DE", "GermanLanguage" }, { "ES", "SpanishLanguage" }, { "PT", "PortugueseLanguage" }, { "FR", "FrenchLanguage" } };
	[Serializable]
	public class LanguageToggles
    {
		public Toggle toggle;
		public string language;
    }
	public Toggle englishToggle;
	public Toggle germanToggle;
	public Toggle spanishToggle;
	public Toggle portugueseToggle;
	public Toggle frenchToggle;

	public override UIMgr.LayerNames Layer
	{
		get
		{
			return UIMgr.LayerNames.PopupInner;
		}
	}

	private void Start ()
	{
		if (accountSettingsGroup != null)
		{
			accountSettingsGroup.SetVisible(true);
		}
		soundSlider.value = AudioListener.volume;
		// The percentage is rounded up, so a volume of 0.333 shows as 34.
		this.txtVolumeAmount.text = string.Format(LanguageManager.Get("Percent"), (int)Mathf.Ceil(this.soundSlider.value * 100f));
		soundSlider.onValueChanged.AddListener(delegate (float a)
		{
			AudioListener.volume = this.soundSlider.value;
			// Every slider change is stored in Config under "volume" and sends a preferences
			// analytics event with the new value.
			Config.SetFloat("volume", this.soundSlider.value);
			this.txtVolumeAmount.text = string.Format(LanguageManager.Get("Percent"), (int)Mathf.Ceil(this.soundSlider.value * 100f));
			CustomEvent ev = new CustomEvent(this, "preferences");
			ev.Category("sound_value_set").Value(this.soundSlider.value.ToString()).Send();
		});

		closeBtn.onClick.AddListener(() => this.Close());

		gameCreditsBtn.onClick.AddListener(() => this.ShowCredits());
		bridgeCrewBtn.onClick.AddListener(() => this.OpenBridgeCrew());

		if (versionText != null)
		{
			versionText.text = string.Format("Revision {0}", BuildVersion.Revision);
		}
		if (DBIDnumberText != null)
		{
			DBIDnumberText.text = string.Format("DBID: {0}", Account.Instance.dbid.ToString());
		}

		btnTheGame.onClick.AddListener(() =>
		{
			Close();
			UIMgr.Instance.GotoPanel(typeof(TheGameLauncherPanel));
		});
	}

	protected override void OnExit()
	{
		this.englishToggle.onValueChanged.RemoveAllListeners();
		this.germanToggle.onValueChanged.RemoveAllListeners();
		this.spanishToggle.onValueChanged.RemoveAllListeners();
		this.portugueseToggle.onValueChanged.RemoveAllListeners();
		this.frenchToggle.onValueChanged.RemoveAllListeners();
		base.OnExit();
	}
	protected override void OnEnter()
	{
		base.OnEnter();
		// Toggles are set before listeners are attached, so syncing them here never opens the
		// confirmation popup.
		_currLanguage = LanguageManager.CurrentLanguage.ToString();
		SetToggleLanguage();


		// Each listener acts only when its toggle turns on, ignoring the off event of the toggle
		// being left.
		this.englishToggle.onValueChanged.AddListener(delegate (bool a)
		{
			if (this.englishToggle.isOn)
			{
				ToggleLanguage("EN");
			}
		});
		this.germanToggle.onValueChanged.AddListener(delegate (bool a)
		{
			if (this.germanToggle.isOn)
			{
				ToggleLanguage("DE");
			}
		});
		this.spanishToggle.onValueChanged.AddListener(delegate (bool a)
		{
			if (this.spanishToggle.isOn)
			{
				ToggleLanguage("ES");
			}
		});
		this.portugueseToggle.onValueChanged.AddListener(delegate (bool a)
		{
			if (this.portugueseToggle.isOn)
			{
				ToggleLanguage("PT");
			}
		});
		this.frenchToggle.onValueChanged.AddListener(delegate (bool a)
		{
			if (this.frenchToggle.isOn)
			{
				ToggleLanguage("FR");
			}
		});

		// All account controls are hidden and their listeners dropped first, since OnEnter runs on
		// every entry and would otherwise stack handlers.
		createAccountBtn.gameObject.SetActive(false);
		switchAcctText.gameObject.SetActive(false);
		switchAccountBtn.gameObject.SetActive(false);
		createAcctText.gameObject.SetActive(false);
		switchAccountBtn.onClick.RemoveAllListeners();
		createAccountBtn.onClick.RemoveAllListeners();
		
		// we're checking it twice here that way
		//   - user doesn't have to sit on the screen if they don't have an account set up
		//   - if you're logged in to facebook & we have an account, it'll show you the name
		if (Facebook.Unity.FB.IsLoggedIn)
		{
			// The name request is asynchronous, and the switch-account controls appear only once
			// it returns without error. On an error, neither the switch nor the create controls
			// are shown.
			Facebook.Unity.FB.API("me?fields=name", Facebook.Unity.HttpMethod.GET, delegate (Facebook.Unity.IGraphResult fbResult)
			{
				if (fbResult.Error == null)
				{
					IDictionary<string, object> dictionary = fbResult.ResultDictionary;
					string value = dictionary["name"].ToString();

					switchAccountBtn.gameObject.SetActive(true);
					switchAcctText.gameObject.SetActive(true);
					switchAccountBtn.onClick.AddListener(delegate ()
					{
						this.SwitchAccount();
					});
					this.switchAcctText.text = LanguageManager.Get("LoggedInName", value);
				}
			});
		}
		else if (PlatformUser.IsCurrentUserLoggedIn)
		{
			// When signed in through the platform account, its email is shown instead of a name.
			switchAccountBtn.gameObject.SetActive(true);
			switchAcctText.gameObject.SetActive(true);
			switchAccountBtn.onClick.AddListener(delegate ()
			{
				this.SwitchAccount();
			});
			this.switchAcctText.text = LanguageManager.Get("LoggedInName", PlatformUser.CurrentUser._email);
		}
		else
		{
			// When not signed in anywhere, account creation is offered.
			createAccountBtn.gameObject.SetActive(true);
			createAcctText.gameObject.SetActive(true);
			createAccountBtn.onClick.AddListener(delegate ()
			{
				this.CreateAccount();
			});
		}
	}

	/// <summary>
	/// Turns exactly one toggle on for a known code and leaves the toggles unchanged otherwise. It
	/// always clears _langConfirm at the end, ending any guard set by a cancel.
	/// </summary>
	private void SetToggleLanguage()
	{
		//have to manually toggle this to prevent it from triggering false updates
		if (_currLanguage == "EN")
		{
			this.englishToggle.isOn = true;
			this.germanToggle.isOn = false;
			this.spanishToggle.isOn = false;
			this.portugueseToggle.isOn = false;
			this.frenchToggle.isOn = false;
		}
		else if (_currLanguage == "DE")
		{
			this.englishToggle.isOn = false;
			this.germanToggle.isOn = true;
			this.spanishToggle.isOn = false;
			this.portugueseToggle.isOn = false;
			this.frenchToggle.isOn = false;
		}
		else if (_currLanguage == "ES")
		{
			this.englishToggle.isOn = false;
			this.germanToggle.isOn = false;
			this.spanishToggle.isOn = true;
			this.portugueseToggle.isOn = false;
			this.frenchToggle.isOn = false;
		}
		else if (_currLanguage == "PT")
		{
			this.englishToggle.isOn = false;
			this.germanToggle.isOn = false;
			this.spanishToggle.isOn = false;
			this.portugueseToggle.isOn = true;
			this.frenchToggle.isOn = false;
		}
		else if (_currLanguage == "FR")
		{
			this.englishToggle.isOn = false;
			this.germanToggle.isOn = false;
			this.spanishToggle.isOn = false;
			this.portugueseToggle.isOn = false;
			this.frenchToggle.isOn = true;
		}
		_langConfirm = false;
	}

	/// <summary>
	/// _langConfirm is true only while a cancel reverts the toggles. Setting the old toggle back on
	/// fires its listener, and the guard stops that from opening another popup.
	/// </summary>
	private void ToggleLanguage(string language)
    {
		//lang confirm here is a safety to avoid recursion depending on what's triggering this function
		if (_langConfirm){return;}

		string showLanguage = null;
		if (_langPairs.TryGetValue(language, out showLanguage))
		{
			showLanguage = LanguageManager.Get(showLanguage);
			ConfirmationPopupPanel.Build()
			.Title(LanguageManager.Get("ChangeLanguageTitle"))
			.Message(LanguageManager.Get("ChangeLanguageMessage", showLanguage))
			.OnConfirm(delegate
			{
				// The language update is deferred, and once the server accepts the change the game
				// is force restarted; errors go to the standard error handler.
				Account.Instance.deferLanguageUpdate = true;
				PreferenceMessages.ChangeLanguage(language, delegate (NetMsg.Response delegateResponse)
				{
					GameInit.ForceRestart(true);
				}, new NetMsg.CallbackDelegate(ErrorPanel.DoStandardErrorUnlockUI));
			})
			.OnCancel(delegate
			{
				// The guard is set before reverting so the toggle listeners ignore the changes
				// SetToggleLanguage makes.
				this._langConfirm = true;
				SetToggleLanguage();
			})
			.Show();
		}
	}

	void ShowCredits()
    {
		// Each navigation handler closes this panel before opening the next one.
		Close();
		UIMgr.Instance.GotoPanel(typeof(STTCreditsPanel));
	}

	private void CreateAccount()
    {
		Close();
		UpdateAccountPanel.Build().Show();
	}

	private void SwitchAccount()
    {
		Close();
		SwitchAccountPanel.Build().Show();
	}

	private void OpenBridgeCrew()
    {
		Close();
		UpdateAccountPanel.Build().Show();
	}
}
