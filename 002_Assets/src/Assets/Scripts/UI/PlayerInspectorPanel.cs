/*
 * Shows a popup with one player's public profile and the actions the local account may take on
 * that player. The static Open or OpenWithFleetOptions entry points store the player, and for the
 * fleet variant also the member record and the allowed actions, before calling Open(). OnEnter
 * then fills every label and wires each button from _player. Friend, block, mute and fleet-invite
 * actions ask for confirmation, lock the UI and send a request; on success the friend, block and
 * mute actions call RefreshData, which fetches the player again and reruns the same population
 * steps. Fleet rank and kick actions update the FleetHubPanel instead, and OnExit removes the
 * button listeners added while the panel was open.
 */
using System;
using TalreRia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerInspectorPanel : UIPanel
{
    public Button closePanelButton;
    public Button messageBtn;
    public Button friendBtn;
    public Button blockBtn;
    public Button muteBtn;
    public Button fleetBtn;
    public GameObject friendObj;
    public GameObject blockedObj;
    public GameObject mutedObj;
    public CrewAvatarDisplay avatarDisplay;
    public TextMeshProUGUI captainName;
    public TextMeshProUGUI captainFleet;
    public TextMeshProUGUI captainLevel;
    public TextMeshProUGUI leagueInfo;
    public TextMeshProUGUI lastSeenLabel;
    public WebSprite shipImage;
    public TextMeshProUGUI shipName;
    public TextMeshProUGUI locationName;

    [Header("Fleet Module")]
    public GameObject fleetModuleGrp;
    public WebSprite currentRankSprite;
    public TextMeshProUGUI currentRankTxt;
    public TextMeshProUGUI fleetModuleTitleTxt;
    public Button promoteBtn;
    public Button promoteLeaderBtn;
    public Button promoteSquadLeaderBtn;
    public Button demoteBtn;
    public Button dismissSquadBtn;
    public Button dimissFleetBtn;

    public GameObject bridgeCrewObj;
    public RectTransform bridgeCrewRoot;

    private PlayerPublic _player;
    public CrewCard[] bridgeCrew;
    /// <summary>
    /// Member record passed in by OpenWithFleetOptions; its LocalizedRank() supplies the rank
    /// label. Set() leaves it unassigned.
    /// </summary>
    private Fleet.FleetMember _fleetMember;
    /// <summary>
    /// Chooses how DismissFleet asks for confirmation. It is only set through OpenWithFleetOptions.
    /// </summary>
    private bool _isSquadLeader;

    public override UIMgr.LayerNames Layer => UIMgr.LayerNames.PopupInner;

    public static void Open(PlayerPublic player)
    {
        // EnsurePanel hands back the panel instance, and Set runs on it. The panel itself is
        // reused, so each open overwrites the previous player.
        UIMgr.Instance.EnsurePanel<PlayerInspectorPanel>(panel => panel.Set(player));
    }

    public static void OpenWithFleetOptions(PlayerPublic player, Fleet.FleetMember fleetMember, bool squadKick, bool fleetKick, bool promote, bool demote, bool promoteLeader, bool isSquadLeader)
    {
        // The caller decides which fleet actions are allowed. The panel only shows buttons for the
        // flags passed here and does not check permissions itself.
        UIMgr.Instance.EnsurePanel<PlayerInspectorPanel>(panel => panel.SetWithFleetOptions(player, fleetMember, squadKick, fleetKick, promote, demote, promoteLeader, isSquadLeader));
    }

    private void Set(PlayerPublic player)
    {
        _player = player;
        // Hides the fleet module explicitly so that buttons left visible by an earlier
        // OpenWithFleetOptions call on the same panel do not carry over.
        fleetModuleGrp.SetActive(false);
        // The fields are assigned before Open() so that anything Open() triggers, including
        // OnEnter's population, reads the new player.
        Open();
    }

    private void SetWithFleetOptions(PlayerPublic player, Fleet.FleetMember fleetMember, bool squadKick, bool fleetKick, bool promote, bool demote, bool promoteLeader, bool isSquadLeader)
    {
        _isSquadLeader = isSquadLeader;
        _player = player;
        _fleetMember = fleetMember;

        // The module appears only when at least one action is allowed and the target is not the
        // local account. For example, all flags false, or the viewer's own member record, both
        // hide the group.
        if(squadKick || fleetKick || promote || demote || promoteLeader)
        {
            if (fleetMember.dbid != Account.Instance.dbid)
            {
                fleetModuleGrp.SetActive(true);

                promoteBtn.gameObject.SetActive(promote);
                // The fleet-leader promotion button needs both demote and promoteLeader to be
                // true. promoteLeader alone does not show it.
                promoteLeaderBtn.gameObject.SetActive(demote && promoteLeader);
                demoteBtn.gameObject.SetActive(demote);
                dimissFleetBtn.gameObject.SetActive(fleetKick);
                dismissSquadBtn.gameObject.SetActive(squadKick);
                // squadKick controls two buttons, squad dismissal and squad-leader promotion.
                promoteSquadLeaderBtn.gameObject.SetActive(squadKick);

                // Listeners are attached to all six buttons whatever their visibility. OnExit
                // clears them with RemoveAllListeners so they do not pile up across openings.
                promoteBtn.onClick.AddListener(PromoteMember);
                demoteBtn.onClick.AddListener(DemoteMember);
                dimissFleetBtn.onClick.AddListener(DismissFleet);
                dismissSquadBtn.onClick.AddListener(ShowSquadKickConfirm);
                promoteSquadLeaderBtn.onClick.AddListener(ShowSquadLeaderPromoteConfirm);
                promoteLeaderBtn.onClick.AddListener(ShowLeaderPromoteConfirm);

                currentRankTxt.text = fleetMember.LocalizedRank();
            }
            else
            {
                fleetModuleGrp.SetActive(false);
            }
        }
        else
        {
            fleetModuleGrp.SetActive(false);
        }
        Open();
    }

    private bool IsMe()
    {
        // Compares database ids, the same way SetWithFleetOptions compares fleetMember.dbid, to
        // decide whether the profile belongs to the local account.
        return _player.dbid == Account.Instance.dbid;
    }

    private void PromoteMember()
    {
        // The UI lock blocks further input until the callback unlocks it. On failure,
        // ErrorPanel.DoStandardErrorUnlockUI is the handler that takes over.
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.PromoteOfficer(Account.Instance.fleetInfo.fleetID, _player.dbid, response =>
        {
            UIMgr.Instance.IsUILocked = false;
            // The success path dereferences the FleetHubPanel that FindPanel returns, so fleet
            // actions expect that panel to be present.
            FleetHubPanel fleetHubPanel = UIMgr.Instance.FindPanel<FleetHubPanel>();
            // Patches the hub's member list in place with the "OFFICER" rank string instead of
            // reloading it.
            fleetHubPanel.fleetMemberActivityModule.UpdateMemberRank(_player.dbid, "OFFICER");
            currentRankTxt.text = _fleetMember.LocalizedRank();
            promoteBtn.gameObject.SetActive(false);
            // After a promotion the leader-promotion button is offered only if the local account
            // is the fleet leader, and demotion becomes available.
            promoteLeaderBtn.gameObject.SetActive(Account.Instance.IsFleetLeader());
            demoteBtn.gameObject.SetActive(true);

        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    private void PromoteLeader(bool squad)
    {
        UIMgr.Instance.IsUILocked = true;
        // The squad flag picks the target group: the local account's squad id when true, otherwise
        // its fleet id. The player's dbid is sent either way.
        FleetMessages.PromoteLeader(squad ? Account.Instance.GetSquadId() : Account.Instance.fleetInfo.fleetID, _player.dbid, response =>
        {
            UIMgr.Instance.IsUILocked = false;
            FleetHubPanel fleetHubPanel = UIMgr.Instance.FindPanel<FleetHubPanel>();
            // A leadership change affects more than one member's rank, so the hub reloads its
            // fleet data and this panel closes rather than patching single labels.
            fleetHubPanel.ResetFleetData();
            Close();

        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    private void DemoteMember()
    {
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.DemoteOfficer(Account.Instance.fleetInfo.fleetID, _player.dbid, response =>
        {
            UIMgr.Instance.IsUILocked = false;
            FleetHubPanel fleetHubPanel = UIMgr.Instance.FindPanel<FleetHubPanel>();
            // Mirrors PromoteMember: the hub row becomes "MEMBER", the promote button returns, and
            // both the demote and leader-promotion buttons are hidden.
            fleetHubPanel.fleetMemberActivityModule.UpdateMemberRank(_player.dbid, "MEMBER");
            currentRankTxt.text = _fleetMember.LocalizedRank();
            promoteBtn.gameObject.SetActive(true);
            promoteLeaderBtn.gameObject.SetActive(false);
            demoteBtn.gameObject.SetActive(false);

        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    private void DismissFleet()
    {
        // Both branches end in OnConfirmKicked(false), so the kick always targets the fleet id.
        // Only the confirmation text differs: a squad leader sees the FleetKickSquadConfirm
        // message.
        if (_isSquadLeader)
        {
            ShowKickSquadronConfirm();
        }
        else
        {
            ShowFleetKickConfirm();
        }
    }

    private void ShowFleetKickConfirm()
    {
        ConfirmationPopupPanel.Build()
            .Title(LanguageManager.Get("FleetKick") + " " + _player.character.display_name + LanguageManager.Get("QuestionMark"))
            .Message(LanguageManager.Get("FleetKickConfirm") + _player.character.display_name + LanguageManager.Get("FleetKickConfirmContinue"))
            .UseBigConfirm(false)
            .OnConfirm(()=> OnConfirmKicked(false))
            .Show();           
    }

    private void ShowSquadLeaderPromoteConfirm()
    {
        // Only the message includes the player's name. The title is a fixed localized key.
        string txt = LanguageManager.instance.GetValue("SquadPromoteNewLeaderMessage") + " " +  _player.character.display_name + LanguageManager.Get("QuestionMark");

        ConfirmationPopupPanel.Build()
            .Title(LanguageManager.Get("SquadPromoteNewLeaderTitle"))
            .Message(txt)
            .UseBigConfirm(false)
            .OnConfirm(()=> PromoteLeader(true))
            .Show();
    }

    private void ShowLeaderPromoteConfirm()
    {
        string txt = LanguageManager.instance.GetValue("FleetPromoteNewLeaderMessage") + " " + _player.character.display_name + LanguageManager.Get("QuestionMark");

        ConfirmationPopupPanel.Build()
            .Title(LanguageManager.Get("FleetPromoteNewLeaderTitle"))
            .Message(txt)
            .UseBigConfirm(false)
            .OnConfirm(()=> PromoteLeader(false))
            .Show();
    }

    private void ShowSquadKickConfirm()
    {
        string txt = LanguageManager.instance.GetValue("SquadKickConfirm");
        // The localized SquadKickConfirm text is used as a format string, with the display name
        // filling placeholder {0}.
        string mes = string.Format(txt, _player.character.display_name);

        ConfirmationPopupPanel.Build()
            .Title(LanguageManager.Get("SquadKick") + " " + _player.character.display_name + LanguageManager.Get("QuestionMark"))
            .Message(mes)
            .UseBigConfirm(false)
            .OnConfirm(()=> OnConfirmKicked(true))
            .Show();
    }

    private void ShowKickSquadronConfirm()
    {
        ConfirmationPopupPanel.Build()
            .Title(LanguageManager.Get("FleetKick") + " " + _player.character.display_name + LanguageManager.Get("QuestionMark"))
            .TMessage("FleetKickSquadConfirm")
            .UseBigConfirm(false)
            .OnConfirm(()=> OnConfirmKicked(false))
            .Show();
    }

    private void OnConfirmKicked(bool squad)
    {
        UIMgr.Instance.IsUILocked = true;
        // KickOrLeave receives the squad id when squad is true and otherwise the fleet id from
        // GetFleetId(), always with the target's dbid.
        FleetMessages.KickOrLeave(squad ? Account.Instance.GetSquadId() : Account.Instance.GetFleetId(), _player.dbid, response =>
        {
            UIMgr.Instance.IsUILocked = false;
            FleetHubPanel fleetHubPanel = UIMgr.Instance.FindPanel<FleetHubPanel>();
            // On success the hub reloads its member list and the fleet module here is hidden,
            // because the target is no longer a member the local account can manage.
            fleetHubPanel.fleetMemberActivityModule.GetMembers();
            fleetModuleGrp.SetActive(false);

        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        // The close listener is added only here and removed in OnExit, which keeps each open/close
        // cycle at a single listener.
        closePanelButton.onClick.AddListener(Close);
        // Population runs in a fixed order that RefreshData repeats, apart from a swap of the ship
        // and bridge-crew steps. Each step reads _player, so _player must be set before OnEnter
        // runs.
        CheckOnlineStatus();
        SetCaptainInfo();
        SetLeagueInfo();
        CheckFleetJoinInvite();
        CheckMsgStatus();
        CheckFleetStatus();
        CheckFriendStatus();
        CheckBlockStatus();
        CheckMuteStatus();
        SetShipInfo();
        SetBridgeCrewInfo();
    }

    protected override void OnExit()
    {
        base.OnExit();
        closePanelButton.onClick.RemoveAllListeners();
        fleetBtn.onClick.RemoveAllListeners();
        friendBtn.onClick.RemoveAllListeners();
        messageBtn.onClick.RemoveAllListeners();
        blockBtn.onClick.RemoveAllListeners();
        promoteLeaderBtn.onClick.RemoveAllListeners();
        promoteSquadLeaderBtn.onClick.RemoveAllListeners();
        muteBtn.onClick.RemoveAllListeners();
        promoteBtn.onClick.RemoveAllListeners();
        demoteBtn.onClick.RemoveAllListeners();
        dimissFleetBtn.onClick.RemoveAllListeners();
        dismissSquadBtn.onClick.RemoveAllListeners();
        // Walks the same five slots that SetBridgeCrewInfo fills and clears the button listeners
        // only on slots backed by a crew entry. For example, with 3 crew members, slots 0 to 2 are
        // cleared.
        for (int i = 0; i < 5; i++)
        {
            if (i < _player.character.crew.Count)
            {
                bridgeCrew[i].GetComponent<ItemDisplay>().btn.onClick.RemoveAllListeners();
            }
        }
    }

    private void RefreshData()
    {
        // Fetches a fresh copy of the inspected player by _player.id. The failure delegate is
        // empty, so on error the panel keeps showing its current data.
        LoginMessages.PlayerInspect(_player.id, delegate(NetMsg.Response success)
        {
            PlayerPublic playerPublic = new PlayerPublic();
            // Deserializes the "player" field of the response into a new object, and then replaces
            // _player as a whole rather than merging into it.
            success.DeserializeInto("player", playerPublic);
            _player = playerPublic;
            // Each Check step removes its own listeners before adding new ones, so rerunning them
            // here does not stack duplicate handlers.
            CheckOnlineStatus();
            SetCaptainInfo();
            SetLeagueInfo();
            CheckFleetJoinInvite();
            CheckMsgStatus();
            CheckFleetStatus();
            CheckFriendStatus();
            CheckBlockStatus();
            CheckMuteStatus();
            SetBridgeCrewInfo();
            SetShipInfo();

        }, delegate
        {
        });
    }

    private void CheckFleetStatus()
    {
        // Any positive fleetID counts as membership. Zero or a negative value shows the localized
        // "FilterNone" text instead of a fleet name.
        if (_player.fleetInfo.fleetID > 0)
        {
            captainFleet.text = _player.fleetInfo.fleetName;
        }
        else
        {
            captainFleet.text = LanguageManager.Get("FilterNone");
        }
    }

    private void CheckFleetJoinInvite()
    {
        // Removes only ConfirmInvite, and does it before the early visibility decision, so
        // repeated calls leave at most one invite listener.
        fleetBtn.onClick.RemoveListener(ConfirmInvite);
        fleetBtn.gameObject.SetActive(false);
        // The invite button needs four conditions: the target is level 9 or higher, the target has
        // no fleet (null fleetInfo or fleetID 0), the local account is a fleet leader or officer,
        // and the target is not already in the shared InvitedList.
        if (_player.character.level > 8)
        {
            if (_player.fleetInfo == null || _player.fleetInfo.fleetID == 0)
            {
                if (Account.Instance.IsFleetLeaderOrOfficer() && !Fleet.BasicFleetInfo.InvitedList.Contains(_player.dbid))
                {
                    fleetBtn.gameObject.SetActive(true);
                    fleetBtn.onClick.AddListener(ConfirmInvite);
                }
            }
        }
    }

    public void ConfirmInvite()
    {
        string message = LanguageManager.instance.GetValue("FleetAddPlayer") + " " +  _player.character.display_name;
        ConfirmationPopupPanel.Build()
            .TTitle("FleetInvitation")
            .Message(message)
            .UseBigConfirm(false)
            .OnConfirm(()=> InviteToFleet())
            .Show();
    }

    private void InviteToFleet()
    {
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.InviteByDbid(Account.Instance.fleetInfo.fleetID, _player.dbid, delegate(NetMsg.Response response)
        {
            UIMgr.Instance.IsUILocked = false;
            // Recording the dbid in InvitedList and rerunning the check hides the invite button,
            // because the list now contains the player. This also prevents a second invite while
            // that list persists.
            Fleet.BasicFleetInfo.InvitedList.Add(_player.dbid);
            CheckFleetJoinInvite();

        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    private void CheckOnlineStatus()
    {
        // Three outcomes are possible. isOnline true shows green "Online". A lastSeen other than
        // -1 shows gray "LastSeen" formatted with the TimeUtil time-ago string. lastSeen equal to
        // -1, or a missing onlineStatus, shows gray "Offline".
        if (_player.onlineStatus != null)
        {
            if (_player.onlineStatus.isOnline)
            {
                lastSeenLabel.text = LanguageManager.Get("Online");
                lastSeenLabel.color = UIConfig.UIColor.GreenComplete;
            }
            else if (_player.onlineStatus.lastSeen != -1)
            {
                var time = TimeUtil.FormatTimeAgo(_player.onlineStatus.lastSeen);
                lastSeenLabel.text = string.Format(LanguageManager.Get("LastSeen"), time);
                lastSeenLabel.color = UIConfig.UIColor.Gray;
            }
            else
            {
                lastSeenLabel.text = LanguageManager.Get("Offline");
                lastSeenLabel.color = UIConfig.UIColor.Gray;
            }
        }
        else
        {
            lastSeenLabel.text = LanguageManager.Get("Offline");
            lastSeenLabel.color = UIConfig.UIColor.Gray;
        }
    }

    private void CheckMsgStatus()
    {
        // noMessageShown is always false at the check below, so the message button is shown
        // exactly when the profile is not the local account's.
        bool noMessageShown = false;
        messageBtn.onClick.RemoveListener(MessageAction);
        if (!noMessageShown && !IsMe())
        {
            messageBtn.onClick.AddListener(MessageAction);
            messageBtn.gameObject.SetActive(true);
        }
        else
        {
            messageBtn.gameObject.SetActive(false);
        }
    }
    
    private void CheckFriendStatus()
    {
        // Friendship takes precedence over a pending invitation. If both exist, the button offers
        // Unfriend.
        bool isFriend = _player.friendStatus.friendship != null;
        bool invitationExists = _player.friendStatus.invitation != null;
        
        // Clears every listener because the button is reassigned to one of three handlers
        // depending on the status.
        friendBtn.onClick.RemoveAllListeners();
        
        friendBtn.gameObject.SetActive(!IsMe());
        // The friend marker is hidden on the local account's own profile even if a friendship
        // record exists.
        friendObj.SetActive(isFriend && !IsMe());

        if (isFriend)
        {
            friendBtn.onClick.AddListener(RemoveFriend);
            // The label is the TextMeshProUGUI found first among the button's children, so the
            // button prefab must contain one.
            friendBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("Unfriend");
        }
        else if (invitationExists)
        {
            friendBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("Pending");
            friendBtn.onClick.AddListener(CancelFriendRequest);
        }
        else
        {
            friendBtn.onClick.AddListener(AddFriend);
            friendBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("AddFriend");
        }
    }

    private void CheckBlockStatus()
    {
        blockBtn.onClick.RemoveAllListeners();
        
        blockBtn.gameObject.SetActive(!IsMe());
        
        // Unlike the friend marker, the blocked marker follows isBlocked directly, with no IsMe
        // check.
        blockedObj.SetActive(_player.friendStatus.isBlocked);
        
        if (_player.friendStatus.isBlocked)
        {
            blockBtn.onClick.AddListener(UnblockPlayer);
            blockBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("Unblock");
        }
        else
        {
            blockBtn.onClick.AddListener(BlockPlayer);
            blockBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("Block");
        }
    }

    private void CheckMuteStatus()
    {
        muteBtn.onClick.RemoveAllListeners();
        
        muteBtn.gameObject.SetActive(!IsMe());
        
        // The muted marker follows isMuted directly. The button toggles between MutePlayer and
        // UnMutePlayer, the same way the block button toggles.
        mutedObj.SetActive(_player.friendStatus.isMuted);
        
        if (_player.friendStatus.isMuted)
        {
            muteBtn.onClick.AddListener(UnMutePlayer);
            muteBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("Unmute");
        }
        else
        {
            muteBtn.onClick.AddListener(MutePlayer);
            muteBtn.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.Get("Mute");
        }
    }

    private void MessageAction()
    {
        // Closes the inspector before starting the private chat, so the chat panel opens without
        // this popup stacked above it.
        Close();
        var chatInfo = Notification.instance.InitiatePrivateChat(_player.dbid, _player.character.display_name);
        ChatPanel.OpenSpecificChat(chatInfo);
    }
    
    private void AddFriend()
    {
        UIMgr.Instance.IsUILocked = true;
        FriendMessages.InviteFriend(_player.dbid, success =>
        {
            // RefreshData is started before the UI unlocks, so the button labels update once the
            // new player data arrives, and the popup then reports the invite.
            RefreshData();
            UIMgr.Instance.IsUILocked = false;
            ConfirmationPopupPanel.Build()
                .TTitle("FriendInvitation")
                .TMessage("FriendInvite", _player.character.display_name)
                .UseBigConfirm(true)
                .ConfirmText(LanguageManager.Get("Dismiss"))
                .Show();
        }, error =>
        {
            // HandleErrors also clears the UI lock that was set before the request.
            HandleErrors(error, LanguageManager.Get("FriendInvitation"));
        });
    }

    private void RemoveFriend()
    {
        UIMgr.Instance.IsUILocked = true;
        FriendMessages.Unfriend(_player.dbid, success =>
        {
            RefreshData();
            UIMgr.Instance.IsUILocked = false;

                ConfirmationPopupPanel.Build()
                .TTitle("FriendRemoved")
                .TMessage("FriendRemovedMessage", _player.character.display_name)
                .UseBigConfirm(true)
                .ConfirmText(LanguageManager.Get("Dismiss"))
                .Show();
        }, error =>
        {
            HandleErrors(error, LanguageManager.Get("RemoveFriend"));
        });
    }

    private void CancelFriendRequest()
    {
        // Cancelling a pending request asks for confirmation first. The UI lock is set only once
        // the user confirms.
        ConfirmationPopupPanel.Build()
            .TTitle("FriendInvitation")
            .TMessage("FriendRequestCancel", _player.character.display_name)
            .OnConfirm(() =>
            {
                UIMgr.Instance.IsUILocked = true;
                FriendMessages.CancelFriendInvite(_player.dbid, success =>
                {
                    RefreshData();
                    UIMgr.Instance.IsUILocked = false;
                }, error =>
                {
                    HandleErrors(error, LanguageManager.Get("FriendInvitation"));
                });
            })
            .Show();
    }
    
    private void BlockPlayer()
    {
        // Blocking, unblocking, muting and unmuting share one pattern: confirm, lock, send the
        // request, then refresh on success or show an error titled with the action.
        ConfirmationPopupPanel.Build()
            .TTitle("BlockPlayer")
            .TMessage("BlockPlayerMessage", _player.character.display_name)
            .ConfirmText(LanguageManager.Get("BlockPlayer"))
            .OnConfirm(()=>
            {
                UIMgr.Instance.IsUILocked = true;
                FriendMessages.BlockPlayer(_player.dbid, success =>
                {
                    RefreshData();
                    UIMgr.Instance.IsUILocked = false;
                }, error =>
                {
                    HandleErrors(error, LanguageManager.Get("BlockPlayer"));
                });
            })
            .Show();
    }

    private void UnblockPlayer()
    {
        ConfirmationPopupPanel.Build()
            .TTitle("UnblockPlayer")
            .TMessage("UnblockPlayerMessage", _player.character.display_name)
            .ConfirmText(LanguageManager.Get("UnblockPlayer"))
            .OnConfirm(()=>
            {
                UIMgr.Instance.IsUILocked = true;
                FriendMessages.UnBlockPlayer(_player.dbid, success =>
                {
                    RefreshData();
                    UIMgr.Instance.IsUILocked = false;
                }, error =>
                {
                    HandleErrors(error, LanguageManager.Get("UnblockPlayer"));
                });
            })
            .Show();
    }
    
    private void MutePlayer()
    {
        ConfirmationPopupPanel.Build()
            .TTitle("MutePlayer")
            .TMessage("MutePlayerMessage", _player.character.display_name)
            .ConfirmText(LanguageManager.Get("MutePlayer"))
            .OnConfirm(()=>
            {
                UIMgr.Instance.IsUILocked = true;
                FriendMessages.MutePlayer(_player.dbid, success =>
                {
                    RefreshData();
                    UIMgr.Instance.IsUILocked = false;
                }, error =>
                {
                    HandleErrors(error, LanguageManager.Get("MutePlayer"));
                });
            })
            .Show();
    }
    
    private void UnMutePlayer()
    {
        ConfirmationPopupPanel.Build()
            .TTitle("UnmutePlayer")
            .TMessage("UnmutePlayerMessage", _player.character.display_name)
            .ConfirmText(LanguageManager.Get("UnmutePlayer"))
            .OnConfirm(()=>
            {
                UIMgr.Instance.IsUILocked = true;
                FriendMessages.UnMutePlayer(_player.dbid, success =>
                {
                    RefreshData();
                    UIMgr.Instance.IsUILocked = false;
                }, error =>
                {
                    HandleErrors(error, LanguageManager.Get("UnmutePlayer"));
                });
            })
            .Show();
    }

    private void SetLeagueInfo()
    {
        // The league label is always hidden, whatever the player data contains.
        leagueInfo.gameObject.SetActive(false);
    }
    
    private void SetCaptainInfo()
    {
        captainName.text = _player.character.display_name;
        // The localized "Lvl" prefix and the level are joined with no separator. For level 12 the
        // label reads that prefix followed directly by "12".
        captainLevel.text = LanguageManager.Get("Lvl") + _player.character.level.ToString();
        avatarDisplay.crewAvatar = _player.character.crewAvatar;
    }

    private void SetShipInfo()
    {
        // With no ship, only the image falls back to the fixed icon reference, and shipName keeps
        // whatever text it held before.
        if(_player.character.CurrentShip != null)
        {
            shipImage.ImageRef = _player.character.CurrentShip.icon;
            shipName.text = _player.character.currentShip.name;
        }
        else
        {
            shipImage.ImageRef = new ImageRef("ship_icon", "atlas_stt_icons_info");
        }
    }

    private void SetBridgeCrewInfo()
    {
        // The bridge-crew section is hidden, and the method returns early, when the crew list is
        // empty.
        bridgeCrewObj.SetActive(_player.character.crew.Count > 0);
        if (_player.character.crew.Count < 1)
        {
            return;
        }

        // Five slots are always visited, so bridgeCrew needs at least five entries. Crew beyond
        // the fifth are not shown, and slots past the crew count are hidden.
        for (int i = 0; i < 5; i++)
        {
            if (i < _player.character.crew.Count)
            {
                bridgeCrew[i].GetComponent<ItemDisplay>()
                    .Set(_player.character.crew[i], true, null);

                bridgeCrew[i].gameObject.SetActive(true);
                bridgeCrew[i].rarityDisplay.SetRarity(_player.character.crew[i].rarity, _player.character.crew[i].maxRarity);
                bridgeCrew[i].fullBody.ImageRef = _player.character.crew[i].full_body;
                bridgeCrew[i].level.text = "Lv " + _player.character.crew[i].level.ToString();
                // RarityColors is indexed by maxRarity minus one, so maxRarity must be at least 1.
                // For example, maxRarity 4 selects entry 3.
                bridgeCrew[i].SetCardColor(UIConfig.UIColor.RarityColors[_player.character.crew[i].maxRarity - 1]);
            }
            else
            {
                bridgeCrew[i].gameObject.SetActive(false);
            }
        }  
    }
    
    private void HandleErrors(NetMsg.Response errorResponse, string title)
    {
        // Unlocks the UI first so the error panel can be interacted with.
        UIMgr.Instance.IsUILocked = false;
        // Reads the error key from the response's "error" field through ParseResponseErrors, and
        // that key is passed to the standard error display under the given title.
        string errorKey = TalreRia.ErrorHandlingUtil.ParseResponseErrors(errorResponse, "error");
        ErrorPanel.DoStandardError(title, errorKey, null, null);
    }
}
