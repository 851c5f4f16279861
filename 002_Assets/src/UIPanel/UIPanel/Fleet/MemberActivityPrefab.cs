/*
 * Renders one row of a fleet activity list in one of four layouts (member, create squad, join
 * squad, squad), chosen by rowType, and wires the row's buttons to fleet actions. SetData must run
 * first: it stores the row in _data, which every later handler reads, hides all groups and then
 * shows the one that matches. Member rows can open a player inspector or send a squad invite. Join
 * rows confirm before sending a join request, and create and squad rows open popups on
 * FleetHubPanel. Invited members go into a static list shared by all rows, so their invite button
 * stays hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;
using System;
using System.Collections.Generic;

/// <summary>
/// Data for one row. rowType takes one of the four constants below; member is read by MEMBER rows,
/// and squad is read by JOIN_SQUAD and SQUAD rows.
/// </summary>
public class MemberActivityObject
{
    public const int MEMBER = 0;
    public const int CREATE_SQUAD = 1;
    public const int JOIN_SQUAD = 2;
    public const int SQUAD = 3;

    public int rowType;
    public int score;
    /// <summary>
    /// When true, the member row shows the member's activity text through ActivityTextField instead
    /// of the numeric score.
    /// </summary>
    public bool scoreIsDate;
    public bool isMe;
    public Fleet.FleetMember member;
    public SquadActivityObject squad;
    /// <summary>
    /// Defaults to true. The invite button also requires the member to be outside any squad and not
    /// already in InvitedList.
    /// </summary>
    public bool showInvite = true;
}

public class MemberActivityPrefab : MonoBehaviour
{
    [Header("Squadron Grp")]
    public GameObject squadronGrp;
    public TMPro.TextMeshProUGUI squadNameTxt;
    public TMPro.TextMeshProUGUI squadScoreTxt;
    public Button squadManageBtn;

    [Header("Member Grp")]
    public GameObject memberGrp;
    public CrewAvatarDisplay avatar;
    public WebSprite rankSprite;
    public TMPro.TextMeshProUGUI memberNameTxt;
    public TMPro.TextMeshProUGUI memberScoreTxt;
    public TMPro.TextMeshProUGUI memberRankTxt;
    public Button inviteToSquadBtn;
    public GameObject activeObj;
    public GameObject squadLeaderObj;

    [Header("Join Grp")]
    public GameObject joinGrp;
    public Button joinSquadronBtn;
    public GameObject closedObj;

    [Header("Create Grp")]
    public GameObject createGrp;
    public Button createSquadronBtn;

    private MemberActivityObject _data;
    /// <summary>
    /// Static, so it is shared by every row and outlives any one row. It holds the dbids of members
    /// whose invite succeeded or failed, since both outcomes add to it. Nothing shown here removes
    /// entries.
    /// </summary>
    private static List<long> InvitedList = new List<long>();

    /// <summary>
    /// A rowType outside 0 to 3 leaves all four groups hidden. The matching data field (member or
    /// squad) must be set for the chosen type.
    /// </summary>
    public void SetData(MemberActivityObject obj)
    {
        _data = obj;

        // Hiding every group first means only the group for the current rowType is visible, even
        // if this object showed a different row type before.
        createGrp.SetActive(false);
        memberGrp.SetActive(false);
        joinGrp.SetActive(false);
        squadronGrp.SetActive(false);

        if (obj.rowType == MemberActivityObject.MEMBER)
        {
            _showMember();
        }
        else if (obj.rowType == MemberActivityObject.CREATE_SQUAD)
        {
            _showCreate();
        }
        else if (obj.rowType == MemberActivityObject.JOIN_SQUAD)
        {
            _showJoin();
        }
        else if (obj.rowType == MemberActivityObject.SQUAD)
        {
            _showSquad();
        }
    }
    private void _showMember()
    {
        memberGrp.SetActive(true);
        // The player's own row is highlighted in yellow; other members are blue.
        memberNameTxt.color = _data.isMe ? UIConfig.UIColor.HighlightYellow : UIConfig.UIColor.DefaultBlue;
        memberNameTxt.text = _data.member.displayName;
        SetMemberRank();
        avatar.SetFromFleetMember(_data.member);
        // Listeners are cleared before being added so that repeated SetData calls do not stack
        // handlers that would fire several times per click.
        avatar.button.onClick.RemoveAllListeners();
        avatar.button.onClick.AddListener(InspectPlayer);
        activeObj.SetActive(_data.member.ActiveRecently());


        if (_data.scoreIsDate)
        {
            _data.member.ActivityTextField(memberScoreTxt);
        }
        else
        {
            memberScoreTxt.color = UIConfig.UIColor.White;
            memberScoreTxt.text = _data.score.ToString();
        }

        // The invite button appears only when invites are allowed for this row, the member has no
        // squad, and no invite was already attempted for this dbid.
        if (_data.showInvite && !_data.member.IsInSquad() && !InvitedList.Contains(_data.member.dbid))
        {
            inviteToSquadBtn.gameObject.SetActive(true);
            inviteToSquadBtn.onClick.RemoveAllListeners();
            inviteToSquadBtn.onClick.AddListener(InviteToMySquad);
        }
        else
        {
            inviteToSquadBtn.gameObject.SetActive(false);
        }

        squadLeaderObj.SetActive(_data.member.IsSquadLeader());
    }
    private void _showSquad()
    {
        squadronGrp.SetActive(true);
        squadNameTxt.text = _data.squad.squadDetails.fleetName;
        // A score of zero hides the squad score text; the text is still written.
        squadScoreTxt.gameObject.SetActive(_data.score != 0);
        squadScoreTxt.text = _data.score.ToString();
        squadNameTxt.color = _data.squad.mySquad ? UIConfig.UIColor.HighlightYellow : UIConfig.UIColor.White;
        // Manage is offered only on the player's own squad, and only when that squad has a nonzero
        // fleetID.
        squadManageBtn.gameObject.SetActive(_data.squad.mySquad && _data.squad.squadDetails.fleetID != 0);
        squadManageBtn.onClick.RemoveAllListeners();
        squadManageBtn.onClick.AddListener(_openSettings);
    }

    void _openSettings()
    {
        var panel = UIMgr.Instance.FindPanel<FleetHubPanel>();
        panel.squadronSettingsPopup.Show();
    }

    private void _showJoin()
    {
        joinGrp.SetActive(true);
        // Open and restricted squads both route to ConfirmJoinSquadron and differ only in the
        // label (SquadJoin versus SquadApply). Any other squad shows the closed marker instead.
        if (_data.squad.squadDetails.IsOpen())
        {
            // show buttons
            joinSquadronBtn.onClick.RemoveAllListeners();
            joinSquadronBtn.onClick.AddListener(ConfirmJoinSquadron);
            closedObj.SetActive(false);
            joinSquadronBtn.gameObject.SetActive(true);
            joinSquadronBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("SquadJoin");
        }
        else if(_data.squad.squadDetails.IsRestricted())
        {
            joinSquadronBtn.onClick.RemoveAllListeners();
            joinSquadronBtn.onClick.AddListener(ConfirmJoinSquadron);
            closedObj.SetActive(false);
            joinSquadronBtn.gameObject.SetActive(true);
            joinSquadronBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("SquadApply");
        }
        else
        {
            // show close text
            joinSquadronBtn.gameObject.SetActive(false);
            closedObj.SetActive(true);
        }
    }
    private void _showCreate()
    {
        createGrp.SetActive(true);
        createSquadronBtn.onClick.RemoveAllListeners();
        createSquadronBtn.onClick.AddListener(_showCreatePopup);
    }

    void _showCreatePopup()
    {
        var panel = UIMgr.Instance.FindPanel<FleetHubPanel>();
        panel.squadronCreatePopup.Show();
    }

    /// <summary>
    /// Maps the rank string to an icon and title. An unrecognised rank changes neither, so they
    /// keep whatever they showed before.
    /// </summary>
    void SetMemberRank()
    {
        switch (_data.member.rank)
        {
            case "LEADER":
                rankSprite.ImageRef = new ImageRef("fleet_rank_admiral_icon", "atlas_stt_icons_info");
                memberRankTxt.text = LanguageManager.Get("Admiral");
                break;
            case "OFFICER":
                rankSprite.ImageRef = new ImageRef("fleet_rank_lt_icon", "atlas_stt_icons_info");
                memberRankTxt.text = LanguageManager.Get("FleetTitleOfficer");
                break;
            case "MEMBER":
                rankSprite.ImageRef = new ImageRef("fleet_rank_ensign_icon", "atlas_stt_icons_info");
                memberRankTxt.text = string.Empty;
                break;
            default:
                break;

        }

        // Squad leadership is appended to the title. An OFFICER squad leader reads "<officer
        // title> / <squad leader title>", while a MEMBER squad leader, whose rank text is empty,
        // shows only the squad leader title.
        if(_data.member.IsSquadLeader())
        {
            if(_data.member.rank == "MEMBER")
            {
                memberRankTxt.text = LanguageManager.Get("EventHubSquadronLeader");
            }
            else
            {
                memberRankTxt.text += " / " + LanguageManager.Get("EventHubSquadronLeader");
            }
        }
    }

    /// <summary>
    /// A playerId of -1 makes the click do nothing. Otherwise the UI stays locked until the inspect
    /// request either succeeds or fails.
    /// </summary>
    void InspectPlayer()
    {
        if (_data.member.playerId != -1)
        {
            UIMgr.Instance.IsUILocked = true;
            LoginMessages.PlayerInspect(_data.member.playerId, (NetMsg.Response success) =>
            {
                PlayerPublic inspectMember = new PlayerPublic();
                success.DeserializeInto("player", inspectMember);
                UIMgr.Instance.IsUILocked = false;

                // Permission flags for the inspector. For kickFleet, the viewer must be a leader
                // or officer, and the target must be neither the viewer nor the fleet leader. An
                // officer can remove only plain members, so an officer viewing another officer
                // gets false, while the leader can also remove officers.
                bool myself = _data.member.dbid == Account.Instance.dbid;
                bool kickSquad = Account.Instance.IsSquadLeader() && _data.member.squadId == Account.Instance.GetSquadId() && !myself;
                bool kickFleet = Account.Instance.IsFleetLeaderOrOfficer() && !myself && !_data.member.IsFleetLeader() && (Account.Instance.IsFleetLeader() || !_data.member.IsFleetLeaderOrOfficer());
                bool upgrade = Account.Instance.IsFleetLeader() && !_data.member.IsFleetLeaderOrOfficer() && !myself;
                bool downgrade = Account.Instance.IsFleetLeader() && _data.member.IsFleetLeaderOrOfficer() && !myself;
                // demoteSquad depends only on the target being a squad leader, and promote depends
                // only on the viewer being the fleet leader.
                bool demoteSquad = _data.member.IsSquadLeader();

                bool promote = Account.Instance.IsFleetLeader();

                PlayerInspectorPanel.OpenWithFleetOptions(inspectMember, _data.member, kickSquad, kickFleet, upgrade, downgrade, promote, demoteSquad);

            }, (NetMsg.Response error) =>
            {
                UIMgr.Instance.IsUILocked = false;
            });
        }
    }

    void ConfirmJoinSquadron()
    {
        // The localized format is expected to take the squad name as {0}.
        string format = LanguageManager.instance.GetValue("SquadJoinConfirmMsg");
        string msg = string.Format(format, _data.squad.squadDetails.fleetName);

        ConfirmationPopupPanel.Build()
            .TTitle("SquadJoinConfirm")
            .Message(msg)
            .UseBigConfirm(false)
            .OnConfirm(() =>
            {
                OnConfirmJoined();
            })
            .Show();
    }

    void OnConfirmJoined()
    {
        // The join request is sent only when the account has a fleet id above zero; otherwise
        // confirming does nothing.
        var fleetId = Account.Instance.GetFleetId();
        if (fleetId > 0)
        {
            UIMgr.Instance.IsUILocked = true;
            FleetMessages.JoinSquad(_data.squad.squadDetails.fleetID, fleetId, (NetMsg.Response response) =>
            {
                UIMgr.Instance.IsUILocked = false;
                FleetHubPanel panel = UIMgr.Instance.FindPanel<FleetHubPanel>();
                // On success, the hub panel re-checks fleet status so the new squad membership is
                // shown.
                panel.CheckFleetStatus();
            },
            (NetMsg.Response error) =>
            {
                UIMgr.Instance.IsUILocked = false;
                Fleet.FleetError data = new Fleet.FleetError();
                // The error body is read from the raw request text into a FleetError. Codes 206
                // and 220 each show a popup; any other code only unlocks the UI.
                IDictionary<string, object> dict = Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;
                JsonSerializable.Deserialize(data, dict, JsonSerializable.ListMode.kMerge);

                if (data.code == 206) // squad application submitted
                {
                    ConfirmationPopupPanel.Build()
                        .UseBigConfirm(true)
                        .TTitle("SquadRequestSubmitted")
                        .TMessage("SquadApplication")
                        .ConfirmText(LanguageManager.Get("Understood"))
                        .Show();
                }
                else if (data.code == 220) // squad request limit exceeded
                {
                    ConfirmationPopupPanel.Build()
                        .UseBigConfirm(true)
                        .TTitle("SquadRequest")
                        .TMessage("SquadRequestExceeded")
                        .ConfirmText(LanguageManager.Get("Understood"))
                        .Show();
                }

            });
        }
    }

    public void InviteToMySquad()
    {
        // The button is hidden at once so it cannot be pressed again while the request is pending.
        inviteToSquadBtn.gameObject.SetActive(false);
        long squadId = Account.Instance.GetSquadId();
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.InviteByDbid(squadId, _data.member.dbid, (NetMsg.Response success) =>
        {
            UIMgr.Instance.IsUILocked = false;
            InvitedList.Add(_data.member.dbid);

            ConfirmationPopupPanel.Build()
                .TTitle("SquadInvitation")
                .TMessage("SquadPlayerInvited")
                .UseBigConfirm(true)
                .Show();

        },
        (NetMsg.Response error) =>
        {
            Fleet.FleetError data = new Fleet.FleetError();
            IDictionary<string, object> dict = Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;
            JsonSerializable.Deserialize(data, dict, JsonSerializable.ListMode.kMerge);

            // "Player not found" is the fallback message; codes 210 and 205 replace it.
            var msg = LanguageManager.Get("SquadPlayerNotFound");
            if (data.code == 210)   //  already in squad error code. no invitaton
            {
                msg = LanguageManager.Get("SquadPlayerInSquad");
            }
            else if (data.code == 205) // not same fleet member
            {
                msg = LanguageManager.Get("SquadPlayerNotEligible");
            }

            UIMgr.Instance.IsUILocked = false;
            // Failed invites are recorded as well, so this member's invite button stays hidden on
            // later rows.
            InvitedList.Add(_data.member.dbid);
            ConfirmationPopupPanel.Build()
                .TTitle("SquadInvitation")
                .Message(msg)
                .UseBigConfirm(true)
                .Show();

        });
    }



}
