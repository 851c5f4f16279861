/*
 * Shows one squad in the squad browser, with its size and a join button. The button's label,
 * colours and clickability follow the squad's enrollment state and whether the viewer is already
 * in a squadron. Set captures the squad id and upper-cased name and works out whether the squad is
 * full from its size and max size. SetButtonState then picks one of four cases in priority order.
 * A click goes through ConfirmJoinSquadron to OnConfirmJoined, which sends the join request with
 * the viewer's fleet id and asks the parent panel to refresh on success.
 */
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;
using System;
using System.Collections.Generic;

using TMPro;

public class FleetHubSquadronListPrefab : MonoBehaviour 
{
    public CanvasGroup selectionImg;
    public Button joinBtn;
    public TextMeshProUGUI joinBtnLabel;
    public TextMeshProUGUI memberNum;
    public TextMeshProUGUI squadTitle;
    public TextMeshProUGUI maxMembers;

    /// <summary>
    /// The browser panel that owns this row; UpdateHub is called on it after a successful join.
    /// </summary>
    private FleetSquadModule _parentPanel;
    private long _squadID;
    private string _squadName;

    public void Set(Fleet.FleetDetails squad, FleetSquadModule parentPanel)
    {
        _parentPanel = parentPanel;
        _squadID = squad.fleetID;
        _squadName = squad.fleetName.ToUpper();

        squadTitle.text = squad.fleetName.ToUpper();
        memberNum.text = squad.size.ToString();
        maxMembers.text = "/ " + squad.maxSize.ToString();

        // Fullness uses >=, so a squad of size 10 with maxSize 10 shows as full even when its
        // state is open.
        SetButtonState(squad.enrollmentState, squad.size >= squad.maxSize);
    }


    /// <summary>
    /// Order matters: a full squad overrides any enrollment state, then RESTRICTED and CLOSED are
    /// checked, and any other state string, null included, is treated as open. The RESTRICTED and
    /// open cases attach the join listener only when the viewer is not in a squadron; the full and
    /// closed cases never attach it.
    /// </summary>
    void SetButtonState(string enrollmentState, bool isFull)
    {
        // ColorBlock is a struct, so this is a copy; the colour changes take effect only when it
        // is assigned back at the end.
        ColorBlock newColors = joinBtn.colors;

        bool isInGuild = Account.Instance.InSquadron();

        if (isFull == true)
        {
            // Guild is full, candidate can only view
            joinBtn.interactable = false;
            joinBtnLabel.text = LanguageManager.Get("SquadFull");
            newColors.highlightedColor = UIConfig.UIColor.BlueHighlight;
            newColors.normalColor = UIConfig.UIColor.Blue;
        }
        else if (enrollmentState == "RESTRICTED")
        {
            // Guild is restricted to apply
            joinBtnLabel.text = LanguageManager.Get("SquadApply");
            newColors.highlightedColor = UIConfig.UIColor.BlueHighlight;
            newColors.normalColor = UIConfig.UIColor.Blue;

            // Candidate is already in a guild, candidate can only view
            if (isInGuild == true)
            {
                joinBtn.interactable = false;
            }
            else
            {
                // Candidate can apply to join guild, guild status is restricted
                joinBtn.interactable = true;
                joinBtn.onClick.AddListener(ConfirmJoinSquadron);
            }
        }
        else if (enrollmentState == "CLOSED")
        {
            // Guild is closed, candidate can only view
            joinBtn.interactable = false;
            joinBtnLabel.text = LanguageManager.Get("SquadClosed");
            newColors.highlightedColor = UIConfig.UIColor.BlueHighlight;
            newColors.normalColor = UIConfig.UIColor.Blue;
        }
        else
        {
            // Guild is OPEN and not FULL
            joinBtnLabel.text = LanguageManager.Get("SquadJoin");
            newColors.highlightedColor = UIConfig.UIColor.OrangeHighlight;
            newColors.normalColor = UIConfig.UIColor.Orange;

            // Candidate is already in a guild, candidate can only view
            if (isInGuild == true)
            {
                joinBtn.interactable = false;
            }
            else
            {
                // Candidate is eligible join, guild status is open
                joinBtn.interactable = true;
                joinBtn.onClick.AddListener(ConfirmJoinSquadron);
            }
        }

        joinBtn.colors = newColors;
    }

    /// <summary>
    /// Formats the localized template with the upper-cased squad name. The same confirmation serves
    /// both the apply and the join labels.
    /// </summary>
    void ConfirmJoinSquadron()
    {
        string squadKickConfirm = LanguageManager.instance.GetValue("SquadJoinConfirmMsg");
        string confirmation = string.Format(squadKickConfirm, _squadName);

        ConfirmationPopupPanel.Build()
           .TTitle("SquadJoinConfirm")
           .Message(confirmation)
           .UseBigConfirm(false)
           .OnConfirm(() =>
            {
                OnConfirmJoined();
            })
           .Show();
    }

    void OnConfirmJoined()
    {
        // Nothing is sent unless the viewer has a positive fleet id.
        long fleetID = Account.Instance.GetFleetId();
        if (fleetID > 0)
        {
            UIMgr.Instance.IsUILocked = true;
            FleetMessages.JoinSquad(_squadID, fleetID, 
                (NetMsg.Response response) =>
            {
                UIMgr.Instance.IsUILocked = false;
                _parentPanel.UpdateHub();
            },
            (NetMsg.Response error) =>
            {
                UIMgr.Instance.IsUILocked = false;
                Fleet.FleetError fleetError = new Fleet.FleetError();
                var json = Json.Deserialize(error.rawRequest.text) as System.Collections.Generic.IDictionary<string, object>;
                JsonSerializable.Deserialize(fleetError, json, JsonSerializable.ListMode.kMerge);

                // Codes 206 and 220 each show their own localized popup; any other error code only
                // unlocks the UI.
                if (fleetError.code == 206)
                {
                    ConfirmationPopupPanel.Build()
                    .UseBigConfirm(true)
                    .TTitle("SquadRequestSubmitted")
                    .TMessage("SquadApplication")
                    .ConfirmText(LanguageManager.Get("Understood"))
                    .Show();
                }
                else if (fleetError.code == 220)
                {
                    ConfirmationPopupPanel.Build()
                    .UseBigConfirm(true)
                    .TTitle("SquadRequest")
                    .TMessage("SquadRequestExceeded")
                    .ConfirmText(LanguageManager.Get("Understood"))
                    .Show();
                }
            }   //  onError
            );
        }
    }

}
