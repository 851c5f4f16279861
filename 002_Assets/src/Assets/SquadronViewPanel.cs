/*
 * Manages the squadron view. It shows either the squadrons the player can join or, once the player
 * is in one, that squadron's members, plus a popup for inviting eligible fleet members.
 * CheckSquadStatus is the hub: it reads membership and leadership from Account.Instance, switches
 * which list is visible and starts the matching server fetch. Leaving, disbanding and joining each
 * go through a confirmation popup and set UIMgr.Instance.IsUILocked while the request runs. On
 * success they refresh through CheckSquadStatus or the fleet panel. Every list method clears its
 * root before refilling it from the response.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SquadronViewPanel : MonoBehaviour
{
    [HideInInspector]
    public bool                         squadronLeader;

    /// <summary>
    /// This panel is shown after disbanding and updated after joining.
    /// </summary>
    public FleetViewPanel               fleetViewPanel;

    //UI Squadrons
    public SquadronListBoxPrefab        squadronListPrefab;
    public SquadronListMemberPrefab     squadronListMemberPrefab;
    public SquadronListInvitePrefab     squadronListInvitePrefab;
    public RectTransform                squadronListRoot;
    public RectTransform                squadronListMemberRoot;
    public TextMeshProUGUI              squadMembersCount;
    public CanvasGroup                  squadList;
    public CanvasGroup                  squadMemberList;
    public GameObject                   listInSquadInfo;
    public GameObject                   listNoSquadInfo;
    public UnityEngine.UI.Button        leaveSquadBtn;
    public TextMeshProUGUI              squadName;
    public CanvasGroup                  inviteMemberPopup;
    public UnityEngine.UI.Button        inviteMembersBtn;
    public UnityEngine.UI.Button        closeInviteMembersBtn;
    public RectTransform                squadronListInviteRoot;
    public TextMeshProUGUI              noEligibleMembers;

    private void Start()
    {
        inviteMembersBtn.onClick.AddListener(ShowInviteMembers);
        closeInviteMembersBtn.onClick.AddListener(HideInviteMembers);
    }

    public void ShowInviteMembers()
    {
        ListFleetMembers();
    }

    public void HideInviteMembers()
    {
        inviteMemberPopup.gameObject.SetActive(false);
    }

    public void ViewSquadList()
    {
        ListSquadrons();
    }

    /// <summary>
    /// squadList's object is always made active here, and SetVisible then picks which of the two
    /// lists shows. The leave button is hidden for the squad leader.
    /// </summary>
    public void CheckSquadStatus()
    {
        bool isInSquad          = Account.Instance.InSquadron();
        bool isSquadLeader      = Account.Instance.IsSquadLeader();
        squadList.gameObject.SetActive(true);
        squadList.SetVisible(!isInSquad);
        squadMemberList.SetVisible(isInSquad);
        listInSquadInfo.SetActive(isInSquad);
        listNoSquadInfo.SetActive(!isInSquad);
        leaveSquadBtn.gameObject.SetActive(!isSquadLeader);

        // When the player is not in a squad, the name is cleared and joinable squadrons load. When
        // the player is in one, the squad's name is shown and its members load.
        if (!isInSquad)
        {
            squadName.text = string.Empty;
            ListSquadrons();
        }
        else
        {
            squadName.text = Account.Instance.squadInfo.fleetName;
            ListSquadMembers();
        }
    }

    /// <summary>
    /// Replaces the "Squadron n/m" header with the plain localized label.
    /// </summary>
    public void ResetMemberCount()
    {
        squadMembersCount.text = LanguageManager.Get("Squadrons");
    }

    public void ConfirmLeaveSquad()
    {
        ConfirmationPopupPanel.Build()
            .TTitle("SquadLeave")
            .TMessage("SquadLeaveMsg")
            .UseBigConfirm(false)
            .OnConfirm(()=> { OnConfirmLeaveSquad(); })
            .Show();
    }
    /// <summary>
    /// Leaving is sent as removing the player's own dbid from the current squad id. If that id is
    /// not above zero, nothing is sent and the UI is not locked.
    /// </summary>
    public void OnConfirmLeaveSquad()
    {
        long fleetId = Account.Instance.GetSquadId();
        if (fleetId > 0)
        {
            UIMgr.Instance.IsUILocked = true;
            FleetMessages.KickOrLeave(fleetId, Account.Instance.dbid, response =>
            {
                // The count is reset first. CheckSquadStatus then finds the player out of the
                // squad and reloads the join list.
                ResetMemberCount();
                CheckSquadStatus();
                UIMgr.Instance.IsUILocked = false;
            }, ErrorPanel.DoStandardErrorUnlockUI);
        }
    }

    public void ConfirmDisbandSquad()
    {
        ConfirmationPopupPanel.Build()
            .TTitle("SquadDisbandConfirm")
            .TMessage("SquadDisbandConfirmMsg")
            .UseBigConfirm(false)
            .OnConfirm(()=> { OnConfirmDisbandSquad(); })
            .Show();
    }
    public void OnConfirmDisbandSquad()
    {
        long fleetId = Account.Instance.GetSquadId();
        if (fleetId > 0)
        {
            UIMgr.Instance.IsUILocked = true;
            // After disbanding, the fleet view is shown instead of this panel being refreshed.
            FleetMessages.DisbandFleet(fleetId, response =>
            {
                ResetMemberCount();
                fleetViewPanel.Show();
                UIMgr.Instance.IsUILocked = false;
            }, ErrorPanel.DoStandardErrorUnlockUI);
        }
    }

    /// <summary>
    /// The squad name is formatted into the localized message, and the id is captured for the
    /// confirm callback.
    /// </summary>
    public void ConfirmJoinSquadron(string squadName, long squadID)
    {
        string msg = LanguageManager.instance.GetValue("SquadJoinConfirmMsg");
        string confirmTxt = string.Format(msg, squadName);
        ConfirmationPopupPanel.Build()
            .TTitle("SquadJoinConfirm")
            .Message(confirmTxt)
            .UseBigConfirm(false)
            .OnConfirm(()=> { OnConfirmJoined(squadID); })
            .Show();
    }
    /// <summary>
    /// Joining needs the player's fleet id as well as the squad id. If the fleet id is not above
    /// zero, no request is made.
    /// </summary>
    private void OnConfirmJoined(long squadID)
    {
        // JOIN SQUADRON
        long fleetId = Account.Instance.GetFleetId();
        if (fleetId > 0)
        {
            UIMgr.Instance.IsUILocked = true;
            FleetMessages.JoinSquad(squadID, fleetId, response =>
            {
                UIMgr.Instance.IsUILocked = false;
                // On success, CheckSquadStatus now switches to the member view, and the fleet
                // panel updates.
                CheckSquadStatus();
                fleetViewPanel.UpdatePanelStatus();

            }, error =>
            {
                //Get error value.
                Fleet.FleetError fleetError = new Fleet.FleetError();
                // The raw error body is parsed as JSON and merged into a FleetError so that its
                // numeric code can be read.
                IDictionary<string, object> dict = Json.Deserialize( error.rawRequest.text ) as IDictionary<string, object>;
                JsonSerializable.Deserialize( fleetError, dict, JsonSerializable.ListMode.kMerge );

                int code = fleetError.code;
                // Code 206 shows an informational popup about a submitted request. Every other
                // code ends with only the unlock below.
                if (code == 206)
                {
                    ConfirmationPopupPanel.Build()
                        .UseBigConfirm(true)
                        .TTitle("SquadRequestSubmitted")
                        .TMessage("SquadApplication")
                        .ConfirmText(LanguageManager.Get("Understood"))
                        .Show();
                }
                // This line runs for any code, so this error path always releases the lock.
                UIMgr.Instance.IsUILocked = false;
            });
        }
    }

    #region List Squads
    /// <summary>
    /// Rebuilds the join list from FleetMessages.GetSquads, called with the fleet id, 0 and 50. A
    /// null squads list leaves the list empty, but it is still made visible.
    /// </summary>
    private void ListSquadrons()
    {
        // Clean list
        squadronListRoot.ClearChildren();

        long fleetId = Account.Instance.GetFleetId();
        if (fleetId > 0)
        {
            FleetMessages.GetSquads(fleetId, 0, 50, response =>
            {
                Fleet.SearchSquadResponse squadsResponse = new Fleet.SearchSquadResponse();
                response.DeserializeInto(squadsResponse);

                if (squadsResponse.squads != null)
                {
                    for (int i = 0; i < squadsResponse.squads.Count; i++)
                    {
                        Fleet.FleetDetails squad = squadsResponse.squads[i];
                        SquadronListBoxPrefab prefab = Instantiate(squadronListPrefab);
                        prefab.Set(squad);
                        prefab.transform.SetParent(squadronListRoot);
                        prefab.transform.Reset();

                        // Check if already in a squadron
                        if (Account.Instance.InSquadron())
                        {
                            prefab.squadJoinButton.gameObject.SetActive(false);
                        }
                        else
                        {
                            // Subscribe for open or restricted squadrons.
                            if (squad.enrollmentState == "OPEN" || squad.enrollmentState == "RESTRICTED")
                            {
                                prefab.squadJoinButton.onClick.AddListener(() =>
                                {
                                    ConfirmJoinSquadron(squad.fleetName, squad.fleetID);
                                });
                            }
                        }
                    }
                }
                // The join list becomes the visible one here, even when CheckSquadStatus did not
                // call this method.
                squadList.gameObject.SetActive(true);
                squadList.SetVisible(true);
                squadMemberList.SetVisible(false);
            }, ErrorPanel.DoStandardErrorUnlockUI);
        }
    }
    #endregion

    #region List Squad Members
    /// <summary>
    /// Builds rows in two passes over the same member list, so any LEADER row comes first and the
    /// rest follow in response order. For example, ranks [MEMBER, LEADER, MEMBER] give rows LEADER,
    /// MEMBER, MEMBER. The header then reads like "Squadron 3/5": every returned member is counted
    /// against the squad's maximum size.
    /// </summary>
    private void ListSquadMembers()
    {
        // Clean list
        squadronListMemberRoot.ClearChildren();

        long fleetId = Account.Instance.GetSquadId();
        if (fleetId > 0)
        {
            UIMgr.Instance.IsUILocked = true;
            FleetMessages.GetFleetMembersWithRank(fleetId, 0, 50, response =>
            {
                Fleet.GetFleetMembersResponse membersResponse = new Fleet.GetFleetMembersResponse();
                response.DeserializeInto(membersResponse);

                // First we display the Leader.
                for (int i = 0; i < membersResponse.fleet.members.Count; i++)
                {
                    if (membersResponse.fleet.members[i].rank == "LEADER")
                    {
                        SquadronListMemberPrefab memberPrefab = Instantiate(squadronListMemberPrefab);
                        // Each row keeps a reference back to this panel.
                        memberPrefab.parentPanel = this;
                        memberPrefab.Set(membersResponse.fleet.members[i]);
                        memberPrefab.transform.SetParent(squadronListMemberRoot);
                        memberPrefab.transform.Reset();
                    }
                }

                // The we display the other members.
                for (int i = 0; i < membersResponse.fleet.members.Count; i++)
                {
                    if (membersResponse.fleet.members[i].rank != "LEADER")
                    {
                        SquadronListMemberPrefab memberPrefab = Instantiate(squadronListMemberPrefab);
                        memberPrefab.parentPanel = this;
                        memberPrefab.Set(membersResponse.fleet.members[i]);
                        memberPrefab.transform.SetParent(squadronListMemberRoot);
                        memberPrefab.transform.Reset();
                    }
                }

                // New list counter
                squadMembersCount.text = LanguageManager.Get("Squadron") + " " + membersResponse.fleet.members.Count.ToString() + "/" + Account.Instance.squadInfo.GetMaxSquadSize();
                // The UI unlocks only after all rows and the count are set.
                UIMgr.Instance.IsUILocked = false;
            }, ErrorPanel.DoStandardErrorUnlockUI);
        }
    }
    #endregion

    #region List fleet members
    /// <summary>
    /// The popup opens before the request, so it stays empty while loading, and also when there is
    /// no fleet id.
    /// </summary>
    private void ListFleetMembers()
    {
        // Clean list
        squadronListInviteRoot.ClearChildren();
        // Show popup window
        inviteMemberPopup.gameObject.SetActive(true);

        long fleetId = Account.Instance.GetFleetId();
        if (fleetId > 0)
        {
            UIMgr.Instance.IsUILocked = true;
            FleetMessages.GetSquadEligibleMembers(fleetId, 0, 50, response =>
            {
                Fleet.GetFleetMembersResponse membersResponse = new Fleet.GetFleetMembersResponse();

                response.DeserializeInto(membersResponse);
                // A missing fleet, a missing member list or zero members all show the localized
                // no-eligible message instead of rows.
                if (membersResponse.fleet != null && membersResponse.fleet.members != null && membersResponse.fleet.members.Count > 0)
                {
                    noEligibleMembers.gameObject.SetActive(false);
                    for (int i = 0; i < membersResponse.fleet.members.Count; i++)
                    {
                        SquadronListInvitePrefab memberPrefab = Instantiate(squadronListInvitePrefab);
                        memberPrefab.parentPanel = this;
                        memberPrefab.Set(membersResponse.fleet.members[i]);
                        memberPrefab.transform.SetParent(squadronListInviteRoot);
                        memberPrefab.transform.Reset();
                    }
                }
                else
                {
                    noEligibleMembers.text = LanguageManager.Get("SquadNoEligibleMembers");
                    noEligibleMembers.gameObject.SetActive(true);
                }
                UIMgr.Instance.IsUILocked = false;
            }, ErrorPanel.DoStandardErrorUnlockUI);
        }
    }
    #endregion
}
