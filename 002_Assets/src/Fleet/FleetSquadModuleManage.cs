/*
 * Shows the player's own squadron and its management popups. GetMembers fills squadMemberRoot with
 * up to 50 squad members and selects the first; MemberSelected then keeps only the chosen row
 * selected. SetupManagement wires buttons by role: a squad leader gets disband, the leader actions
 * and invite, while others get leave and lose the message button. Enrollment editing uses two
 * fields: _actualSquadType holds the known state and _squadType the value being browsed with the
 * arrows. The change button is enabled only when the two differ, and after a successful change the
 * browsed value becomes the actual one. Leave and disband first ask for confirmation and refresh
 * the hub afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FleetSquadModuleManage : MonoBehaviour {

    public TMPro.TextMeshProUGUI squadNameTxt;
    public Button motdBtn;
    public TMPro.TextMeshProUGUI motdText;
    public Button infoBtn;
    public Button leaveBtn;
    public TMPro.TextMeshProUGUI leaveBtnText;
    public Button manageBtn;
    public TMPro.TextMeshProUGUI squadNumTxt;
    public TMPro.TextMeshProUGUI squadNumMaxTxt;
    public FleetHubListMembersPrefab fleetMemberPrefab;
    public RectTransform squadMemberRoot;
    public FleetHubPanel fleetHubPanel;

    [Header("Squad Management Popup")]
    public CanvasGroup squadManagePopup;

    public Button mgmtInviteBtn;
    public Button mgmtLeftBtn;
    public Button mgmtRightBtn;
    public TMPro.TextMeshProUGUI mgmtSquadEnrollmentDescTxt;
    public TMPro.TextMeshProUGUI mgmtSquadEnrollmentTxt;
    public Button mgmtCloseBtn;
    public Button mgmtChangeBtn;
    public GameObject actionsLeader;
    public GameObject actionsAnyMember;

    [Header("Invite Member Popup")]
    public CanvasGroup squadInviteMemberPopup;

    public RectTransform fleetMemberRoot;
    public FleetHubSquadronListInvitePrefab fleetInviteMemberPrefab;
    public Button inviteCloseBtn;

    /// <summary>
    /// Enrollment type last set by SetEnrollmentState or by a successful change.
    /// </summary>
    SquadType _actualSquadType = SquadType.OPEN;

    /// <summary>
    /// Type currently shown in the management popup while the user browses with the arrows.
    /// </summary>
    SquadType _squadType = SquadType.OPEN;

    /// <summary>
    /// Lower-case string form of _squadType; SetSquadOptions keeps it in step, and
    /// SetSquadEnrollment sends it.
    /// </summary>
    string _enrollmentState = "open";

    /// <summary>
    /// The arrow handlers step through these by numeric value, so the order RESTRICTED, OPEN,
    /// CLOSED defines the cycle.
    /// </summary>
    enum SquadType
    {
        RESTRICTED,
        OPEN,
        CLOSED
    }

    public void SetMotd(string motd)
    {
        motdText.text = motd;
    }

    public void SetName(string squadronName)
    {
        squadNameTxt.text = squadronName;
    }

    public void SetupManagement()
    {
        // Removing earlier listeners first means a repeated setup doesn't register handlers twice.
        TeardownManagement();

        //setup management button listeners

        motdBtn.onClick.AddListener(SubmitMessage);

        manageBtn.onClick.AddListener(ManageSquad);

		// Role decides whether leaveBtn disbands the squad or leaves it.
		if (Account.Instance.IsSquadLeader())
        {
            leaveBtnText.text = LanguageManager.Get("FleetV2Disband");
            leaveBtn.onClick.AddListener(ConfirmDisbandSquad);
            actionsLeader.gameObject.SetActive(true);
            mgmtInviteBtn.gameObject.SetActive(true);
            mgmtInviteBtn.onClick.AddListener(InviteMember);
        }
        else
        {
            motdBtn.gameObject.SetActive(false);
            leaveBtnText.text = LanguageManager.Get("FleetV2Leave");
            leaveBtn.onClick.AddListener(ConfirmLeaveSquad);
            actionsLeader.gameObject.SetActive(false);
            mgmtInviteBtn.gameObject.SetActive(false);
        }


    }

    public void TeardownManagement()
    {
        motdBtn.onClick.RemoveAllListeners();
        infoBtn.onClick.RemoveAllListeners();
        manageBtn.onClick.RemoveAllListeners();
        leaveBtn.onClick.RemoveAllListeners();
        mgmtInviteBtn.onClick.RemoveAllListeners();
    }

    public void GetMembers()
    {

        squadMemberRoot.ClearChildren();

        // The UI stays locked until the response arrives; the success callback unlocks it.
        UIMgr.Instance.IsUILocked = true;

        FleetMessages.GetFleetMembersWithRank(Account.Instance.GetSquadId(), 0, 50,
            response =>
            {
                UIMgr.Instance.IsUILocked = false;

                Fleet.GetFleetMembersResponse fleetResponse = new Fleet.GetFleetMembersResponse();
                response.DeserializeInto(fleetResponse);

                // Only a squad leader gets rank-gated rights on the rows, and this module is
                // passed in the last slot with the fleet-module slot left null.
                bool leaderPermission = Account.Instance.IsSquadLeader();

                squadNumTxt.text = fleetResponse.fleet.members.Count.ToString();
                squadNumMaxTxt.text = "5";

                for (int i = 0; i < fleetResponse.fleet.members.Count; i++)
				{

					Fleet.FleetMember details = fleetResponse.fleet.members[i];

					FleetHubListMembersPrefab gridItem = Instantiate(fleetMemberPrefab);
					gridItem.Set(details, leaderPermission, null, this);
					gridItem.transform.SetParent(squadMemberRoot);
					gridItem.transform.Reset();

					//Select first element
					if (i == 0)
					{
						gridItem.SelectMember();
					}
					else
					{
						gridItem.DeselectMember();
					}
				}

            },
			ErrorPanel.DoStandardErrorUnlockUI
		);
    }


    /// <summary>
    /// Fills the invite popup with up to 50 members of the whole fleet, not just the squad,
    /// replacing earlier rows with one invite row each.
    /// </summary>
    public void GetFleetMembersForInvite()
    {

        fleetMemberRoot.ClearChildren();

        UIMgr.Instance.IsUILocked = true;

        FleetMessages.GetFleetMembersWithRank(Account.Instance.GetFleetId(), 0, 50,
            response =>
            {
                UIMgr.Instance.IsUILocked = false;

                Fleet.GetFleetMembersResponse fleetResponse = new Fleet.GetFleetMembersResponse();
                response.DeserializeInto(fleetResponse);

                for (int i = 0; i < fleetResponse.fleet.members.Count; i++)
                {

                    Fleet.FleetMember member = fleetResponse.fleet.members[i];

                    FleetHubSquadronListInvitePrefab gridItem = Instantiate(fleetInviteMemberPrefab);
                    gridItem.Set(member);
                    gridItem.transform.SetParent(fleetMemberRoot);
                    gridItem.transform.Reset();

                }

            },
            ErrorPanel.DoStandardErrorUnlockUI
        );
    }


    void ConfirmLeaveSquad()
    {
        ConfirmationPopupPanel.Build()
           .TTitle("SquadLeave")
           .TMessage("SquadLeaveMsg")
           .UseBigConfirm(false)
           .OnConfirm(() =>
           {
               OnConfirmLeaveSquad();
           })
           .Show();
    }

    public void OnConfirmLeaveSquad()
    {
        // The popup is closed before the guard, so it closes even when no request is sent.
        CloseManageSquad();

        long squadronId = Account.Instance.GetSquadId();
        // An id of zero or less skips the request, and the hub is then not refreshed.
        if (squadronId > 0)
        {
            UIMgr.Instance.IsUILocked = true;
			FleetMessages.KickOrLeave(squadronId, Account.Instance.dbid,
				response =>
				{
					UIMgr.Instance.IsUILocked = false;

					UpdateHub();
				},
				ErrorPanel.DoStandardErrorUnlockUI);
        }

    }

    public void ConfirmDisbandSquad()
    {
        ConfirmationPopupPanel.Build()
           .TTitle("SquadDisbandConfirm")
           .TMessage("SquadDisbandConfirmMsg")
           .UseBigConfirm(false)
           .OnConfirm(() =>
           {
               OnConfirmDisbandSquad();
           })
           .Show();
    }

    public void OnConfirmDisbandSquad()
    {
        CloseManageSquad();

        long squadronId = Account.Instance.GetSquadId();
        if (squadronId > 0)
        {
            UIMgr.Instance.IsUILocked = true;
            FleetMessages.DisbandFleet(squadronId,
                response =>
                {
                    UIMgr.Instance.IsUILocked = false;

                    UpdateHub();
                },
                ErrorPanel.DoStandardErrorUnlockUI);
        }
    }


    void SubmitMessage()
    {
    }


    void ManageSquad()
    {
        // Opening resets the browsed type to the actual one. Earlier unsaved browsing is
        // discarded, and the change button starts disabled.
        _squadType = _actualSquadType;
        SetSquadOptions();

        // The close and arrow listeners added here are removed again in CloseManageSquad.
        mgmtCloseBtn.onClick.AddListener(CloseManageSquad);
        mgmtChangeBtn.onClick.AddListener(SetSquadEnrollment);

        mgmtLeftBtn.onClick.AddListener(SquadOptionsLeft);
        mgmtRightBtn.onClick.AddListener(SquadOptionsRight);

        squadManagePopup.gameObject.SetActive(true);
    }

    void CloseManageSquad()
    {
        mgmtCloseBtn.onClick.RemoveAllListeners();

        mgmtLeftBtn.onClick.RemoveAllListeners();
        mgmtRightBtn.onClick.RemoveAllListeners();

        squadManagePopup.gameObject.SetActive(false);
    }

    public void SetEnrollmentState(string enrollment)
    {
        // Matching ignores case, e.g. "Closed" gives CLOSED. An unrecognized value leaves
        // _actualSquadType unchanged, but _squadType is still reset to it.
        switch (enrollment.ToLower())
        {
            case "restricted":
                _actualSquadType = SquadType.RESTRICTED;
                break;
            case "open":
                _actualSquadType = SquadType.OPEN;
                break;
            case "closed":
                _actualSquadType = SquadType.CLOSED;
                break;
            default:
                break;
        }
        _squadType = _actualSquadType;
        SetSquadOptions();
    }

    private void SetSquadOptions()
    {
        switch (_squadType)
        {
            case SquadType.RESTRICTED:
                mgmtSquadEnrollmentTxt.text = LanguageManager.Get("SquadOptionsInfoRestricted");
                mgmtSquadEnrollmentDescTxt.text = LanguageManager.Get("SquadOptionsDescRestricted");
                _enrollmentState = "restricted";
                break;
            case SquadType.CLOSED:
                mgmtSquadEnrollmentTxt.text = LanguageManager.Get("SquadOptionsInfoClosed");
                mgmtSquadEnrollmentDescTxt.text = LanguageManager.Get("SquadOptionsDescClosed");
                _enrollmentState = "closed";
                break;
            case SquadType.OPEN:
                mgmtSquadEnrollmentTxt.text = LanguageManager.Get("SquadOptionsInfoOpen");
                mgmtSquadEnrollmentDescTxt.text = LanguageManager.Get("SquadOptionsDescOpen");
                _enrollmentState = "open";
                break;
        }

        // A change is offered only when the browsed type differs from the actual one; e.g. actual
        // OPEN and browsed CLOSED enables it.
        if (_squadType == _actualSquadType)
            mgmtChangeBtn.interactable = false;
        else
            mgmtChangeBtn.interactable = true;
    }

    void SquadOptionsLeft()
    {
        // Left from RESTRICTED wraps to CLOSED; otherwise it steps one value lower.
        if (_squadType == 0)
        {
            _squadType = SquadType.CLOSED;
        }
        else
        {
            _squadType--;
        }
        SetSquadOptions();
    }

    void SquadOptionsRight()
    {
        // Right from CLOSED wraps to RESTRICTED; OPEN steps to CLOSED.
        if (_squadType == SquadType.CLOSED)
        {
            _squadType = SquadType.RESTRICTED;
        }
        else
        {
            _squadType++;
        }
        SetSquadOptions();
    }

    void SetSquadEnrollment()
    {
        UIMgr.Instance.IsUILocked = true;
        // Sends the lower-case _enrollmentState. Only on success does the browsed type become the
        // actual one and the button disable itself.
        FleetMessages.ChangeEnrollmentState(Account.Instance.GetSquadId(), _enrollmentState,
            response =>
            {
                UIMgr.Instance.IsUILocked = false;
                mgmtChangeBtn.interactable = false;
                _actualSquadType = _squadType;
            },
            ErrorPanel.DoStandardErrorUnlockUI);
    }

    void InviteMember()
    {
        // The management popup closes first, so only the invite popup is open.
        CloseManageSquad();

        squadInviteMemberPopup.gameObject.SetActive(true);
        inviteCloseBtn.onClick.AddListener(CloseInvite);

        GetFleetMembersForInvite();
    }

    public void CloseInvite()
    {
        squadInviteMemberPopup.gameObject.SetActive(false);
        inviteCloseBtn.onClick.RemoveAllListeners();
    }

    public void MemberSelected(long memberDBID)
    {
        // Only rows under squadMemberRoot are checked; rows whose id differs from the chosen one
        // are collapsed and deselected.
        FleetHubListMembersPrefab[] modules = squadMemberRoot.GetComponentsInChildren<FleetHubListMembersPrefab>();
        for (int i = 0; i < modules.Length; i++)
        {
            FleetHubListMembersPrefab module = modules[i];
            if (module.MemberDBID() != memberDBID)
            {
                module.CollapseMember();
                module.DeselectMember();
            }
        }
    }

    public void UpdateHub()
    {
        fleetHubPanel.CheckFleetStatus();
    }
}
