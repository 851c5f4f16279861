/*
 * Lists a fleet member who can be invited into the viewer's squad. Set shows the avatar and name
 * and hooks the button to InvitePlayer. The first click removes the listener and disables the
 * button. Only when the viewer has a positive squad id does it send the invite and show a popup
 * with the outcome.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using MiniJSON;
using TMPro;

public class FleetHubSquadronListInvitePrefab : MonoBehaviour
{
    public TextMeshProUGUI memberNameText;
    public CrewAvatarDisplay memberImage;
    public Button inviteMemberButton;
    /// <summary>
    /// Database id sent as the invitee in the squad invite request.
    /// </summary>
    public long _memberID;


    public void Set(Fleet.FleetMember member)
    {
        memberImage.crewAvatar = member.crewAvatar;
        memberNameText.text = member.displayName;
        _memberID = member.dbid;

        
        inviteMemberButton.onClick.AddListener(() =>
            {
                InvitePlayer();
            }
        );
    }

    /// <summary>
    /// The button is disabled before the squad id is checked, so with a squad id of 0 or less the
    /// button ends up disabled and nothing is sent.
    /// </summary>
    void InvitePlayer()
    {
        inviteMemberButton.onClick.RemoveAllListeners();
        inviteMemberButton.interactable = false;
        long squadID = Account.Instance.GetSquadId();
        if (squadID > 0)
        {
            UIMgr.Instance.IsUILocked = true;
            FleetMessages.InviteByDbid(squadID, _memberID, (NetMsg.Response response) =>
            {
                UIMgr.Instance.IsUILocked = false;

                ConfirmationPopupPanel.Build()
               .TTitle("SquadInvitation")
               .TMessage("SquadPlayerInvited")
               .UseBigConfirm(true)
               .Show();
            },
                (NetMsg.Response error) =>
            {
                // The popup text defaults to the not-found message and is replaced for codes 210
                // and 205. The UI is unlocked only after parsing, just before the popup opens.
                Fleet.FleetError fleetError = new Fleet.FleetError();
                var json = Json.Deserialize(error.rawRequest.text) as System.Collections.Generic.IDictionary<string, object>;
                JsonSerializable.Deserialize(fleetError, json, JsonSerializable.ListMode.kMerge);

                string message = LanguageManager.Get("SquadPlayerNotFound");
                if (fleetError.code == 210)
                {
                    message = LanguageManager.Get("SquadPlayerInSquad");
                }
                else if (fleetError.code == 205)
                {
                    message = LanguageManager.Get("SquadPlayerNotEligible");
                }

                UIMgr.Instance.IsUILocked = false;
                ConfirmationPopupPanel.Build()
                    .TTitle("SquadInvitation")
                    .Message(message)
                    .UseBigConfirm(true)
                    .Show();
            }   //  onError
            );
        }
    }

}
