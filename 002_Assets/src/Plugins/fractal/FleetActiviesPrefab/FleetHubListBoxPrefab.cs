/*
 * Shows one fleet in the fleet hub list: name, size, emblem, rank, level requirement, pitch,
 * admiral and starbase level, plus a join button. The button opens a confirmation that either
 * accepts an invitation gift or sends a join request. The UI stays locked while that request runs.
 * It is unlocked after the fleet refresh on success, or after the error handling on failure.
 * Success also asks the parent hub panel to recheck fleet status.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FleetHubListBoxPrefab : MonoBehaviour
{
	public Button fleetJoinButton;
	public TextMeshProUGUI fleetJoinText;
	public TextMeshProUGUI fleetNameTxt;
	public TextMeshProUGUI fleetMembersCountTxt;
	public WebSprite fleetEmblem;
	public TextMeshProUGUI fleetRank;
	public GameObject fleetRankUp;
	public GameObject fleetRankDown;
	public TextMeshProUGUI fleetMinumumLevel;
    public TextMeshProUGUI fleetPitchText;
	public CrewAvatarDisplay admiral;
	public TextMeshProUGUI starBaseLevel;
	public GameObject starbaseGroup;
	private FleetHubPanel _parentPanel;
	public void Set(Fleet.FleetDetails fleet, FleetHubPanel parentPanel)
	{
		// Rank change markers are hidden on every Set, and nothing here turns them on.
		fleetRankUp.SetActive(false);
		fleetRankDown.SetActive(false);
		if(fleetNameTxt != null)
		{
			fleetNameTxt.text = fleet.fleetName.ToUpper();
		}
		if(fleetMembersCountTxt != null)
		{
			fleetMembersCountTxt.text = fleet.size.ToString() + "/" + fleet.maxSize.ToString();
		}
		// A nonzero inviteGiftId counts as an invitation; here it only affects the button's label
		// and colors.
		SetButtonState(fleet.enrollmentState, fleet.inviteGiftId != 0 ? true : false);
		fleetJoinButton.onClick.AddListener(() => 
		{
			JoinFleet(fleet);
		});
		_parentPanel = parentPanel;
		fleetEmblem.ImageRef = fleet.GetIconRef();
		fleetRank.text = fleet.GetRankString();
		fleetMinumumLevel.text = fleet.MinLevelString();
		fleetPitchText.text = fleet.desc;
		admiral.levelTxt.text = fleet.leader.level.ToString();
		admiral.SetFromLeaderboard(fleet.leader);
		// When starbases are off, only the group is hidden; the level text is still written.
		if(!Account.Instance.environment.starbaseEnabled)
		{
			starbaseGroup.SetActive(false);
		}
		starBaseLevel.text = "Lv. " + fleet.starbaseLevel;
	}
	
	private void JoinFleet(Fleet.FleetDetails fleet)
	{
		var text = LanguageManager.instance.GetValue("FleetJoinMsg");
		var compiledMsg = string.Format(text, fleet.fleetName);
		ConfirmationPopupPanel.Builder confirmPanel =
            ConfirmationPopupPanel.Build()
                .TTitle("FleetJoinTitle")
                .Message(compiledMsg)
                .UseBigConfirm(false);
        // Invitations are accepted through the mailbox by gift id, and other fleets are joined by
        // fleet id.
        if (fleet.IsInvitation())
        {
	        confirmPanel.OnConfirm(() => OnConfirmAcceptInvite(fleet.inviteGiftId));
        }
        else
        {
	        confirmPanel.OnConfirm(() => OnConfirmJoined(fleet.fleetID));
        }
        confirmPanel.Show();
	}

	private void SetButtonState(string enrollmentState, bool invited)
	{
		ColorBlock colors = fleetJoinButton.colors;
		// A restricted fleet without an invite shows Apply in blue; open fleets, and any fleet
		// with an invite, show Join in orange.
		if (enrollmentState == "RESTRICTED" && !invited)
		{
			fleetJoinText.text = LanguageManager.Get("FleetApply");
			colors.highlightedColor = UIConfig.UIColor.BlueHighlight;
			colors.normalColor = UIConfig.UIColor.Blue;
		}
		else
		{
			fleetJoinText.text = LanguageManager.Get("FleetJoin");
			colors.highlightedColor = UIConfig.UIColor.OrangeHighlight;
			colors.normalColor = UIConfig.UIColor.Orange;
		}
		fleetJoinButton.colors = colors;
	}
	
	private void OnConfirmAcceptInvite(long giftId)
	{
		UIMgr.Instance.IsUILocked = true;
		MailboxMessages.Accept(giftId,
			new NetMsg.CallbackDelegate(HandleFleetJoinResponse), new NetMsg.CallbackDelegate(HandleFleetJoinResponseError));
	}
	private void OnConfirmJoined(long fleetID)
	{
		UIMgr.Instance.IsUILocked = true;
		FleetMessages.JoinFleet(fleetID, new NetMsg.CallbackDelegate(HandleFleetJoinResponse),  new NetMsg.CallbackDelegate(HandleFleetJoinResponseError));
	}
	
	public void HandleFleetJoinResponse(NetMsg.Response response)
	{
		// The UI stays locked until the fleet refresh returns, so the panel's status check sees
		// the updated fleet.
		FleetMessages.RefreshFleet(r =>
		{
			_parentPanel.CheckFleetStatus();
			UIMgr.Instance.IsUILocked = false;
		});
		AppsFlyerDelegate.TrackFleetJoined();
	}

	public void HandleFleetJoinResponseError(NetMsg.Response error)
	{
		Fleet.FleetError fleetResponse = new Fleet.FleetError();
		// The error body is parsed from the raw request text as JSON and merged into a fresh
		// FleetError so its code can be read.
		IDictionary<string, object> asDictionary = MiniJSON.Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;
		JsonSerializable.Deserialize(fleetResponse, asDictionary, JsonSerializable.ListMode.kMerge);
		// Codes 206 and 220 each open a localized popup (FleetRequestSubmitted and
		// FleetRequestExceeded); any other code is only logged.
		if (fleetResponse.code == 206)
		{
			ConfirmationPopupPanel.Build()
				.UseBigConfirm(true)
				.TTitle("FleetRequest")
				.TMessage("FleetRequestSubmitted")
				.ConfirmText(LanguageManager.Get("Understood"))
				.Show();
		}
		else if (fleetResponse.code == 220)
		{
			ConfirmationPopupPanel.Build()
				.UseBigConfirm(true)
				.TTitle("FleetRequest")
				.TMessage("FleetRequestExceeded")
				.ConfirmText(LanguageManager.Get("Understood"))
				.Show();
		}
		else
		{
			Debug.LogError(string.Format("Unexpected ERROR joining a fleet: {0}", fleetResponse.code));
		}
		// The UI is unlocked on every error path, including unexpected codes.
		UIMgr.Instance.IsUILocked = false;
	}

}
