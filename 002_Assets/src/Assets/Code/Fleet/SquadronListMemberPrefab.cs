/*
 * Renders one row of the squadron member list and lets the squad leader kick other members. Set
 * fills the row, caches the rank and stores the squad's id and the member's id for later requests.
 * RemoveMember builds a confirmation popup from localized format strings, and OnConfirmKicked
 * sends the kick and asks the parent panel to recheck the squad. Clicking another player's avatar
 * requests and opens their public profile.
 */
using Code.Fleet;
using System.Collections.Generic;
using Service;
using UnityEngine;
using UnityEngine.UI;

public class SquadronListMemberPrefab : MonoBehaviour {
    public TMPro.TextMeshProUGUI memberNameText;
    public TMPro.TextMeshProUGUI memberRankText;
    public long memberID;         // fleet member dbid
    public long guildID;
    
    public CrewAvatarDisplay memberImage;
    public Button memberRemoveButton;
    public SquadronViewPanel parentPanel;

    int _playerID;                  // Sometimes this is the memberID
    string _memberRank;

    // State ranks
    static Dictionary<string, int> _order = new Dictionary<string, int>() {
      { "LEADER", 2 },
      { "OFFICER", 1 },
      { "MEMBER", 0 },
    };

    /// <summary>
    /// Unlike the fleet row, the refresh goes through CheckSquadStatus and is skipped when no
    /// parent panel is assigned.
    /// </summary>
    void OnConfirmKicked() {
      UIMgr.Instance.IsUILocked = true;
      FleetMessages.KickOrLeave(guildID, memberID, delegate(NetMsg.Response a) {      
        UIMgr.Instance.IsUILocked = false;        
        if (parentPanel != null) {
          parentPanel.CheckSquadStatus();
        }
      }, ErrorPanel.DoStandardErrorUnlockUI);
    }
    
    // Kicks a player from the guild
    public void RemoveMember() { 
      string msg = LanguageManager.instance.GetValue("SquadKickConfirm");
      // The member's displayed name fills the {0} placeholder of both the SquadKickConfirm message
      // and the SquadKick title.
      string encodedMsg = string.Format(msg, memberNameText.text);

      msg = LanguageManager.instance.GetValue("SquadKick");
      string encodedHeader = string.Format(msg, memberNameText.text);
      ConfirmationPopupPanel.Build().Title(encodedHeader).Message(encodedMsg).UseBigConfirm(false).OnConfirm(() => OnConfirmKicked()).Show();
    }

    // Set the member's rank across the UI
    void SetMemberRankText() {
      switch(_memberRank) {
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
 
    void InspectPlayer() { 
      // A player id of -1 skips the request, and failures are ignored by the empty error callback.
      if (_playerID != -1) {
        LoginMessages.PlayerInspect(_playerID, delegate (NetMsg.Response success) {
          PlayerPublic playerInfo = new PlayerPublic();
          success.DeserializeInto("player", playerInfo);

          PlayerInspectorPanel.Open(playerInfo);
        }, delegate(NetMsg.Response error) {
        });
      }
    }
    
    public void Set(Fleet.FleetMember member) {
      memberImage.crewAvatar = member.crewAvatar;

      // Remember player ID if it is not us
      _playerID = member.playerId;
      if (_playerID != Account.Instance.id) {
        // Inspect person (not us)
        memberImage.button.onClick.AddListener(() => InspectPlayer());
      } 

      // Set guild info
      memberNameText.text = member.displayName;
      _memberRank = member.rank;
      SetMemberRankText();

      // The remove button needs both conditions: the local account leads the squad and this row's
      // rank is not LEADER, so the leader's row never offers a kick.
      if (Account.Instance.IsSquadLeader() && _memberRank != "LEADER") {
        // Cannot lead self        
        memberRemoveButton.gameObject.SetActive(true);
        memberRemoveButton.onClick.AddListener(() => RemoveMember());        
      } else {
        memberRemoveButton.gameObject.SetActive(false);
      }

      // The squad's id is stored in guildID because that field is what OnConfirmKicked passes to
      // KickOrLeave, the same slot the fleet row fills with its fleet id.
      guildID = Account.Instance.squadInfo.fleetID;
      memberID = member.dbid;
    }    
}
