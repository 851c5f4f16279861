/*
 * Upgrades the current guest account with an email and password, or links a Facebook login to it.
 * Buttons are wired and the OAuth2Client is created in Start. Each time the panel is entered,
 * CheckLoggedInStatus swaps the Facebook button for the user's name if the Facebook SDK already
 * has a session. A submit or a Facebook link sends a UserUpdateRequest with the saved access
 * token. A reply containing an "id" counts as success: it progresses the account-link daily
 * activity, shows a welcome popup and reloads the platform user. Any other reply lists its field
 * errors. A Facebook login that already maps to an account is handed to SwitchAccountPanel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using Facebook.Unity;
using TMPro;
using TalreRia;
using AccessToken = TalreRia.AccessToken;

#pragma warning disable 0168 //Don't show unused variable warning

public class UpdateAccountPanel : UIPanel
{
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }

    public InputField emailField;
    public InputField passwordField;
    public Button submitBtn;
    public Button privacyPolicyBtn;
    public Button facebookBtn;
    public Button closeBtn;
    public Button backBtn;
    public TextMeshProUGUI versionDisplay;
    public TextMeshProUGUI facebookStatusTxt;
    public TextMeshProUGUI facebookContactSupportTxt;
    OAuth2Client oauth2Client;
    
    public delegate void CompletionHandler(bool success, NetMsg.Response response);
    /// <summary>
    /// Set by Builder.Show. OnSigninFail and OnSigninFail report through it, falling back to a
    /// standard error panel when it is null.
    /// </summary>
    private CompletionHandler _onComplete = null;

    private void Start()
    {
        submitBtn.onClick.AddListener(OnSubmit);
        facebookBtn.onClick.AddListener(OnFacebookSignup);
        closeBtn.onClick.AddListener(Close);
        backBtn.onClick.AddListener(Back);
        privacyPolicyBtn.onClick.AddListener(PrivacyPolicy.GoTo);
        versionDisplay.text = String.Format(LanguageManager.Get("RevisionNumber"), BuildVersion.Revision);


        // Created in Start, so OnSubmit and OnFacebookSignup must not run before the panel has
        // started.
        oauth2Client = new OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        CheckLoggedInStatus();
    }

    public void CheckLoggedInStatus()
    {
        if (FB.IsLoggedIn)
        {
            // Runs on every entry while Facebook is logged in, not only right after signup.
            SendOneTimeDailyMessageOnSignup();

            FB.API("me?fields=name", HttpMethod.GET, delegate (IGraphResult fbResult)
            {
                // On a Graph API error, the panel keeps whatever Facebook UI state it already had.
                if (fbResult.Error == null)
                {
                    IDictionary<string, object> dict = fbResult.ResultDictionary;
                    string uid = dict["name"].ToString();
                    facebookStatusTxt.text = LanguageManager.Get("LoggedInName", uid);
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
    }

    private void Back()
    {
        Close();
        SwitchAccountPanel.Build()
        .Show();
    }

    public void OnSubmit()
    {
        // When a field is empty or no token is loaded, nothing happens and no message is shown.
        if (emailField.text != string.Empty && passwordField.text != string.Empty && AccessToken.IsTokenLoaded)
        {
            UIMgr.Instance.IsUILocked = true;
            NameValueCollection updateParams = new NameValueCollection();
            updateParams.Add("email", emailField.text);
            // The single password field fills both the password and its confirmation, so the
            // server-side match check always passes.
            updateParams.Add("password.password1", passwordField.text);
            updateParams.Add("password.password2", passwordField.text);
            oauth2Client.PerformTokenRequest(new UserUpdateRequest(updateParams), AccessToken.TokenInstance, (result) =>
            {
                UIMgr.Instance.IsUILocked = false;
                object idResult = null;
                // The success test is only whether the reply has an "id" key. Any other dictionary
                // is treated as a set of field errors.
                if (result.TryGetValue("id", out idResult))
                {
                    SendOneTimeDailyMessageOnSignup();
                    Close();
                    ConfirmationPopupPanel.Build()
                    .TTitle("WelcomeToJalvoLio")
                    .TMessage("DorveraAccountCreation")
                    .UseBigConfirm(true)
                    .ConfirmText(LanguageManager.Get("Dismiss"))
                    .Show();
                    PlatformUser.LoadCurrentUser(this, null, null);
                }
                else
                {
                    HandleErrors(result);
                }
            }, (response) =>
            {
                UIMgr.Instance.IsUILocked = false;
                ConfirmationPopupPanel.Build()
                    .TTitle("ErrorTitle")
                    .TMessage("ErrorText")
                    .UseBigConfirm(true)
                    .ConfirmText(LanguageManager.Get("Dismiss"))
                    .Show();
            });
        }
    }

    private void SendOneTimeDailyMessageOnSignup()
    {
        // The activity is found by its exact display name. If several match, the last one is used,
        // and if none match, no message is sent.
        List<DailyActivity> dailies = Account.Instance.character.dailyActivities;
        DailyActivity d = null;
        for (int i = 0; i < dailies.Count; ++i)
        {
            DailyActivity da = dailies[i];
            if (da.name == "Create or Link Account")
            {
                d = da;
            }
        }
        if (!ReferenceEquals(d, null))
        {
            DailyActivityMessages.ProgressOneTime(d.id, null, null);
        }
    }

    public void OnFacebookSignup()
    {
        // Promt player for FB login
        var perms = new List<string>() { "email", "user_friends" };
        FB.LogInWithReadPermissions(perms, delegate (ILoginResult result)
        {
            if (FB.IsLoggedIn)
            {
                UIMgr.Instance.IsUILocked = true;
                Facebook.Unity.AccessToken fbToken = Facebook.Unity.AccessToken.CurrentAccessToken;
                // Success means an account already exists for this Facebook user, so the panel
                // switches to it. Failure is taken to mean there is no such account, and the
                // Facebook identity is attached to the current one instead.
                oauth2Client.LoginThirdParty("facebook", fbToken.TokenString, fbToken.UserId, OnFacebookUserExists, (tokenResponse) =>
                {
                    AssociateFacebookWithAccount();
                });
            }
            else
            {
                Debug.Log("Facebook user was NOT signed in!");
            }
        });
    }

    public void AssociateFacebookWithAccount()
    {
        Facebook.Unity.AccessToken fbToken = Facebook.Unity.AccessToken.CurrentAccessToken;
        // AssociateFacebookWithAccount sends the request only when the SDK holds a current access
        // token. The UI lock set in OnFacebookSignup is released by the request's callbacks.
        if (fbToken != null)
        {
            NameValueCollection facebookInfo = new NameValueCollection();
            facebookInfo.Add("thirdparty.name", "facebook");
            facebookInfo.Add("thirdparty.uid", fbToken.UserId);
            facebookInfo.Add("thirdparty.access_token", fbToken.TokenString);
            facebookInfo.Add("client_id", Config.GetString("client_id"));             
            oauth2Client.PerformTokenRequest(new UserUpdateRequest(facebookInfo), AccessToken.TokenInstance, (result) =>
            {
                UIMgr.Instance.IsUILocked = false;
                object idResult = null;
                if (result.TryGetValue("id", out idResult))
                {
                    SendOneTimeDailyMessageOnSignup();
                    Close();
                    ConfirmationPopupPanel.Build()
                    .TTitle("WelcomeToJalvoLio")
                    .TMessage("DorveraAccountCreation")
                    .UseBigConfirm(true)
                    .ConfirmText(LanguageManager.Get("Dismiss"))
                    .Show();
                    PlatformUser.LoadCurrentUser(this, null, null);
                }
                else
                {
                    HandleErrors(result);
                }
            }, (response) =>
            {
                UIMgr.Instance.IsUILocked = false;
                ConfirmationPopupPanel.Build()
                    .TTitle("ErrorTitle")
                    .TMessage("ErrorText!")
                    .UseBigConfirm(true)
                    .ConfirmText(LanguageManager.Get("Dismiss"))
                    .Show();
            });
        }
    }

    private void OnFacebookUserExists(AccessToken token)
    {
        // The token passed in is not used. SwitchAccountPanel performs its own Facebook login.
        SwitchAccountPanel panel = SwitchAccountPanel.GetPanel();
        panel.LoginWithFacebook();
    }

    private void HandleErrors(Dictionary<string, object> errors)
    {
        string errorMessage = "Please verify the following errors.\n";
        // Only these keys are read, in this order. Error keys outside the list never reach the
        // message.
        string[] errorKeys = new string[] { "email", "password.password1", "password.password2", "userName", "firstName", "lastName", "thirdparty.name", "thirdparty.uid", "thirdparty.access_token" };
        foreach (string key in errorKeys)
        {
            if (errors.ContainsKey(key))
            {
                // Each value is read as a sequence of messages. For example, {"email": ["taken"]}
                // adds the line " - taken \n" after the header.
                System.Collections.IEnumerable errorItems = errors[key] as System.Collections.IEnumerable;
                if (errorItems != null)
                {
                    foreach (object error in errorItems)
                    {
                        errorMessage += string.Format(" - {0} \n", error.ToString());
                    }
                }
            }
        }

        ErrorPanel.DoStandardError("JalvoLio Account", errorMessage, () => { });
    }

    private void OnTokenRetrieved(AccessToken token)
    {
        AccessToken.SaveInstance(token);
        LoginMessages.Player(OnSigninSuccess, OnSigninFail);
    }

    private void OnSigninFail(NetMsg.Response response)
    {
        UIMgr.Instance.IsUILocked = false;
        Close();
        // With a completion handler, the caller decides how to report the failure. Otherwise the
        // standard error panel is shown.
        if (_onComplete != null)
        {
            _onComplete(false, response);
        }
        else
        {
            ErrorPanel.DoStandardErrorUnlockUI(response);
        }
    }

    private void OnSigninSuccess(NetMsg.Response response)
    {
        UIMgr.Instance.IsUILocked = false;
        Close();
        if(_onComplete != null)
        {
            _onComplete(true, response);
        }
        else
        {
            ErrorPanel.DoStandardError("Account Updated", LanguageManager.Get("AccountUpdatedMessage"));
        }
    }

    public static UpdateAccountPanel GetPanel()
    {
        UpdateAccountPanel panel = UIMgr.Instance.FindPanel<UpdateAccountPanel>();
        if(panel == null)
        {
            // Falls back to loading the panel prefab from Resources when UIMgr does not already
            // hold one.
            GameObject panelObj = Instantiate(Resources.Load<GameObject>("UI/UpdateAccountPanel"));
            panel = panelObj.GetComponent<UpdateAccountPanel>();
        }
        return panel;
    }

    public static Builder Build()
    {
        UpdateAccountPanel panel = GetPanel();
        return new Builder(panel);
    }
    public class Builder
    {
        private CompletionHandler _onComplete = null;
        private readonly UpdateAccountPanel _panel;
        public Builder(UpdateAccountPanel panel)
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
            // The handler is copied onto the panel only at Show time, so it replaces any handler
            // from an earlier Build on the same panel.
            _panel._onComplete = _onComplete;
            _panel.Open();
        }
    }
}
