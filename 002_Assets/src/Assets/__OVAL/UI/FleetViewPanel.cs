/*
 * Drives the fleet view screen for a player already in a fleet. Show resets the popups, fetches
 * the member list and the fleet/squad details from the server, and adjusts the leader-only
 * controls. Server replies fill the member rows, the message of the day and the enrollment text.
 * The arrow buttons cycle the enrollment enum fields locally, and only the confirm buttons send
 * the chosen state back. Start wires the button listeners once. Leaving or disbanding hands
 * control back to the parent panel's join state, and the invite popup turns an email or numeric id
 * into an invite request.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class FleetViewPanel : MonoBehaviour 
{
    public enum FleetType
{
    RESTRICTED,
    OPEN,
    CLOSED
}
public enum SquadType
{
    RESTRICTED,
    OPEN,
    CLOSED
}
	public RectTransform fleetMemberRoot;
	public FleetListMembersPrefab fleetMemberPrefab;
	public FleetPanel fleetParentPanel;
	public CanvasGroup viewStateCanvas;
	public TextMeshProUGUI fleetMembersCount;
	public GameObject membersObj;
	public Button leaveFleetBtn;
	public Button createSquadronBtn;
	public SquadronCreatePanel squadronCreatePanel;
	public SquadronViewPanel squadronViewPanel;
	public Button backToMySquadronBtn;
	public Toggle fleetTab;
	public Toggle squadTab;
	public Toggle manageTab;
	public Toggle manageFleetTab;
	public Toggle manageSquadTab;
	public RectTransform managementTabs;
	public RectTransform fleetManagementContent;
	public RectTransform squadManagementContent;
	public GameObject managementObj;
	public Button disbandFleetBtn;
	public Button inviteMembersBtn;
	public Button editMessageBtn;
	public TextMeshProUGUI optionsTxt;
	public TextMeshProUGUI optionsDescTxt;
	public Button leftOptionArrow;
	public Button rightOptionArrow;
	public Button confirmEnrollBtn;
	public TextMeshProUGUI squadOptionsTxt;
	public TextMeshProUGUI squadOptionsDescTxt;
	public Button squadLeftOptionArrow;
	public Button squadRightOptionArrow;
	public Button squadConfirmEnrollBtn;
	public CanvasGroup editMessageGroup;
	public Button submitMessageBtn;
	public Button closeMessageBtn;
	public InputField motdField;
	public Text messageTxt;
	public CanvasGroup addMemberPopup;
	public Text addMemberInfoText;
	public Button addMemberConfirmBtn;
	public Button closeMemberPopupBtn;
	public CanvasGroup addMemberConfirmGroup;
	public TextMeshProUGUI addMemberConfirmText;
	public TextMeshProUGUI motdText;

    /// <summary>
    /// Lower-case text of the selected fleet enrollment, rewritten by SetFleetOptions and sent
    /// unchanged by SetFleetEnrollment.
    /// </summary>
    public string enrollmentState;
    /// <summary>
    /// Squad enrollment choice; it starts as OPEN until GetDetails reports the server value.
    /// </summary>
    SquadType currentSquadType = SquadType.OPEN;
    FleetType _fleetType = FleetType.OPEN;

    /// <summary>
    /// The two server requests run asynchronously, so member rows and details arrive after this
    /// method returns. The leader-dependent layout is applied at once by UpdatePanelStatus.
    /// </summary>
    public void Show()
    {
        fleetTab.isOn = true;

        if (Account.Instance.environment.squadronsEnabled)
            fleetParentPanel.fleetPanelTitleTxt.text = LanguageManager.Get("FleetsAndSquadrons");
        else
            fleetParentPanel.fleetPanelTitleTxt.text = LanguageManager.Get("Fleets");

        fleetParentPanel.fleetSidebarTxt.text = Account.Instance.fleetInfo.fleetName.ToString();
        viewStateCanvas.SetVisible(true);
        addMemberConfirmGroup.SetVisible(false);
        addMemberPopup.gameObject.SetActive(false);
        editMessageGroup.gameObject.SetActive(false);
        membersObj.SetActive(true);
        GetMembers();
        GetDetails();
        // Both enrollment confirm buttons stay disabled until an arrow press changes the choice,
        // so the state just loaded from the server isn't resent unchanged.
        confirmEnrollBtn.interactable = false;
        squadConfirmEnrollBtn.interactable = false;
        UpdatePanelStatus();
    }

    public void UpdatePanelStatus() 
    {
        bool isFleetLeader = Account.Instance.IsFleetLeader();
        bool isSquadLeader = Account.Instance.IsSquadLeader();

        // Squad leaders get the squad management tab shown and selected; the fleet branch below
        // may then deselect it.
        if (isSquadLeader)
        {
            manageSquadTab.gameObject.SetActive(true);
            manageSquadTab.isOn = true;
            squadManagementContent.gameObject.SetActive(true);
        }
        else
        {
            manageSquadTab.gameObject.SetActive(false);
            manageSquadTab.isOn = false;
            squadManagementContent.gameObject.SetActive(false);
        }

        if (isFleetLeader)
        {
            editMessageBtn.gameObject.SetActive(true);
            leaveFleetBtn.gameObject.SetActive(false);
            manageFleetTab.gameObject.SetActive(true);
            // When the player leads both the fleet and a squad, this turns the squad tab off again
            // so the fleet management tab ends up selected.
            manageSquadTab.isOn = false;
            manageFleetTab.isOn = true;
            fleetManagementContent.gameObject.SetActive(true);
        }
        else
        {
            editMessageBtn.gameObject.SetActive(false);
            leaveFleetBtn.gameObject.SetActive(true);
            manageFleetTab.gameObject.SetActive(false);
            manageFleetTab.isOn = false;
            fleetManagementContent.gameObject.SetActive(false);
        }

        // The outer Manage tab appears for either kind of leader.
        if (isFleetLeader || isSquadLeader)
            manageTab.gameObject.SetActive(true);
        else
            manageTab.gameObject.SetActive(false);

        if (!isFleetLeader || !isSquadLeader)
        {
            manageSquadTab.gameObject.SetActive(false);
            manageFleetTab.gameObject.SetActive(false);
        }
    }

	public void Hide() 
    { 
        viewStateCanvas.SetVisible(false);
    }

	/// <summary>
	/// Squad-related tabs and panels are hidden here when the environment disables squadrons. The
	/// listeners added in Start are registered once per component, so repeated Show calls don't
	/// stack them.
	/// </summary>
	void Start() 
    {
        if (Account.Instance.environment.squadronsEnabled)
            activateSquads(true);
        else
            activateSquads(false);
        
		disbandFleetBtn.onClick.AddListener(ConfirmDisbandFleet);
		inviteMembersBtn.onClick.AddListener(InviteMembers);		
		leaveFleetBtn.onClick.AddListener(ConfirmLeaveFleet);
        createSquadronBtn.onClick.AddListener(ShowCreateSquadron);
        backToMySquadronBtn.onClick.AddListener(squadronViewPanel.CheckSquadStatus);

		editMessageBtn.onClick.AddListener(() => {
			editMessageGroup.gameObject.SetActive(true);
		});
		closeMessageBtn.onClick.AddListener(() => {
			editMessageGroup.gameObject.SetActive(false);
		});
		submitMessageBtn.onClick.AddListener(SubmitMessage);


		leftOptionArrow.onClick.AddListener(FleetOptionsLeft);
        rightOptionArrow.onClick.AddListener(FleetOptionsRight);
        confirmEnrollBtn.onClick.AddListener(SetFleetEnrollment);
        squadLeftOptionArrow.onClick.AddListener(SquadOptionsLeft);
        squadRightOptionArrow.onClick.AddListener(SquadOptionsRight);
        squadConfirmEnrollBtn.onClick.AddListener(SetSquadEnrollment);
	}
	/// <summary>
	/// Old rows are cleared before the request so a refresh replaces the list rather than appending
	/// to it. Each prefab row gets this panel as its parent so it can call back. One page of up to
	/// 50 members is requested with rank 0. With 12 members returned and a maximum of 30, the label
	/// reads the localized "Fleet" followed by "12/30".
	/// </summary>
	public void GetMembers() 
    {		
        TransformExtensions.ClearChildren(fleetMemberRoot);
		FleetMessages.GetFleetMembersWithRank(Account.Instance.fleetInfo.fleetID, rank: 0, perPage: 50, okCallback: (NetMsg.Response response) => 
        {   

			Fleet.GetFleetMembersResponse result = new Fleet.GetFleetMembersResponse();
			response.DeserializeInto(result);
			
			for (var i = 0; i < result.fleet.members.Count; i++) 
            {
				var instance = Instantiate(fleetMemberPrefab);
                instance.Set(result.fleet.members[i]);
                instance.fleetParentPanel = this;
				instance.transform.SetParent(fleetMemberRoot);
				instance.transform.Reset();
			}
			fleetMembersCount.text = LanguageManager.Get("Fleet") + " " + result.fleet.members.Count.ToString() + "/" + Account.Instance.fleetInfo.GetMaxFleetSize();
		}, errorCallback: ErrorPanel.DoStandardErrorUnlockUI);
	}

	/// <summary>
	/// The UI is locked during the request and unlocked on success; failures go to
	/// ErrorPanel.DoStandardErrorUnlockUI. After success the confirm button is disabled again until
	/// the next arrow press.
	/// </summary>
	void SetFleetEnrollment() 
    { 
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.ChangeEnrollmentState(Account.Instance.GetFleetId(), enrollmentState, response => 
        {
            UIMgr.Instance.IsUILocked = false;
            confirmEnrollBtn.interactable = false;
        }, 
            ErrorPanel.DoStandardErrorUnlockUI); 
    }
    void SetSquadEnrollment() 
    { 
        UIMgr.Instance.IsUILocked = true;
        // Unlike the fleet request, the squad request sends the enum name itself, so CLOSED is
        // sent as "CLOSED".
        FleetMessages.ChangeEnrollmentState(Account.Instance.GetSquadId(), currentSquadType.ToString(), response => 
        {
            UIMgr.Instance.IsUILocked = false;
            squadConfirmEnrollBtn.interactable = false;
        }, 
            ErrorPanel.DoStandardErrorUnlockUI); 
    }
    /// <summary>
    /// A squad id above zero selects the combined fleet-and-squad request; otherwise only fleet
    /// details are fetched, read from the response's "fleet" object. The message of the day is
    /// overwritten only when the reply carries one, so a null motd leaves the earlier text showing.
    /// </summary>
    void GetDetails()
    {
        long fleetId = Account.Instance.GetFleetId();
        long squadId = Account.Instance.GetSquadId();
        if (squadId > 0)
        {
            FleetMessages.GetFleetAndSquadDetails(fleetId, squadId, okCallback: (NetMsg.Response response) =>
            {

                Fleet.GetFleetAndSquadResponse result = new Fleet.GetFleetAndSquadResponse();
                response.DeserializeInto(result);

                if (result.fleetInfo != null)
                {
                    if(result.fleetInfo.motd!= null)
                    {
                        motdText.text = result.fleetInfo.motd;
                    }
                    SetEnrollmentState(result.fleetInfo.enrollmentState);
                }

                if (result.squadInfo!= null)
                {
                    SetSquadEnrollmentState(result.squadInfo.enrollmentState);
                }

            }, errorCallback: ErrorPanel.DoStandardErrorUnlockUI);
        }
        else
        {
            FleetMessages.GetFleetDetails(fleetId, okCallback: (NetMsg.Response response) =>
            {

                Fleet.GetFleetDetailsResponse result = new Fleet.GetFleetDetailsResponse();
                response.DeserializeInto("fleet", result);

                if (result.motd != null)
                {
                    motdText.text = result.motd;
                }
                SetEnrollmentState(result.enrollmentState);

            }, errorCallback: ErrorPanel.DoStandardErrorUnlockUI);
        }
    }

    /// <summary>
    /// Matching ignores case, so "Open" and "OPEN" both select OPEN. A string matching none of the
    /// cases keeps the previous choice, and the labels are refreshed either way.
    /// </summary>
    void SetEnrollmentState(string enrollment)
    { 
        switch (enrollment.ToLower())
        {
            case "restricted":
                _fleetType = FleetType.RESTRICTED;
                break;
            case "open":
                _fleetType = FleetType.OPEN;
                break;
            case "closed":
                _fleetType = FleetType.CLOSED;
                break;
        }
        SetFleetOptions();
    }
    /// <summary>
    /// Same mapping as SetEnrollmentState, applied to the squad choice and the squad labels.
    /// </summary>
    void SetSquadEnrollmentState(string enrollment)
    {
        switch (enrollment.ToLower())
        {
            case "restricted":
                currentSquadType = SquadType.RESTRICTED;
                break;
            case "open":
                currentSquadType = SquadType.OPEN;
                break;
            case "closed":
                currentSquadType = SquadType.CLOSED;
                break;
        }
        SetSquadOptions();
    }

    void ShowCreateSquadron()
    {
        squadronCreatePanel.Show();
        Hide();
    }

	/// <summary>
	/// Leaving takes one confirmation; disbanding below may take two.
	/// </summary>
	void ConfirmLeaveFleet() 
    {
        ConfirmationPopupPanel.Build()
        .TTitle("FleetLeaveTitle")
        .TMessage("FleetLeaveMsg")
        .UseBigConfirm(false)
        .OnConfirm(() => LeaveFleet())
        .Show();
	}
    void ConfirmDisbandFleet()
    {
        ConfirmationPopupPanel.Build()
        .TTitle("FleetDisbandTitle")
        .TMessage("FleetDisbandMsg")
        .UseBigConfirm(false)
        .OnConfirm(() => ConfirmDisbandFleetSquad())
        .Show();
    }

    /// <summary>
    /// With squadrons enabled, a second warning about squads must be confirmed before the disband
    /// request is sent; otherwise the request goes straight out.
    /// </summary>
    void ConfirmDisbandFleetSquad() 
    {
        if (Account.Instance.environment.squadronsEnabled)
        {
            ConfirmationPopupPanel.Build()
            .TTitle("FleetDisbandTitle")
            .TMessage("FleetDisbandMsgExtra")
            .UseBigConfirm(false)
            .OnConfirm(() => DisbandFleet())
            .Show();
        }
        else
            DisbandFleet();
    }

	void LeaveFleet() 
    {
		// On success the squadron count is reset and the parent panel switches to its join state,
		// with the join tab highlighted and the create tab dimmed.
		FleetMessages.KickOrLeave(Account.Instance.fleetInfo.fleetID, Account.Instance.dbid, okCallback: (response) => 
        {
            squadronViewPanel.ResetMemberCount();   
            fleetParentPanel.SetFleetState(FleetPanel.FleetState.JOIN);
			fleetParentPanel.fleetCreateTab.image.color = UIConfig.UIColor.BlueDeep;
			fleetParentPanel.fleetJoinTab.image.color = UIConfig.UIColor.BlueHighlight;
		}, errorCallback: ErrorPanel.DoStandardErrorUnlockUI);
	}

    public void ResetFleetPanel() 
    {
    }

    void DisbandFleet() 
    {
		FleetMessages.DisbandFleet(Account.Instance.fleetInfo.fleetID, okCallback: (response) => 
        {
            squadronViewPanel.ResetMemberCount();
            fleetParentPanel.SetFleetState(FleetPanel.FleetState.JOIN);
            fleetParentPanel.fleetCreateTab.image.color = UIConfig.UIColor.BlueDeep;
            fleetParentPanel.fleetJoinTab.image.color = UIConfig.UIColor.BlueHighlight;
		}, errorCallback: ErrorPanel.DoStandardErrorUnlockUI);
	}

	/// <summary>
	/// An empty entry does nothing. Text containing "@" is sent as an email invite; anything else
	/// must parse as a long id. For example, "48213" invites that id, while "abc" or an
	/// out-of-range number throws and shows the invalid-search message. Server error code 210 maps
	/// to the already-in-fleet message, 205 to not-eligible, and any other code to not-found.
	/// </summary>
	void AddMemberConfirm() 
    { 
        if (addMemberInfoText.text != string.Empty)
        {
            if (addMemberInfoText.text.Contains("@"))
            {
                FleetMessages.InviteByEmail(Account.Instance.fleetInfo.fleetID, addMemberInfoText.text, okCallback: (NetMsg.Response response) => 
                {
                    addMemberConfirmText.text = LanguageManager.Get("FleetPlayerInvited");
                    addMemberConfirmText.color = Color.green;

                }, errorCallback: (NetMsg.Response error) => 
                {
                    Fleet.FleetError fleetError = new Fleet.FleetError();                                       
                    // The error code is read from the raw response text instead of going through
                    // the standard error handler, so the popup can show a specific message.
                    var dict = MiniJSON.Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;                    
                    JsonSerializable.Deserialize(fleetError, dict);

                    if (fleetError.code == 210)
                    {
                        addMemberConfirmText.text = LanguageManager.Get("FleetPlayerInFleet");
                        addMemberConfirmText.color = Color.red;
                    }
                    else if (fleetError.code == 205)
                    {
                        addMemberConfirmText.text = LanguageManager.Get("FleetPlayerNotEligible");
                        addMemberConfirmText.color = Color.red;                    
                    }
                    else
                    {
                        addMemberConfirmText.text = LanguageManager.Get("FleetPlayerNotFound");
                        addMemberConfirmText.color = Color.red;
                    }
                });
            }
            else
            {
                try
                {
                    long result = long.Parse(addMemberInfoText.text);
                    FleetMessages.InviteByDbid(Account.Instance.fleetInfo.fleetID, result, okCallback: (NetMsg.Response response) => 
                    {
                        addMemberConfirmText.text = LanguageManager.Get("FleetPlayerInvited");
                        addMemberConfirmText.color = Color.green;

                    }, errorCallback: (NetMsg.Response error) => 
                    {
                        Fleet.FleetError fleetError = new Fleet.FleetError();
                        var dict = MiniJSON.Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;
                        JsonSerializable.Deserialize(fleetError, dict);

                        if (fleetError.code == 210)
                        {
                            addMemberConfirmText.text = LanguageManager.Get("FleetPlayerInFleet");
                            addMemberConfirmText.color = Color.red;
                        }
                        else if (fleetError.code == 205)
                        {
                            addMemberConfirmText.text = LanguageManager.Get("FleetPlayerNotEligible");
                            addMemberConfirmText.color = Color.red;
                        }
                        else
                        {
                            addMemberConfirmText.text = LanguageManager.Get("FleetPlayerNotFound");
                            addMemberConfirmText.color = Color.red;
                        }
                    });
                }
                catch
                {
                    addMemberConfirmText.text = LanguageManager.Get("FleetInvalidSearch");
                    addMemberConfirmText.color = Color.red;
                }
            }
            // The result area is shown right after the request starts. Its text is filled in later
            // by a callback, or was already set by the catch.
            addMemberConfirmGroup.SetVisible(true);
        }
    }
	/// <summary>
	/// The confirm listener is added each time the popup opens, and the close button removes the
	/// listeners on both buttons, so the next opening starts from this method's additions.
	/// </summary>
	void InviteMembers()
    {
		addMemberPopup.gameObject.SetActive(true);
        addMemberConfirmGroup.SetVisible(false);
		addMemberConfirmBtn.onClick.AddListener(AddMemberConfirm);
		closeMemberPopupBtn.onClick.AddListener(() => { addMemberPopup.gameObject.SetActive(false); closeMemberPopupBtn.onClick.RemoveAllListeners(); addMemberConfirmBtn.onClick.RemoveAllListeners(); });
	}
    /// <summary>
    /// The on-screen message is taken from the input field only after the server accepts it; on
    /// failure this code leaves the editor open.
    /// </summary>
    void SubmitMessage()
    {
        FleetMessages.SetMotd(Account.Instance.fleetInfo.fleetID, motdField.text, okCallback: (response) =>
        {
            motdText.text = motdField.text;
            editMessageGroup.gameObject.SetActive(false);

        }, errorCallback: ErrorPanel.DoStandardErrorUnlockUI);
    }

    /// <summary>
    /// Also keeps enrollmentState in step with _fleetType, because SetFleetEnrollment sends that
    /// string.
    /// </summary>
    void SetFleetOptions() 
    {
        switch (_fleetType)
        {
            case FleetType.RESTRICTED:                
                enrollmentState = "restricted";
                optionsTxt.text = LanguageManager.Get("fleetOptionsInfoRestricted");
                optionsDescTxt.text = LanguageManager.Get("fleetOptionsDescRestricted");
                break;
            case FleetType.CLOSED:
                enrollmentState = "closed";
                optionsTxt.text = LanguageManager.Get("fleetOptionsInfoClosed");
                optionsDescTxt.text = LanguageManager.Get("fleetOptionsDescClosed");
                break;
            case FleetType.OPEN:
                enrollmentState = "open";
                optionsTxt.text = LanguageManager.Get("fleetOptionsInfoOpen");
                optionsDescTxt.text = LanguageManager.Get("fleetOptionsDescOpen");
                break;
            default:
                break;
        }
    }

	/// <summary>
	/// Steps backward through RESTRICTED, OPEN, CLOSED with wraparound: CLOSED goes to OPEN, OPEN
	/// to RESTRICTED, and RESTRICTED wraps to CLOSED. The subtraction relies on the members'
	/// implicit values 0, 1 and 2.
	/// </summary>
	void FleetOptionsLeft()
    {
        confirmEnrollBtn.interactable = true;

        if (_fleetType == FleetType.RESTRICTED)
        {
            _fleetType = FleetType.CLOSED;
        }
        else
            _fleetType = _fleetType - 1;

        SetFleetOptions();
	}

	/// <summary>
	/// Steps forward with wraparound: RESTRICTED to OPEN, OPEN to CLOSED, CLOSED back to
	/// RESTRICTED.
	/// </summary>
	void FleetOptionsRight()
    {
        confirmEnrollBtn.interactable = true;

        if (_fleetType == FleetType.CLOSED)
        {
            _fleetType = FleetType.RESTRICTED;
        }   
        else
            _fleetType = _fleetType + 1;

        SetFleetOptions();
	}

    /// <summary>
    /// Only the labels change here; SetSquadEnrollment reads currentSquadType directly.
    /// </summary>
    void SetSquadOptions()
    {
        switch (currentSquadType)
        {
            case SquadType.RESTRICTED:
                squadOptionsTxt.text = LanguageManager.Get("SquadOptionsInfoRestricted");
                squadOptionsDescTxt.text = LanguageManager.Get("SquadOptionsDescRestricted");
                break;
            case SquadType.CLOSED:
                squadOptionsTxt.text = LanguageManager.Get("SquadOptionsInfoClosed");
                squadOptionsDescTxt.text = LanguageManager.Get("SquadOptionsDescClosed");
                break;
            case SquadType.OPEN:
                squadOptionsTxt.text = LanguageManager.Get("SquadOptionsInfoOpen");
                squadOptionsDescTxt.text = LanguageManager.Get("SquadOptionsDescOpen");
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Same wraparound stepping as FleetOptionsLeft, applied to the squad choice.
    /// </summary>
    void SquadOptionsLeft()
    {
        squadConfirmEnrollBtn.interactable = true;

        if (currentSquadType == SquadType.RESTRICTED)
        {
            currentSquadType = SquadType.CLOSED;
        }
        else
            currentSquadType = currentSquadType - 1;

        SetSquadOptions();
    }

    /// <summary>
    /// Same as FleetOptionsRight, applied to the squad choice.
    /// </summary>
    void SquadOptionsRight()
    {
        squadConfirmEnrollBtn.interactable = true;

        if (currentSquadType == SquadType.CLOSED)
        {
            currentSquadType = SquadType.RESTRICTED;
        }
        else
            currentSquadType = currentSquadType + 1;

        SetSquadOptions();
    }

    /// <summary>
    /// Toggles the squad tab, squad management tab, squadron view and create panels, and the
    /// management tab strip together.
    /// </summary>
    void activateSquads(bool enabled)
    {
        squadTab.gameObject.SetActive(enabled);
        manageSquadTab.gameObject.SetActive(enabled);
        squadronViewPanel.gameObject.SetActive(enabled);
        squadronCreatePanel.gameObject.SetActive(enabled);
        managementTabs.gameObject.SetActive(enabled);

    }

}
