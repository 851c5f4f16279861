/*
 * Lets the player discard the current game by provisioning a fresh guest account. The reset button
 * asks for confirmation, then requests a guest token with TalreRia.OAuth2Client, saves it, and
 * logs the player in again. The UI stays locked from the request until the login succeeds or
 * fails.
 */
#pragma warning disable 0168
using UnityEngine.UI;

public class TutorialResetPanel : UIPanel
{
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.TutorialReset; } }

    public Button resetBtn;

    private void Start()
    {
        if (resetBtn != null)
        {
            resetBtn.onClick.AddListener(() =>
            {
                ConfirmationPopupPanel.Build()
                .Message("Are you sure you want to reset the game?")
                .ConfirmText("RESET GAME")
                .CancelText("CANCEL")
                .UseBigConfirm(false)
                .OnConfirm(() => 
                {
                    TalreRia.OAuth2Client client = new TalreRia.OAuth2Client(this, Config.GetString("platform"), Config.GetString("client_id"));
                    // Locked before the token request. OnSigninFail and OnSigninSuccess unlock it
                    // again.
                    UIMgr.Instance.IsUILocked = true;
                    client.ProvisionGuest(OnTokenRetrieved, OnSigninFail);
                })
                .Show();
            });
        }
    }

    private void OnTokenRetrieved(TalreRia.AccessToken token)
    {
        TalreRia.AccessToken.SaveInstance(token);
        LoginMessages.Player(OnSigninSuccess, OnSigninFail);
    }

    private void OnSigninFail(NetMsg.Response response)
    {
        UIMgr.Instance.IsUILocked = false;
        ErrorPanel.DoStandardErrorUnlockUI(response);
    }

    private void OnSigninSuccess(NetMsg.Response response)
    {
        UIMgr.Instance.IsUILocked = false;
        // Sign-in success only reports the account change and asks for a restart. It does not
        // reload anything here.
        ErrorPanel.DoStandardError("Account Switched", "Your account has been changed, please quit the application and restart.");
    }
}
