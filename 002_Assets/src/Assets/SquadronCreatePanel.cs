/*
 * Runs the squadron creation screen. Show opens it only when squadrons are enabled and the player
 * is in a fleet, and it wires the name field and the option arrows; Hide removes the arrow
 * listeners again. The typed name is checked for length locally, then with the server, and the
 * result decides whether the create button is enabled. The arrows cycle the enrollment type. On
 * confirm, that type's enum name is sent with the upper-cased name, and on success the screen
 * returns to the fleet view.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class SquadronCreatePanel : MonoBehaviour
{
    public FleetViewPanel               mainViewState;
    public CanvasGroup                  squadCreateCanvas;
    public SquadronViewPanel            squadronViewState;
    // Squad Name
    public UnityEngine.UI.Button        backBtn;
    public UnityEngine.UI.Button        createSquadBtn;
    public UnityEngine.UI.Button        leftOptionArrow;
    public UnityEngine.UI.Button        rightOptionArrow;
    public UnityEngine.UI.Text          squadNameTxt;
    public LocalizedText                optionsTxt;
    public LocalizedText                optionsDescTxt;
    public UnityEngine.UI.InputField    squadInputName;
    public TMPro.TextMeshProUGUI        squadAvailableFeedback;
    public int MIN_NAME_LENGTH          = 3;
    // Squad Options
    public enum SquadType
    {
        RESTRICTED,
        OPEN,
        CLOSED
    }
    // Private var
    private SquadType currentSquadType  = SquadType.OPEN;

    // Start is called before the first frame update
    public void Start()
    {
        backBtn.onClick.AddListener(BackToList);
        createSquadBtn.onClick.AddListener(ConfirmCreateSquad);
    }

    /// <summary>
    /// A name under three characters disables creation and shows the too-short message without
    /// asking the server. Otherwise the server check runs asynchronously, and only its success or
    /// error callback sets the button and the green or red feedback. The response body is never
    /// inspected.
    /// </summary>
    private void CheckSquadName()
    {
        //Check min length
        if (squadNameTxt.text.Length < 3)
        {
            createSquadBtn.interactable = false;
            string squadMinLengthMsg = LanguageManager.instance.GetValue("SquadNameTooShort");
            squadAvailableFeedback.text = string.Format(squadMinLengthMsg, MIN_NAME_LENGTH.ToString());
            squadAvailableFeedback.color = Color.red;
        }
        else
        { 
            FleetMessages.CheckName(squadNameTxt.text, new NetMsg.CallbackDelegate(response =>
            {
                createSquadBtn.interactable = true;
                squadAvailableFeedback.text = LanguageManager.Get("SquadNameAvailable");
                squadAvailableFeedback.color = Color.green;
            }), new NetMsg.CallbackDelegate(error =>
            {
                createSquadBtn.interactable = false;
                squadAvailableFeedback.text = LanguageManager.Get("SquadNameNotAvailable");
                squadAvailableFeedback.color = Color.red;
            }));
        }
    }

    // Optios
    private void SetSquadOptions()
    {
        // Both localized labels are switched together, so the title and the description always
        // describe the same type.
        switch(currentSquadType)
        {
            case SquadType.RESTRICTED: optionsTxt.SetKey("SquadOptionsInfoRestricted"); optionsDescTxt.SetKey("SquadOptionsDescRestricted"); break;
            case SquadType.CLOSED: optionsTxt.SetKey("SquadOptionsInfoClosed"); optionsDescTxt.SetKey("SquadOptionsDescClosed"); break;
            case SquadType.OPEN: optionsTxt.SetKey("SquadOptionsInfoOpen"); optionsDescTxt.SetKey("SquadOptionsDescOpen"); break;
        }
    }
    private void SquadOptionsLeft()
    {
        // For example, left from OPEN (1) gives RESTRICTED (0), and left from RESTRICTED wraps to
        // CLOSED.
        if (currentSquadType == SquadType.RESTRICTED)
            currentSquadType = SquadType.CLOSED;
        else
            currentSquadType = currentSquadType - 1;
        SetSquadOptions();
    }
    private void SquadOptionsRight()
    {
        // For example, right from OPEN gives CLOSED, and right from CLOSED wraps to RESTRICTED.
        if (currentSquadType == SquadType.CLOSED)
            currentSquadType = SquadType.RESTRICTED;
        else
            currentSquadType = currentSquadType + 1;
        SetSquadOptions();
    }

    //Scene GUI setup
    public void Show()
    {
        // When creation is not allowed, nothing is shown and no listeners are added.
        if (AllowedToCreate())
        {
            squadCreateCanvas.SetVisible(true);
            // Disable button
            createSquadBtn.interactable = false;
            // clear text
            squadAvailableFeedback.text = string.Empty;

            // Check previous name
            if (squadNameTxt.text.Length > 0)
                CheckSquadName();

            // The name is validated when editing ends, not on each keystroke.
            squadInputName.onEndEdit.AddListener((value) =>
            {
                CheckSquadName();
            });
            // Hide removes these two listeners, so showing the panel again after hiding it does
            // not stack them.
            leftOptionArrow.onClick.AddListener(SquadOptionsLeft);
            rightOptionArrow.onClick.AddListener(SquadOptionsRight);
        }
    }

    public void Hide()
    {
        squadCreateCanvas.SetVisible(false);
        leftOptionArrow.onClick.RemoveAllListeners();
        rightOptionArrow.onClick.RemoveAllListeners();
    }
    public void BackToList()
    {
        mainViewState.Show();
        this.Hide();
    }
    public void ConfirmCreateSquad()
    {
        ConfirmationPopupPanel.Build()
            .ConfirmText(LanguageManager.Get("SquadCreateBtn"))
            .OnConfirm(OnConfirmCreateSquad)
            .UseBigConfirm(true)
            .TTitle("SquadCreate")
            .TMessage("SquadCreateMsgINSERT NAME HEREAreYouSure")
            .Show();
    }
    public void OnConfirmCreateSquad() 
    {

        // The UI is locked before the request. The success callback unlocks it, and errors go to
        // ErrorPanel.DoStandardErrorUnlockUI.
        UIMgr.Instance.IsUILocked = true;
        long fleetId = Account.Instance.GetFleetId();
        if (fleetId > 0)
        {
            // The arguments sent are the name in upper case, an empty string, the fixed "badge1",
            // and the enum name of the chosen type, such as "OPEN".
            FleetMessages.CreateSquad(fleetId, squadInputName.text.ToUpper(), string.Empty, "badge1", currentSquadType.ToString(), response =>
            {
                UIMgr.Instance.IsUILocked = false;
                // After returning to the fleet view, the squadron panel re-reads membership and
                // the fleet panel updates its state.
                BackToList();
                squadronViewState.CheckSquadStatus();
                mainViewState.UpdatePanelStatus();
            }, ErrorPanel.DoStandardErrorUnlockUI);
        }
    }

    /// <summary>
    /// Returns true only when the environment enables squadrons and the account is in a fleet.
    /// </summary>
    private bool AllowedToCreate()
    {
        if (Account.Instance.environment.squadronsEnabled && Account.Instance.InFleet())
        {
            return true;
        }
        return false;
    }

}
