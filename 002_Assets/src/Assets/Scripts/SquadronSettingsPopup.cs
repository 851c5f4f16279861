/*
 * Shows the current squadron's name and enrollment type, and lets a member leave it or a leader
 * disband it or change its enrollment. Show reads Account.Instance.squadInfo and wires listeners
 * for the player's role; it starts with Hide so listeners never pile up, and Hide removes them
 * all. Leaving and disbanding go through a confirmation popup first, and each server request locks
 * the UI until it is answered. After a leave or disband the fleet hub data is reset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SquadronSettingsPopup : MonoBehaviour
{
	public TextMeshProUGUI squadNameTxt;
	public Button closeBtn;
	public Button leaveButton;
	public TextMeshProUGUI leaveButtonTxt;
	public Button enrollmentLeftBtn;
	public Button enrollmentRightBtn;
	public TextMeshProUGUI enrollmentTxt;
	public TextMeshProUGUI enrollmentDescTxt;
	public Button changeEnrollmentBtn;

	/// <summary>
	/// Type the server last confirmed; _squadType is the one shown, and the change button is
	/// enabled only while the two differ.
	/// </summary>
	private Fleet.FleetType _actualSquadType = Fleet.FleetType.OPEN;
	private Fleet.FleetType _squadType = Fleet.FleetType.OPEN;

	public void Show()
	{
		Hide();
		gameObject.SetActive(true);

		Fleet.FleetInfo squad = Account.Instance.squadInfo;
		squadNameTxt.text = squad.fleetName;
		// An empty or missing enrollment state is treated as OPEN.
		_actualSquadType = string.IsNullOrEmpty(squad.enrollmentState) ? Fleet.FleetType.OPEN : squad.EntrollmentState();
		_squadType = _actualSquadType;
		ShowEnrollment();

		bool isLeader = Account.Instance.IsSquadLeader();
		// Non-leaders see the arrows disabled and get no listeners on them, so their shown type
		// never moves away from the actual one.
		enrollmentLeftBtn.interactable = isLeader;
		enrollmentRightBtn.interactable = isLeader;
		changeEnrollmentBtn.gameObject.SetActive(isLeader);
		if (isLeader)
		{
			leaveButtonTxt.text = LanguageManager.Get("FleetV2Disband");
			leaveButton.onClick.AddListener(ConfirmDisbandSquad);
			enrollmentLeftBtn.onClick.AddListener(() => StepEnrollment(-1));
			enrollmentRightBtn.onClick.AddListener(() => StepEnrollment(1));
			changeEnrollmentBtn.onClick.AddListener(ChangeEnrollment);
		}
		else
		{
			leaveButtonTxt.text = LanguageManager.Get("FleetV2Leave");
			leaveButton.onClick.AddListener(ConfirmLeaveSquad);
		}
		closeBtn.onClick.AddListener(Hide);
	}

	public void Hide()
	{
		leaveButton.onClick.RemoveAllListeners();
		enrollmentLeftBtn.onClick.RemoveAllListeners();
		enrollmentRightBtn.onClick.RemoveAllListeners();
		changeEnrollmentBtn.onClick.RemoveAllListeners();
		closeBtn.onClick.RemoveAllListeners();
		gameObject.SetActive(false);
	}

	private void StepEnrollment(int step)
	{
		_squadType = SquadronCreatePopup.Step(_squadType, step);
		ShowEnrollment();
	}

	private void ShowEnrollment()
	{
		SquadronCreatePopup.ShowEnrollment(_squadType, enrollmentTxt, enrollmentDescTxt);
		changeEnrollmentBtn.interactable = _squadType != _actualSquadType;
	}

	private void ChangeEnrollment()
	{
		UIMgr.Instance.IsUILocked = true;
		string state = Fleet.BasicFleetInfo.EntrollmentIntToString((int)_squadType);
		FleetMessages.ChangeEnrollmentState(Account.Instance.GetSquadId(), state, response =>
		{
			UIMgr.Instance.IsUILocked = false;
			// On success the shown type becomes the actual one, and the cached squad info is
			// updated, so the next Show starts from it.
			_actualSquadType = _squadType;
			Account.Instance.squadInfo.enrollmentState = state;
			changeEnrollmentBtn.interactable = false;
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}

	private void ConfirmLeaveSquad()
	{
		ConfirmationPopupPanel.Build()
			.TTitle("SquadLeave")
			.TMessage("SquadLeaveMsg")
			.UseBigConfirm(false)
			.OnConfirm(LeaveSquad)
			.Show();
	}

	private void ConfirmDisbandSquad()
	{
		ConfirmationPopupPanel.Build()
			.TTitle("SquadDisbandConfirm")
			.TMessage("SquadDisbandConfirmMsg")
			.UseBigConfirm(false)
			.OnConfirm(DisbandSquad)
			.Show();
	}

	private void LeaveSquad()
	{
		long squadId = Account.Instance.GetSquadId();
		// With no squad id the request is skipped and the UI stays unlocked.
		if (squadId <= 0)
		{
			return;
		}
		UIMgr.Instance.IsUILocked = true;
		FleetMessages.KickOrLeave(squadId, Account.Instance.dbid, response => AfterSquadChange(), ErrorPanel.DoStandardErrorUnlockUI);
	}

	private void DisbandSquad()
	{
		long squadId = Account.Instance.GetSquadId();
		if (squadId <= 0)
		{
			return;
		}
		UIMgr.Instance.IsUILocked = true;
		FleetMessages.DisbandFleet(squadId, response => AfterSquadChange(), ErrorPanel.DoStandardErrorUnlockUI);
	}

	private void AfterSquadChange()
	{
		UIMgr.Instance.IsUILocked = false;
		Hide();
		UIMgr.Instance.FindPanel<FleetHubPanel>().ResetFleetData();
	}
}
