/*
 * Signs the player in when the panel starts, then loads player data and enables the play button.
 * SignIn uses a stored access token if one loads, or else provisions a guest token through OAuth2
 * and saves it; either way it then fetches the player. When the tutorial initializer finishes, the
 * load flag is set, play is enabled and callbacks queued by CallWhenComplete run. Sign-in errors
 * go to the standard error panel with SignIn as its follow-up.
 */
using System;
using System.Collections.Generic;
using TalreRia;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AutoSignInPanel : UIPanel
{
	public Button playBtn;

	private bool _loadComplete;
	private bool _gameStarted;
	private readonly List<Action> _onLoadComplete = new List<Action>();

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Fullscreen; }
	}

	private void Start()
	{
		playBtn.interactable = false;
		playBtn.onClick.AddListener(OnPlayClicked);
		Open();
		SignIn();
	}

	public bool IsGameStarted()
	{
		return _gameStarted;
	}

	public void CallWhenComplete(Action callback)
	{
		if (_loadComplete)
		{
			callback();
			return;
		}
		_onLoadComplete.Add(callback);
	}

	private void SignIn()
	{
		if (!AccessToken.IsTokenLoaded)
		{
			AccessToken.LoadInstance();
		}
		if (AccessToken.IsTokenLoaded)
		{
			LoginMessages.Player(OnPlayerLoaded, OnSignInFailed);
			return;
		}
		var client = new OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));
		client.ProvisionGuest(OnTokenRetrieved, OnSignInFailed);
	}

	private void OnTokenRetrieved(AccessToken token)
	{
		AccessToken.SaveInstance(token);
		LoginMessages.Player(OnPlayerLoaded, OnSignInFailed);
	}

	private void OnSignInFailed(NetMsg.Response response)
	{
		ErrorPanel.DoStandardError(response, SignIn);
	}

	private void OnPlayerLoaded(NetMsg.Response response)
	{
		PlatformUser.LoadCurrentUser(this, null, null);
		TalreRia.Payments.PaymentDelegate.InitPurchasableItems((int)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
		new TutorialInitializer().Initialize(OnLoadComplete);
	}

	private void OnLoadComplete()
	{
		_loadComplete = true;
		playBtn.interactable = true;
		// The queue is copied and cleared before the calls, so a callback that calls
		// CallWhenComplete runs at once instead of changing the list being walked.
		var callbacks = new List<Action>(_onLoadComplete);
		_onLoadComplete.Clear();
		for (int i = 0; i < callbacks.Count; i++)
		{
			callbacks[i]();
		}
	}

	private void OnPlayClicked()
	{
		if (!_loadComplete || _gameStarted)
		{
			return;
		}
		_gameStarted = true;
		TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> { { "event", "GameStarted" } });
		Close();
		SceneManager.LoadSceneAsync("Navigation");
		// the message of the day greets the captain on the way in
		if (!Account.Instance.motd.IsEmpty)
		{
			UIMgr.Instance.GotoPanel(typeof(MOTDPanel));
		}
	}
}
