/*
 * Lets the player sign in to a different account by email and password or by Facebook, or reset to
 * a fresh guest account. When the "dbid_enabled" config value is 1, requests go through the OAuth2
 * client. The new token passes through a guest check that compares the saved token's email with
 * the current dbid, then either merges the guest into the account or goes to OnTokenRetrieved,
 * which saves the token and loads the player. Otherwise email sign-in uses LoginMessages.SignIn
 * directly. Each request locks the UI. Most result paths unlock it and report to the handler set
 * by Builder.Show, or show a standard error panel when no handler is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MiniJSON;
using TMPro;
using TalreRia;
using Facebook.Unity;
using AccessToken = TalreRia.AccessToken;

public class SwitchAccountPanel : UIPanel
{
	public InputField emailField;
    public InputField passwordField;
	public Button submitBtn;
	public Button closeBtn;
    public Button facebookBtn;
    public Button newAccountBtn;
    public Button resetAccountBtn;
    public Button forgotPasswordBtn;
    public Button privacyPolicyBtn;
    public TextMeshProUGUI versionDisplay;
    public TextMeshProUGUI alvatraTitleTxt;
    public TextMeshProUGUI facebookStatusTxt;
    public TextMeshProUGUI facebookContactSupportTxt;

	/// <summary>
	/// Created in Start. LoginWithFacebook recreates it if it is still null, but OnSubmit and
	/// DoResetAccount use it as is.
	/// </summary>
	OAuth2Client oauth2Client;
	/// <summary>
	/// Set only by Builder.Show. When it is null, the success and failure callbacks fall back to
	/// their own error panels.
	/// </summary>
	CompletionHandler _onComplete;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Popup; }
	}

	// Use this for initialization
	void Start ()
	{
		submitBtn.onClick.AddListener(OnSubmit);
        // If the Facebook SDK already has a session, the login dialog is skipped. Otherwise it
        // asks for the email and user_friends read permissions and continues in OnFacebookAuth.
        facebookBtn.onClick.AddListener(() => 
        {
            if (FB.IsLoggedIn)
            {
                LoginWithFacebook();
            }
            else
            {
                var perms = new List<string>(){"email", "user_friends"};
                FB.LogInWithReadPermissions(perms, this.OnFacebookAuth);
            }
        });
        resetAccountBtn.onClick.AddListener(OnResetAccount);
        forgotPasswordBtn.onClick.AddListener(() => 
        {
            // The "platform" config value is used as a base URL and "auth/reset" is appended with
            // no separator, so the value must end with a slash; a base of X/ opens X/auth/reset.
            var url = string.Format("{0}auth/reset", Config.GetString("platform"));
            Application.OpenURL(url);
        });
        privacyPolicyBtn.onClick.AddListener(PrivacyPolicy.GoTo);
		closeBtn.onClick.AddListener(Close);
        versionDisplay.text = string.Format("Revision {0}", BuildVersion.Revision);
        // The client is built after the listeners are wired, but the buttons cannot fire before
        // Start returns, so handlers always see it.
        oauth2Client = new OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));
	}

    /// <summary>
    /// Refreshes the Facebook section and the platform account section. The Facebook name comes
    /// back asynchronously from a Graph API call, and on an error the section keeps whatever it
    /// showed before.
    /// </summary>
    public void CheckLoggedInStatus()
    {
        if (FB.IsLoggedIn)
        {
            FB.API("me?fields=name", HttpMethod.GET, delegate (IGraphResult fbResult)
            {
                if (fbResult.Error == null)
                {
                    IDictionary<string, object> data = fbResult.ResultDictionary;
                    // Indexes "name" directly because the request asked for exactly that field.
                    string fbUsername = data["name"].ToString();

                    facebookStatusTxt.text = LanguageManager.Get("LoggedInName", fbUsername);
                    facebookStatusTxt.gameObject.SetActive(true);
                    facebookContactSupportTxt.gameObject.SetActive(true);
                    facebookBtn.gameObject.SetActive(false);
                }
            });
        }
        else
        {
            facebookBtn.gameObject.SetActive(true);
            facebookStatusTxt.text = LanguageManager.Get("FacebookTitle");
            facebookStatusTxt.gameObject.SetActive(false);
            facebookContactSupportTxt.gameObject.SetActive(false);
        }

        // A signed-in platform user sees their email in the title, and the new-account button is
        // hidden.
        if (PlatformUser.IsCurrentUserLoggedIn)
        {
            alvatraTitleTxt.text = LanguageManager.Get("LoggedInName", PlatformUser.CurrentUser._email);
            newAccountBtn.gameObject.SetActive(false);
        }
        else
        {
            alvatraTitleTxt.text = LanguageManager.Get("LoginTitle");
            newAccountBtn.gameObject.SetActive(true);
            newAccountBtn.onClick.AddListener(OnNewAccount);
        }
    }

    /// <summary>
    /// Needs dbid to be enabled. This panel closes before the account creation panel opens, so the
    /// two never show together.
    /// </summary>
    public void OnNewAccount()
    {
        if (Config.GetInt("dbid_enabled") == 1)
        {
            Close();
            UpdateAccountPanel.Build().Show();
        }
        else
        {
            Debug.LogWarning("Play Now requires dbid to be enabled! Check your config settings.");
        }
    }

    public void OnResetAccount()
    {
        // If we have a confirmation panel open, use that. Otherwise use the standard Error Panel
        if (UIMgr.Instance.FindPanel<ConfirmationPopupPanel>() != null)
        {
            ConfirmationPopupPanel.Build()
            .TTitle("AccountReset")
            .TMessage("AccountResetMessage")
            .UseBigConfirm(false)
            .ConfirmText(LanguageManager.Get("Reset"))
            .OnConfirm(DoResetAccount)
            .Show();
        }
        else
        {
            // Confirming runs DoResetAccount, and cancelling does nothing.
            ErrorPanel.DoStandardError(
                LanguageManager.Get("AccountReset"),
                LanguageManager.Get("AccountResetMessage"),
                DoResetAccount,
                () => {}
            );
        }
    }

	protected override void OnEnter()
	{
		base.OnEnter();
        // Runs on every open, so the status texts reflect logins made while the panel was closed.
        CheckLoggedInStatus();
	}

    /// <summary>
    /// Locks the UI and asks the OAuth server to provision a new guest. Success ends in
    /// OnTokenRetrieved and failure in OnGuestSigninFail. The analytics event is sent as soon as
    /// the request starts, not after it succeeds.
    /// </summary>
    void DoResetAccount()
    {
        if (Config.GetInt("dbid_enabled") == 1)
        {
            UIMgr.Instance.IsUILocked = true;
            oauth2Client.ProvisionGuest(OnTokenRetrieved, OnGuestSigninFail);
            new CustomEvent(this, "reset_account").Send();
        }
        else
        {
            Debug.LogWarning("Play Now requires dbid to be enabled! Check your config settings.");
        }
    }

    public void OnFacebookAuth(ILoginResult result)
    {
        Debug.Log("OnFacebookAuth: Callback executing!");

        // Checks the SDK session rather than the result object, so a cancelled dialog only logs
        // and leaves the panel open.
        if (FB.IsLoggedIn)
        {
            LoginWithFacebook();
        }
        else
        {
            Debug.Log("Facebook user was NOT signed in!");
        }
    }

    /// <summary>
    /// Exchanges the Facebook token string and user id for a platform token through the "facebook"
    /// third-party login. Success continues in OnPreFacebookSignIn and failure in
    /// OnFacebookSigninFail.
    /// </summary>
    public void LoginWithFacebook()
    {
        // Confirm we are logged in
        if (FB.IsLoggedIn)
        {
            // We should be logged in, but we could have fallen through the cracks so double check!
            if (oauth2Client == null)
            {
                oauth2Client = new OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));
            }

            UIMgr.Instance.IsUILocked = true;

            // Get the credentials we need for Facebook
            Facebook.Unity.AccessToken aToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            Debug.Log(string.Format("LoginWithFacebook: User Logged in -> fbUserId={0},fbPerms={1}", aToken.UserId, aToken.Permissions));
            oauth2Client.LoginThirdParty("facebook", aToken.TokenString, aToken.UserId, OnPreFacebookSignIn, OnFacebookSigninFail);
        }
        else
        {
            Debug.Log("Facebook user is NOT signed in!");
        }
    }

    void GoToPlayerSupport()
    {
        Close();
        // Closes this panel first, then opens the support panel with no prefilled error text.
        SupportTicketPanel.OpenForErrorText(string.Empty);
    }

    void ClosePanel()
    {
        Close();
    }

	public void OnSubmit()
	{
		// The lock is set before the branch so both sign-in routes share it. Their success and
		// failure callbacks clear it.
		UIMgr.Instance.IsUILocked = true;

        if (Config.GetInt("dbid_enabled") == 1)
        {
            // Goes through OnPreSignIn for the guest check. The legacy route below skips it and
            // reports straight to OnSigninSuccess.
            oauth2Client.LoginUser(emailField.text, passwordField.text, OnPreSignIn, OnSigninFail);
        }
        else
        {
            LoginMessages.SignIn(emailField.text, passwordField.text,
                OnSigninSuccess, OnSigninFail
            );
        }
	}

    /// <summary>
    /// The token argument is the newly issued one, and AccessToken.TokenInstance is the one saved
    /// earlier. With a saved token, the platform is asked for its user info first. With none, the
    /// new token is used at once.
    /// </summary>
    private void OnPreSignIn(AccessToken token)
    {
        // if we're upgrading from a guest, check if this email identifies with a guest.
        if (AccessToken.IsTokenLoaded)
        {
            oauth2Client.PerformTokenRequest(new UserInfoRequest(), AccessToken.TokenInstance, delegate(Dictionary<string, object> userData) {
                {
                    // if the email address contains our dbid, we're probably signing in with a guest.
                    string email = userData.ContainsKey("email") ? userData["email"].ToString() : string.Empty;
                    long dbid = Account.Instance.dbid;
                    // A guest email is the current dbid followed by the guest domain suffix. For
                    // dbid 1234 it starts with "1234@". A match means the saved session is a
                    // guest, so its progress is merged instead of replaced.
                    if (email == dbid.ToString() + "@guest.example")
                    {
                        PerformMerge(AccessToken.TokenInstance, token);
                    }
                    else
                    {
                        OnTokenRetrieved(token);
                    }
                }
            }, OnPlatformRequestFail);
        }
        else
        {
            OnTokenRetrieved(token);
        }
    }

    /// <summary>
    /// Runs the same guest check as OnPreSignIn. If the saved session is not a guest, the player
    /// must confirm before switching.
    /// </summary>
    void OnPreFacebookSignIn(AccessToken token)
    {
        // If we're logging in through Facebook, ALLWAYS confirm with the user that they want to switch to another game
        if (AccessToken.IsTokenLoaded)
        {
            oauth2Client.PerformTokenRequest(new UserInfoRequest(), AccessToken.TokenInstance, delegate(Dictionary<string, object> userData) {
                {
                    string email = userData.ContainsKey("email") ? userData["email"].ToString() : string.Empty;
                    long dbid = Account.Instance.dbid;
                    if (email == dbid.ToString() + "@guest.example")
                    {
                        PerformMerge(AccessToken.TokenInstance, token);
                    }
                    else // Otherwise pivot to another game
                    {
                        // Unlocked so the popup can be clicked. Confirm relocks before loading the
                        // player, and cancel signs out of Facebook.
                        UIMgr.Instance.IsUILocked = false;

                        ConfirmationPopupPanel.Build()
                            .Title("Facebook Account")
                            .Message("We've found an existing Star Trek Timelines game in this account. Choose continue to log out of your current game, and resume progress in the game we've detected.")
                            .ConfirmText("Continue")
                            .OnCancel(() => { FB.LogOut(); })
                            .OnConfirm(
                                () =>
                                {
                                    UIMgr.Instance.IsUILocked = true;
                                    OnTokenRetrieved(token);
                                }
                            ).Show();
                    }
                }
            }, OnPlatformRequestFail);
        }
        else
        {
            OnTokenRetrieved(token);
        }
    }

    /// <summary>
    /// First reads the new account's "id" as its dbid using the new token. It then asks the game
    /// server whether a player already exists for that dbid. If one exists, the player confirms a
    /// switch. If not, the guest is merged into the account with MergeAccount. Request errors go to
    /// OnSigninFail.
    /// </summary>
    private void PerformMerge(AccessToken guestToken, AccessToken dbidToken) {
        oauth2Client.PerformTokenRequest(new UserInfoRequest(), dbidToken, delegate(Dictionary<string, object> userData) {
            if (userData.ContainsKey("id")) {
                // Convert.ToInt64 accepts the id whether the JSON holds it as a number or as a
                // string.
                long dbid = Convert.ToInt64(userData["id"]);

                // Do Merge

                LoginMessages.CheckPlayerExists(dbid, delegate(NetMsg.Response existSuccess)
                {
                    var data = Json.Deserialize(existSuccess.rawRequest.text) as Dictionary<string, object>;

                    if (data.ContainsKey("player_exists"))
                    {
                        bool playerExists = Convert.ToBoolean(data["player_exists"]);
                        // An existing player under that account means there is nothing to merge
                        // into, so the only choice offered is switching to it.
                        if (playerExists)
                        {
                            UIMgr.Instance.IsUILocked = false;

                            ConfirmationPopupPanel.Build()
                                .Title("Starforge Account")
                                .Message("We've found an existing Star Trek Timelines game in this account. Choose continue to log out of your current game, and resume progress in the game we've detected.")
                                .ConfirmText("Continue")
                                .OnCancel(() => { FB.LogOut(); })
                                .OnConfirm(
                                    () =>
                                    {
                                        UIMgr.Instance.IsUILocked = true;
                                        OnTokenRetrieved(dbidToken);
                                    }
                                ).Show();
                        }
                        else
                        {
                            // The account has no player yet, so the guest's progress is merged
                            // into it using the new token string.
                            LoginMessages.MergeAccount(dbidToken.Token, delegate(NetMsg.Response mergeSuccess)
                            {
                                var mergeData = Json.Deserialize(mergeSuccess.rawRequest.text) as Dictionary<string, object>;

                                if (mergeData.ContainsKey("success"))
                                {
                                    var mergeSuccessful = Convert.ToBoolean(mergeData["success"]);
                                    if (mergeSuccessful)
                                    {
                                        // "username" is read without a key check and is used only
                                        // for the welcome text.
                                        OnMergeSuccessful(dbidToken, dbid, userData["username"].ToString());
                                    }
                                    else
                                    {
                                        UIMgr.Instance.IsUILocked = false;

                                        ConfirmationPopupPanel.Build()
                                            .Title("Starforge Account")
                                            .Message("An unknown error occurred. Please try again later.")
                                            .ConfirmText("Dismiss")
                                            .UseBigConfirm(true)
                                            .Show();
                                    }
                                }
                                else
                                {
                                    // A reply without a "success" key is treated the same as a
                                    // failed merge.
                                    UIMgr.Instance.IsUILocked = false;

                                    ConfirmationPopupPanel.Build()
                                        .Title("Starforge Account")
                                        .Message("An unknown error occurred. Please try again later.")
                                        .ConfirmText("Dismiss")
                                        .UseBigConfirm(true)
                                        .Show();
                                }
                            }, delegate(NetMsg.Response mergeError)
                            {
                                OnSigninFail(mergeError);
                            });
                        }
                    }
                }, delegate(NetMsg.Response existError) {
                    OnSigninFail(existError);
                });
            }
            else
            {
                // With no "id" in the user info, the UI is only unlocked. The panel stays open and
                // no message is shown.
                UIMgr.Instance.IsUILocked = false;
            }
        }, delegate(NetMsg.Response userError) {
            OnSigninFail(userError);
        });
    }

    private void OnMergeSuccessful(AccessToken token, long dbid, string userName) {
        // Saved before the Player request so that request runs under the merged account. The
        // welcome text is formatted with the username, so "WelcomeDescription" needs a {0}
        // placeholder.
        AccessToken.SaveInstance(token);

        LoginMessages.Player(delegate (NetMsg.Response response) {
            UIMgr.Instance.IsUILocked = false;
            Close();

            var title = LanguageManager.Get("Welcome");
            var message = LanguageManager.Get("WelcomeDescription");
            ErrorPanel.DoStandardError(
                title,
                string.Format(message, userName),
                null, 
                null
            );
        }, OnSigninFail);
    }

    /// <summary>
    /// Shared end point for reset, email and Facebook sign-in. The token is saved before
    /// LoginMessages.Player so the player load uses the new account.
    /// </summary>
    private void OnTokenRetrieved(AccessToken token) {
        AccessToken.SaveInstance(token);

        LoginMessages.Player(OnSigninSuccess, OnSigninFail);
    }

    /// <summary>
    /// Used when the user-info request for the saved token fails during the guest check.
    /// </summary>
    private void OnPlatformRequestFail(NetMsg.Response response) {
        UIMgr.Instance.IsUILocked = false;
        Close();

        if (_onComplete != null)
        {
            _onComplete(false, response);
        }
        else
        {
            ErrorPanel.DoStandardError(
                "Error", "An unknown error occurred, please try again later.", null, null
            );
        }
    }

    /// <summary>
    /// The reset path closes the panel before reporting, unlike OnSigninFail, which closes only
    /// when a handler is set.
    /// </summary>
    private void OnGuestSigninFail(NetMsg.Response response) {
        UIMgr.Instance.IsUILocked = false;
        Close();

        if (_onComplete != null)
        {
            _onComplete(false, response);
        }
        else
        {
            ErrorPanel.DoStandardError(
                "Account Reset", "An error occurred while resetting the account. Please try again later.", null, null
            );
        }
    }

    private void OnFacebookSigninFail(NetMsg.Response response)
    {
        UIMgr.Instance.IsUILocked = false;

        var data = Json.Deserialize(response.rawRequest.text) as Dictionary<string, object>;

        // If the response when trying to sign in was that there was no account detected, ask if we want to associate
        if (data != null && data.ContainsKey("error_description") && (data["error_description"].ToString() == "error.client.notfound"))
        {
            ConfirmationPopupPanel.Build()
                .Title("Starforge Account")
                .Message("We have found no existing Starforge account matching your Facebook credentials. Would you like to associate your current account with Facebook?")
                .ConfirmText("Yes")
                .OnCancel(() => { FB.LogOut(); })
                .OnConfirm(
                    () =>
                    {
                        UIMgr.Instance.IsUILocked = true;

                        // The account panel does the linking. This panel closes right after
                        // handing over, and the UI stays locked for that work.
                        UpdateAccountPanel panel = UpdateAccountPanel.GetPanel();
                        panel.AssociateFacebookWithAccount();

                        Close();
                    }
                )
                .Show();
        }
        else
        {
            Close();

            if (_onComplete != null)
            {
                _onComplete(false, response);
            }
            else
            {
                Debug.Log("OnFacebookSigninFail: response="+response.rawRequest.text);
                var title = LanguageManager.Get("Facebook");
                var message = LanguageManager.Get("FacebookFailDescription");
                ErrorPanel.DoStandardError(
                    title, message, null, null
                );
            }

            // Signing out of Facebook means the next tap shows the login dialog again instead of
            // reusing the rejected session.
            FB.LogOut();
        }
    }

	private void OnSigninFail(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;

        // With a handler, the failure is reported and the panel closes. Without one, the panel
        // stays open behind the error so the player can retry.
        if (_onComplete != null)
        {
            _onComplete(false, response);
            Close();
        }
        else
        {
            ErrorPanel.DoStandardError(
                "Invalid Credentials", "Unable to sign in. Please check your email or password and try again.", null, null
            );
        }
	}

    /// <summary>
    /// Unlocks and closes before the daily message and the report, so the handler runs with this
    /// panel already closed.
    /// </summary>
    private void OnSigninSuccess(NetMsg.Response response)
    {
		UIMgr.Instance.IsUILocked = false;
        Close();

        SendOneTimeDailyMessageOnSignup();

        if (_onComplete != null)
        {
            _onComplete(true, response);
        }
        else
        {
            ErrorPanel.DoStandardError(
                "Account Switched", "Your account has been changed, please quit the application and restart.", null, null
            );
        }
    }

    /// <summary>
    /// Looks for the daily activity whose area is "account_registration", and the last match wins
    /// if there are several. It reports one-time progress for it with no callbacks, and sends
    /// nothing when there is no match.
    /// </summary>
    private void SendOneTimeDailyMessageOnSignup() {
        var dailyActivities = Account.Instance.character.dailyActivities;
        DailyActivity activity = null;
        for (int i = 0; i < dailyActivities.Count; i++)
        {
            var currentActivity = dailyActivities[i];
            if (currentActivity.area == "account_registration")
            {
                activity = currentActivity;
            }
        }

        if (!ReferenceEquals(activity, null))
        {
            DailyActivityMessages.ProgressOneTime(activity.id, null, null);
        }
    }

	/// <summary>
	/// Reuses the panel instance UIMgr already tracks, or instantiates the "UI/SwitchAccountPanel"
	/// prefab from Resources. Either way it does not open the panel.
	/// </summary>
	public static SwitchAccountPanel GetPanel()
	{
		var panel = UIMgr.Instance.FindPanel<SwitchAccountPanel>();

		if (panel == null)
		{
			GameObject switchAccountObject = Instantiate(Resources.Load<GameObject>("UI/SwitchAccountPanel"));
			panel = switchAccountObject.GetComponent<SwitchAccountPanel>();
		}

		return panel;
	}

	public static Builder Build()
	{
		var panel = GetPanel();
		return new Builder(panel);
	}

	public delegate void CompletionHandler(bool success, NetMsg.Response response);

	/// <summary>
	/// Holds the completion handler until Show copies it onto the panel. Because the copy always
	/// happens, a Show without OnComplete clears any handler left from an earlier build.
	/// </summary>
	public class Builder
	{
		public Builder(SwitchAccountPanel panel)
		{
			_panel = panel;
		}

		public Builder OnComplete(CompletionHandler onComplete)
		{
			_onComplete = onComplete;
			return this;
		}

		public void Show()
		{
			_panel._onComplete = _onComplete;
			_panel.Open();
		}

		CompletionHandler _onComplete;
		private readonly SwitchAccountPanel _panel;
	}
}
