/*
 * Renders one candidate in the squadron invite list and sends a squad invitation for that player
 * when its button is pressed. Set fills the row and wires the button. InvitePlayer reads the
 * account's squad id and sends the invite; on success it closes the parent's invite list and
 * confirms, and on failure it shows a message chosen from the server's error code.
 */
using Code.Fleet;
using Service;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class SquadronListInvitePrefab : MonoBehaviour {
    public TMPro.TextMeshProUGUI memberNameText;
    public long memberID;         // fleet member dbid
    
    public CrewAvatarDisplay memberImage;
    public Button inviteMemberButton;
    public SquadronViewPanel parentPanel;

    public void Set(Fleet.FleetMember member) {
      memberImage.crewAvatar = member.crewAvatar;

      // Set guild info
      memberNameText.text = member.displayName;
      memberID = member.dbid;

      inviteMemberButton.gameObject.SetActive(true);
      inviteMemberButton.onClick.AddListener(() => InvitePlayer());
    }


    public void InvitePlayer() 
    {
      long squadId = Account.Instance.GetSquadId();
      // Without a positive squad id nothing is sent and the UI is not locked.
      if (squadId > 0) {
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.InviteByDbid(squadId, memberID, delegate(NetMsg.Response a) {
          parentPanel.HideInviteMembers();
          UIMgr.Instance.IsUILocked = false;
          ConfirmationPopupPanel.Build().TTitle("SquadInvitation").TMessage("SquadPlayerInvited").UseBigConfirm(true).Show();
        }, delegate (NetMsg.Response error) {
            Fleet.FleetError fleetError = new Fleet.FleetError();
            // The error body is parsed from the raw response text; code 210 picks the in-squad
            // message, 205 the not-eligible one, and any other code keeps the not-found default.
            IDictionary<string, object> dict = MiniJSON.Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;
            JsonSerializable.Deserialize(fleetError, dict, JsonSerializable.ListMode.kMerge);
            string message = LanguageManager.Get("SquadPlayerNotFound");
            if (fleetError.code == 210) {
              message = LanguageManager.Get("SquadPlayerInSquad");
            } else if (fleetError.code == 205) {
              message = LanguageManager.Get("SquadPlayerNotEligible");
            }
            UIMgr.Instance.IsUILocked = false;
            ConfirmationPopupPanel.Build().TTitle("SquadInvitation").Message(message).UseBigConfirm(true).Show();
        });
      }
    }
}
