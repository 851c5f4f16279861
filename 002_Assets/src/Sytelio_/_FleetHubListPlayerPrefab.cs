/*
 * Shows one candidate player from a leaderboard entry, with a button that invites them to the
 * viewer's fleet. SetData fills the row and wires the button to ConfirmInvite, unless the player's
 * dbid is already in the shared Fleet.BasicFleetInfo.InvitedList. Accepting the popup runs
 * _doInvite, which records the dbid in that shared list before the server call. When the call
 * ends, by success or by any error, the button is hidden.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using TMPro;


public class FleetHubListPlayerPrefab : MonoBehaviour 
{
    public CrewAvatarDisplay playerAvatar;
    public TextMeshProUGUI playerNameTxt;
    public TextMeshProUGUI onlineStatusTxt;
    public TextMeshProUGUI lastEventRankTxt;
    public GameObject upArrow;
    public GameObject downArrow;
    public UnityEngine.UI.Button inviteBtn;
    public TextMeshProUGUI level;

    private long playerDbid;
    private Leaderboard.LeaderboardEntry _player;

    /// <summary>
    /// Clears both trend arrows and fills the name, level, avatar, activity text and rank string
    /// from the entry.
    /// </summary>
    public void SetData(Leaderboard.LeaderboardEntry player)
    {
        upArrow.SetActive(false);
        downArrow.SetActive(false);
        _player = player;
        playerNameTxt.text = player.displayName;
        level.text = player.level.ToString();
        playerAvatar.SetFromLeaderboard(player);
        player.ActivityTextField(onlineStatusTxt);
        playerDbid = player.dbid;

        lastEventRankTxt.text = player.GetRankString();

        if (Fleet.BasicFleetInfo.InvitedList.Contains(player.dbid) == false)
        {
            inviteBtn.onClick.RemoveAllListeners();
            inviteBtn.onClick.AddListener(ConfirmInvite);
        }
        else
        {
            SetToInvitedState(Color.green, LanguageManager.Get("FleetPlayerInvited"));
        }
    }

    /// <summary>
    /// Hides the invite button; the invited path and every error path call this.
    /// </summary>
    public void SetToInvitedState(Color c, string msg)
    {
        inviteBtn.gameObject.SetActive(false);
    }

    public void ConfirmInvite()
    {
        string message = LanguageManager.instance.GetValue("FleetAddPlayer") + " " + _player.displayName;

        ConfirmationPopupPanel.Build()
           .TTitle("FleetInvitation")
           .Message(message)
           .UseBigConfirm(false)
           .OnConfirm(() =>
            {
                _doInvite();
            })
           .Show();
    }

    /// <summary>
    /// The dbid goes into the shared invited list before the request is sent, so a second
    /// confirmation, or a row rebuilt while the request is pending, treats the player as already
    /// invited. The entry stays in the list whatever the server answers.
    /// </summary>
    public void _doInvite()
    {
        if (Fleet.BasicFleetInfo.InvitedList.Contains(playerDbid) == true)
        {
            SetToInvitedState(Color.green, LanguageManager.Get("FleetPlayerInvited"));
            return;
        }

        Fleet.BasicFleetInfo.InvitedList.Add(playerDbid);

        FleetMessages.InviteByDbid(Account.Instance.fleetInfo.fleetID, playerDbid, (NetMsg.Response response) =>
        {
            SetToInvitedState(Color.green, LanguageManager.Get("FleetPlayerInvited"));
        },
            (NetMsg.Response error) =>
        {
            // Parses the raw error text into a FleetError. Codes 210 and 205 select their own
            // localized messages, and any other code selects the not-found message.
            Fleet.FleetError fleetError = new Fleet.FleetError();
            var json = Json.Deserialize(error.rawRequest.text) as System.Collections.Generic.IDictionary<string, object>;
            JsonSerializable.Deserialize(fleetError, json, JsonSerializable.ListMode.kMerge);
            
            if (fleetError.code == 210)
            {
                SetToInvitedState(Color.red, LanguageManager.Get("FleetPlayerInFleet"));
            }
            else if (fleetError.code == 205)
            {
                SetToInvitedState(Color.red, LanguageManager.Get("FleetPlayerNotEligible"));
            }
            else
            {
                SetToInvitedState(Color.red, LanguageManager.Get("FleetPlayerNotFound"));
            }
        }   //  onError
        );
    }

}
