/*
 * Renders one row of the fleet member list and, when the local player leads the fleet, that row's
 * promote, demote and kick controls. Set fills the row and stores the guild and member ids that
 * every later server call reads. A kick goes through RemoveMember, which may first ask the server
 * whether the member leads a squad, then through one or two confirmation popups before
 * OnConfirmKicked sends the request and reloads the parent's members. Promote and demote update
 * the cached rank locally and rebuild the buttons through ShowManagementMode.
 */
using Code.Fleet;
using System.Collections.Generic;
using Service;
using UnityEngine;
using UnityEngine.UI;

public class FleetListMembersPrefab : MonoBehaviour
{

    public FleetViewPanel fleetParentPanel;
    public TMPro.TextMeshProUGUI memberNameText;
    public TMPro.TextMeshProUGUI memberRankText;
    public long memberID;         // fleet member dbid
    public long guildID;

    public CrewAvatarDisplay memberImage;
    public Button memberPromoteButton;
    public Button memberDemoteButton;
    public Button memberRemoveButton;
    public CanvasGroup memberManagementView;

    int _playerID;                  // Sometimes this is the memberID
    string _memberRank;

    // State ranks
    static Dictionary<string, int> _order = new Dictionary<string, int>() {
      { "LEADER", 2 },
      { "OFFICER", 1 },
      { "MEMBER", 0 },
    };

    // Can promote
    static Dictionary<string, int> _canPromote = new Dictionary<string, int>() {
      { "OFFICER", 1 },
      { "MEMBER", 1 },
    };

    /// <summary>
    /// Locks the UI for the kick request; the success callback unlocks it and reloads the parent
    /// panel's member list so the removed row goes away, while failures go to
    /// ErrorPanel.DoStandardErrorUnlockUI.
    /// </summary>
    void OnConfirmKicked()
    {
      UIMgr.Instance.IsUILocked = true;
      FleetMessages.KickOrLeave(guildID, memberID, delegate(NetMsg.Response a) {      
        UIMgr.Instance.IsUILocked = false;
        // Get our members view
        fleetParentPanel.GetMembers();
      }, ErrorPanel.DoStandardErrorUnlockUI);
    }
    public void ShowKickConfirm()
    {
      // The title is the localized kick label, a space, the member's displayed name and the
      // localized question mark; confirming runs OnConfirmKicked, and dismissing sends nothing.
      ConfirmationPopupPanel.Build().Title(LanguageManager.Get("FleetKick") + " " + memberNameText.text + LanguageManager.Get("QuestionMark")).Message(LanguageManager.Get("FleetKickConfirm") + memberNameText.text + LanguageManager.Get("FleetKickConfirmContinue")).UseBigConfirm(false).OnConfirm(() => OnConfirmKicked()).Show();
    }



    // Prompt for confirm kick due to sqaudrons
    public void ShowKickSquadronConfirm()
    {
      // Confirming this squadron warning does not kick yet; it opens the regular kick popup, so
      // kicking a squad leader takes two confirmations.
      ConfirmationPopupPanel.Build().Title(LanguageManager.Get("FleetKick") + " " + memberNameText.text + LanguageManager.Get("QuestionMark")).TMessage("FleetKickSquadConfirm").UseBigConfirm(false).OnConfirm(() => ShowKickConfirm()).Show();
    }

    // Kicks a player from the guild
    public void RemoveMember()
    { 
      if (Account.Instance.environment.squadronsEnabled) {
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.SquadLeader(memberID,delegate (NetMsg.Response response) {      
          UIMgr.Instance.IsUILocked = false;
          // See if they're a squad leader & show cancel message
          Fleet.GuildLeaderResponse leader = new Fleet.GuildLeaderResponse();
          // The "squad" field of the response is read into a GuildLeaderResponse, and its IsLeader
          // result picks which popup opens.
          response.DeserializeInto("squad", leader);
          if (leader.IsLeader()) {
            ShowKickSquadronConfirm();
          } else {
            ShowKickConfirm();
          }
        }, ErrorPanel.DoStandardErrorUnlockUI);
      } else {
        ShowKickConfirm();
      }
    }
    
    // Set the member's rank across the UI
    void SetMemberRankText()
    {
      // A null or unrecognized rank falls through to default and shows the member title.
      switch(_memberRank)
      {
        case "LEADER":
          memberRankText.text = LanguageManager.Get("FleetTitleLeader");
          break;
        case "OFFICER":
          memberRankText.text = LanguageManager.Get("FleetTitleOfficer");
          break;
        case "MEMBER":
          memberRankText.text = LanguageManager.Get("FleetTitleMember");
          break;
        default:
          memberRankText.text = LanguageManager.Get("FleetTitleMember");
          break;
      }
    }
    public void PromoteMember() 
    {       
      // There is no UI lock and the error callback is null, so a failure changes nothing; on
      // success the rank is set locally without refetching the list, and the buttons are rebuilt
      // for the new rank.
      FleetMessages.PromoteOfficer(guildID, memberID, delegate (NetMsg.Response a) {  
          _memberRank = "OFFICER";
          SetMemberRankText();
          ShowManagementMode();
        }, null);
    }
    public void DemoteMember()
    {       
      FleetMessages.DemoteOfficer(guildID, memberID, delegate (NetMsg.Response a) {  
          _memberRank = "MEMBER";
          SetMemberRankText();
          ShowManagementMode();
        }, null);
    }
    
    public void ShowManagementMode()
    {
      memberManagementView.gameObject.SetActive(true);

      // Reset their buttons
      memberPromoteButton.onClick.RemoveAllListeners();
      memberDemoteButton.onClick.RemoveAllListeners();
      memberRemoveButton.onClick.RemoveAllListeners();

      switch(_memberRank)
      {
          case "LEADER":
            memberPromoteButton.gameObject.SetActive(false);
            memberDemoteButton.gameObject.SetActive(false);
            memberRemoveButton.gameObject.SetActive(false);
          break;
          case "OFFICER":
            memberPromoteButton.gameObject.SetActive(false);
            memberDemoteButton.gameObject.SetActive(true);
            memberRemoveButton.gameObject.SetActive(true);

            memberDemoteButton.onClick.AddListener(() => DemoteMember());
            memberRemoveButton.onClick.AddListener(() => RemoveMember());
          break;
          case "MEMBER":
            memberPromoteButton.gameObject.SetActive(true);
            memberDemoteButton.gameObject.SetActive(false);
            memberRemoveButton.gameObject.SetActive(true);

            memberPromoteButton.onClick.AddListener(() => PromoteMember());
            memberRemoveButton.onClick.AddListener(() => RemoveMember());
          break;
      }
    }
    void InspectPlayer()
    { 
      // A player id of -1 skips the request, and inspection failures are ignored by the empty
      // error callback.
      if (_playerID != -1) {
        LoginMessages.PlayerInspect(_playerID, delegate (NetMsg.Response success) {
          PlayerPublic playerInfo = new PlayerPublic();
          success.DeserializeInto("player", playerInfo);

          PlayerInspectorPanel.Open(playerInfo);
        }, delegate(NetMsg.Response error) {
        });
      }
    }
    
    public void Set(Fleet.FleetMember member)
    {
      memberImage.crewAvatar = member.crewAvatar;

      // Remember player ID if it is not us
      _playerID = member.playerId;
      // Only other players' avatars get a click listener, so tapping your own avatar does nothing.
      if (_playerID != Account.Instance.id) {
        // Inspect person (not us)
        memberImage.button.onClick.AddListener(() => InspectPlayer());
      }

      // Set guild info
      memberNameText.text = member.displayName;
      _memberRank = member.rank;
      SetMemberRankText();

      // Management controls appear only when the local player's own fleet rank is LEADER.
      if (Account.Instance.fleetInfo.rank == "LEADER") {
        memberManagementView.gameObject.SetActive(true);
        ShowManagementMode();
      } else {
        memberManagementView.gameObject.SetActive(false);
      }

      // These are assigned after the buttons are wired, which works because the listeners read
      // guildID and memberID when clicked, not when added.
      guildID = Account.Instance.fleetInfo.fleetID;
      memberID = member.dbid;
    }
 
	}
