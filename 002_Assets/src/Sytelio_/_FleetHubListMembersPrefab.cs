/*
 * Renders one row of a fleet or squad member list and drives the leader and officer actions on
 * that member. Set records the member's ids and which parent panel owns the row. Whichever parent
 * is non-null decides fleet or squad mode through IsFleet, which sets the rank titles, the buttons
 * offered and which parent gets refreshed. SetMemberRank chooses the rank icon and text and turns
 * the dismiss, promote and demote buttons on or off from the viewer's own role. Clicking the row
 * toggles the expanded action group and reports the selection to the parent. The action buttons
 * lead through confirmation popups to server requests that lock the UI until a reply or an error
 * arrives.
 */
using UnityEngine;
using UnityEngine.UI;


using TMPro;


public class FleetHubListMembersPrefab : MonoBehaviour 
{
    public CrewAvatarDisplay memberImage;
    public TextMeshProUGUI memberName;
    public CanvasGroup expandIcon;
    public CanvasGroup retractIcon;
    public CanvasGroup selectImg;
    public CanvasGroup onlineIcon;
    public WebSprite rankIcon;
    public TextMeshProUGUI rankTxt;
    /// <summary>
    /// Container for the action buttons, shown only while the row is expanded.
    /// </summary>
    public CanvasGroup expandGroup;
    /// <summary>
    /// Marker shown only on the row that belongs to the signed-in player.
    /// </summary>
    public GameObject playerObj;

    public Button infoBtn;
    public Button dismissBtn;
    public Button promoteBtn;
    public Button demoteBtn;

    
    /// <summary>
    /// Character id used for inspection; InspectPlayer sends nothing when it is -1.
    /// </summary>
    private int _playerID;
    /// <summary>
    /// Database id of the membership record, sent with kick, promote and demote requests and passed
    /// to the parent panel on selection.
    /// </summary>
    private long _memberDBID;

    // two parents let us list the member data for squad OR for fleet, based on where they were called
    private FleetMemberModule _parentFleetPanel;
    /// <summary>
    /// IsFleet looks only at the fleet parent, but ExpandCollapseMember and the kick reply notify
    /// whichever of the two parents is non-null.
    /// </summary>
    private FleetSquadModuleManage _parentSquadPanel;

    /// <summary>
    /// isLeaderOrOfficer describes the viewing player, not the listed member. When it is false, the
    /// row's own Button is made non-interactive and its listeners are cleared, and the expand and
    /// selection visuals are hidden.
    /// </summary>
    public void Set(Fleet.FleetMember member, bool isLeaderOrOfficer, FleetMemberModule parentFleetPanel, FleetSquadModuleManage parentSquadPanel)
    {
        _playerID = member.playerId;
        _memberDBID = member.dbid;

        _parentFleetPanel = parentFleetPanel;
        _parentSquadPanel = parentSquadPanel;

        // Compares the listed player's id with the signed-in character's id.
        playerObj.SetActive(_playerID == Account.Instance.character.id);

        expandIcon.gameObject.SetActive(isLeaderOrOfficer);
        selectImg.gameObject.SetActive(isLeaderOrOfficer);
        gameObject.GetComponent<Button>().interactable = isLeaderOrOfficer;
        memberImage.crewAvatar = member.crewAvatar;
        memberName.text = member.displayName;

        // Must run after the parent fields are assigned, because the rank titles and the button
        // states depend on IsFleet.
        SetMemberRank(member.rank);
		
		// Each row starts collapsed. ExpandCollapseMember reads the expand icon's active state to
		// know which way to toggle.
		retractIcon.gameObject.SetActive(false);
        if (isLeaderOrOfficer)
        {
            gameObject.GetComponent<Button>().onClick.AddListener(ExpandCollapseMember);
        }
        else
        {
            gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        }

        infoBtn.onClick.AddListener(InspectPlayer);
    }

	/// <summary>
	/// Fleet mode depends only on the fleet parent being non-null, so a row with neither parent is
	/// treated as a squad row.
	/// </summary>
	private bool IsFleet()
	{
		if( _parentFleetPanel != null )
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Checks the viewer's leadership against the fleet or the squad, depending on the mode.
	/// </summary>
	private bool IsLeader()
	{
		if(IsFleet() == true)
		{
			return Account.Instance.IsFleetLeader();
		}
		else
		{
			return Account.Instance.IsSquadLeader();
		}
	}

	/// <summary>
	/// Officer status always comes from the viewer's fleet role, in either mode.
	/// </summary>
	private bool IsOfficer()
	{
		return Account.Instance.IsFleetOfficer();
	}

	/// <summary>
	/// Button rules: a LEADER row gets no actions, an OFFICER row can be dismissed or demoted only
	/// by a leader, and a MEMBER row can be dismissed or promoted by a leader or an officer. For
	/// example, a viewing officer in fleet mode sees an OFFICER row with dismiss and demote dimmed
	/// to 0.3 alpha, and a MEMBER row with both dismiss and promote active. An unrecognised rank
	/// string keeps the icon active with its previous image and leaves the buttons untouched.
	/// </summary>
	private void SetMemberRank(string memberRank)
	{
		bool isLeader = IsLeader();
		bool isOfficer = IsOfficer();

		rankIcon.gameObject.SetActive(true);
		
		switch(memberRank)
		{
		case "LEADER":
		{
			rankIcon.ImageRef = new ImageRef("fleet_rank_admiral_icon", "atlas_stt_icons_info");
			if( IsFleet() )
			{
				rankTxt.text = LanguageManager.Get("FleetTitleLeader");
			}
			else
			{
				rankTxt.text = LanguageManager.Get("SquadTitleLeader");
			}
			EnableDismiss( false);
			EnablePromote( false);
			EnableDemote( false);
		}
			break;
		case "OFFICER":
		{
			rankIcon.ImageRef = new ImageRef("fleet_rank_lt_icon", "atlas_stt_icons_info");
			if( IsFleet() )
			{
				rankTxt.text = LanguageManager.Get("FleetTitleOfficer");
			}
			else
			{
				rankTxt.text = LanguageManager.Get("SquadTitleOfficer");
			}
			EnablePromote( false);
			if( isLeader )
			{
				EnableDismiss( true );
				EnableDemote( true );
				
			}
			else
			{
				EnableDismiss( false );
				EnableDemote( false );
			}
			
		}
			break;
		case "MEMBER":
		{
			rankIcon.ImageRef = new ImageRef("fleet_rank_ensign_icon", "atlas_stt_icons_info");
			if( IsFleet() )
			{
				rankTxt.text = LanguageManager.Get("FleetTitleMember");
			}
			else
			{
				rankTxt.text = LanguageManager.Get("SquadTitleMember");
			}
			EnableDemote( false);
			if( isLeader || isOfficer )
			{
				EnableDismiss( true );
				EnablePromote( true );
			}
			else
			{
				EnableDismiss( false );
				EnablePromote( false );
			}
		}
			break;
		default:
			// Do nothing
			break;
		}
	}

	/// <summary>
	/// Clears the listeners first, so repeated rank updates attach at most one RemoveMember
	/// handler. When disabled, the button stays visible at 0.3 alpha instead of being hidden;
	/// enabling it also forces the button active.
	/// </summary>
	void EnableDismiss(bool enabled)
	{
		CanvasGroup group = dismissBtn.GetComponent<CanvasGroup>();
		
		dismissBtn.onClick.RemoveAllListeners();
		dismissBtn.interactable = enabled;
		if( enabled == true)
		{
			group.alpha = 1.0f;
			dismissBtn.gameObject.SetActive( true );
			dismissBtn.onClick.AddListener(RemoveMember);
		}
		else
		{
			group.alpha = 0.3f;
		}
	}

	/// <summary>
	/// In fleet mode this behaves like EnableDismiss. In squad mode it ignores enabled: the button
	/// is hidden and its CanvasGroup is made transparent and non-interactive, so squad rows never
	/// offer demotion.
	/// </summary>
	void EnableDemote(bool enabled)
	{
		CanvasGroup group = demoteBtn.GetComponent<CanvasGroup>();
		
		if( IsFleet() )
		{
			demoteBtn.onClick.RemoveAllListeners();
			demoteBtn.interactable = enabled;
			if( enabled == true)
			{
				group.alpha = 1.0f;
				demoteBtn.gameObject.SetActive( true );
				demoteBtn.onClick.AddListener(DemoteMember);
			}
			else
			{
				group.alpha = 0.3f;
			}
		}
		else
		{
			demoteBtn.gameObject.SetActive( false );
			group.interactable = false;
			group.alpha = 0.0f;
		}
	}

	/// <summary>
	/// In fleet mode this behaves like EnableDismiss. In squad mode it ignores enabled: the button
	/// object stays active, but its CanvasGroup makes it fully transparent and non-interactive.
	/// </summary>
	void EnablePromote(bool enabled)
	{
		CanvasGroup group = promoteBtn.GetComponent<CanvasGroup>();
		
		if( IsFleet() )
		{
			promoteBtn.onClick.RemoveAllListeners();
			promoteBtn.interactable = enabled;
			if( enabled == true)
			{
				group.alpha = 1.0f;
				promoteBtn.gameObject.SetActive( true );
				promoteBtn.onClick.AddListener(PromoteMember);
			}
			else
			{
				group.alpha = 0.3f;
			}
		}
		else
		{
			promoteBtn.gameObject.SetActive( true );
			group.interactable = false;
			group.alpha = 0.0f;
		}
	}

    /// <summary>
    /// The expand icon acts as the toggle state: if it is visible the row is collapsed, so this
    /// click expands it; otherwise CollapseMember restores the collapsed look. In both cases the
    /// owning parent is told which member was clicked.
    /// </summary>
    void ExpandCollapseMember()
    {
        if (expandIcon.gameObject.activeSelf)
        {
            expandIcon.gameObject.SetActive(false);
            retractIcon.gameObject.SetActive(true);
            expandGroup.gameObject.SetActive(true);
        }
        else
        {
            CollapseMember();
        }

        if (_parentFleetPanel != null)
            _parentFleetPanel.MemberSelected(_memberDBID);

        if (_parentSquadPanel != null)
            _parentSquadPanel.MemberSelected(_memberDBID);

        SelectMember();
    }

    public long MemberDBID()
    {
        return _memberDBID;
    }

    /// <summary>
    /// Returns the row to its collapsed look: expand icon shown, retract icon and action group
    /// hidden.
    /// </summary>
    public void CollapseMember()
    {
        expandIcon.gameObject.SetActive(true);
        retractIcon.gameObject.SetActive(false);
        expandGroup.gameObject.SetActive(false);
    }

    public void SelectMember()
    {
    }

    public void DeselectMember()
    {
    }

    // Callbacks

    void OnConfirmKicked()
    {
        // Takes the group id from the fleet info in fleet mode and from the squad info otherwise;
        // both are read through a fleetID field.
        long id = 0;
        if (_parentFleetPanel != null)
            id = Account.Instance.fleetInfo.fleetID;
        else
            id = Account.Instance.squadInfo.fleetID;

        // The UI stays locked until the reply. The success path unlocks and reloads the owning
        // parent's member list, and the error path is handed to
        // ErrorPanel.DoStandardErrorUnlockUI.
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.KickOrLeave(id, _memberDBID, (NetMsg.Response response) =>
        {
            UIMgr.Instance.IsUILocked = false;
            if (_parentFleetPanel != null)
                _parentFleetPanel.GetMembers();

            if (_parentSquadPanel != null)
                _parentSquadPanel.GetMembers();
        },
        ErrorPanel.DoStandardErrorUnlockUI);
        
    }

    /// <summary>
    /// Builds the fleet confirmation text by joining localized fragments around the member's
    /// displayed name.
    /// </summary>
    private void ShowFleetKickConfirm()
    {
        ConfirmationPopupPanel.Build()
            .Title(LanguageManager.Get("FleetKick") + " " + memberName.text + LanguageManager.Get("QuestionMark"))
            .Message(LanguageManager.Get("FleetKickConfirm") + memberName.text + LanguageManager.Get("FleetKickConfirmContinue"))
            .UseBigConfirm(false)
            .OnConfirm(() =>
            {
                OnConfirmKicked();
            })
            .Show();
    }

    /// <summary>
    /// Fills the localized template with string.Format, using the member name as its only argument.
    /// </summary>
    private void ShowSquadKickConfirm()
    {
        string squadKickConfirm = LanguageManager.instance.GetValue("SquadKickConfirm");
        string confirmation = string.Format(squadKickConfirm, memberName.text);

        ConfirmationPopupPanel.Build()
            .Title(LanguageManager.Get("SquadKick") + " " + memberName.text + LanguageManager.Get("QuestionMark"))
            .Message(confirmation)
            .UseBigConfirm(false)
            .OnConfirm(() =>
            {
                OnConfirmKicked();
            })
            .Show();
    }

    /// <summary>
    /// A two-step confirmation: accepting this warning opens the regular fleet kick confirmation,
    /// and only that second confirm sends the kick.
    /// </summary>
    private void ShowKickSquadronConfirm()
    {
        ConfirmationPopupPanel.Build()
            .Title(LanguageManager.Get("FleetKick") + " " + memberName.text + LanguageManager.Get("QuestionMark"))
            .TMessage("FleetKickSquadConfirm")
            .UseBigConfirm(false)
            .OnConfirm(() =>
            {
                ShowFleetKickConfirm();
            })
            .Show();
    }

    /// <summary>
    /// When the environment enables squadrons, the server is first asked about the member's squad
    /// role before a confirmation is chosen. In fleet mode, a reply whose IsLeader() is true adds
    /// the extra squad warning, and squad mode always uses the squad text. Without squadrons the
    /// fleet confirmation opens directly.
    /// </summary>
    void RemoveMember()
    {
        if (Account.Instance.environment.squadronsEnabled == true)
        {
            UIMgr.Instance.IsUILocked = true;
            FleetMessages.SquadLeader(_memberDBID, (NetMsg.Response response) =>
                {
                    UIMgr.Instance.IsUILocked = false;


					// Reads the reply's "squad" object into a fresh GuildLeaderResponse.
					Fleet.GuildLeaderResponse resp = new Fleet.GuildLeaderResponse();
					response.DeserializeInto( "squad", resp );

                    if (_parentFleetPanel != null)
                    {
						if( resp.IsLeader() == true )
						{
							ShowKickSquadronConfirm();
						}
						else
						{
							ShowFleetKickConfirm();
						}
                    }
                    else
                    {
                        ShowSquadKickConfirm();
                    }
                },
                ErrorPanel.DoStandardErrorUnlockUI
                );
        }
        else
        {
            ShowFleetKickConfirm();
        }
        
    }

    /// <summary>
    /// Always targets the viewer's fleet id. On success the row is redrawn locally as OFFICER,
    /// which also recomputes its buttons, rather than reloading the list.
    /// </summary>
    void PromoteMember()
    {
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.PromoteOfficer(Account.Instance.fleetInfo.fleetID, _memberDBID, (NetMsg.Response response) =>
        {
            UIMgr.Instance.IsUILocked = false;
            SetMemberRank("OFFICER");
        },
        ErrorPanel.DoStandardErrorUnlockUI
        );
        
    }

    /// <summary>
    /// Mirror of PromoteMember: on success the row is redrawn locally as MEMBER, with its buttons
    /// recomputed.
    /// </summary>
    void DemoteMember()
    {
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.DemoteOfficer(Account.Instance.fleetInfo.fleetID, _memberDBID, (NetMsg.Response response) =>
        {
            UIMgr.Instance.IsUILocked = false;
            SetMemberRank("MEMBER");
        },
        ErrorPanel.DoStandardErrorUnlockUI
        );

    }

    /// <summary>
    /// Sends nothing when the player id is -1. Otherwise the reply's "player" object is read into a
    /// PlayerPublic and shown in the inspector panel after the UI is unlocked.
    /// </summary>
    void InspectPlayer()
    {
        if (_playerID != -1)
        {
            UIMgr.Instance.IsUILocked = true;
            LoginMessages.PlayerInspect(_playerID, (NetMsg.Response success) =>
            {
                PlayerPublic p = new PlayerPublic();
                success.DeserializeInto("player", p);

                UIMgr.Instance.IsUILocked = false;
                PlayerInspectorPanel.Open(p);
                return;
            },
              (NetMsg.Response error) =>
              {
                  ErrorPanel.DoStandardErrorUnlockUI(error);
                  return;
              });
        }
    }
}
