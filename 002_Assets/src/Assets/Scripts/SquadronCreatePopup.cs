/*
 * Drives the popup for founding a squadron: the player types a name, has the server check it,
 * picks an enrollment type with the arrow buttons and sends the creation request. Show resets
 * every field and wires all listeners. Hide removes them and deactivates the object, and Show
 * begins with Hide so listeners are never added twice. The create button becomes interactable only
 * after a name check succeeds, and any edit of the name turns it off again. The settings popup
 * reuses Step and the static ShowEnrollment.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SquadronCreatePopup : MonoBehaviour
{
	/// <summary>
	/// Names shorter than this are refused locally, without asking the server.
	/// </summary>
	private const int MinNameLength = 3;

	public Button createSquadBtn;
	public Button closeBtn;
	public Button checkNameBtn;
	public InputField squadCreateNameInputComp;
	public TextMeshProUGUI squadNameAvail;
	public Button enrollmentLeftBtn;
	public Button enrollmentRightBtn;
	public TextMeshProUGUI enrollmentTxt;
	public TextMeshProUGUI enrollmentDescTxt;

	/// <summary>
	/// Chosen enrollment type; reset to OPEN on each Show and sent with the creation request.
	/// </summary>
	private Fleet.FleetType _squadType = Fleet.FleetType.OPEN;

	public void Show()
	{
		Hide();
		gameObject.SetActive(true);

		squadCreateNameInputComp.text = string.Empty;
		squadNameAvail.text = string.Empty;
		createSquadBtn.interactable = false;
		_squadType = Fleet.FleetType.OPEN;
		ShowEnrollment();

		squadCreateNameInputComp.onValueChanged.AddListener(InvalidateName);
		squadCreateNameInputComp.onEndEdit.AddListener(CheckName);
		checkNameBtn.onClick.AddListener(() => CheckName(squadCreateNameInputComp.text));
		createSquadBtn.onClick.AddListener(CreateSquad);
		closeBtn.onClick.AddListener(Hide);
		enrollmentLeftBtn.onClick.AddListener(() => StepEnrollment(-1));
		enrollmentRightBtn.onClick.AddListener(() => StepEnrollment(1));
	}

	public void Hide()
	{
		squadCreateNameInputComp.onValueChanged.RemoveAllListeners();
		squadCreateNameInputComp.onEndEdit.RemoveAllListeners();
		checkNameBtn.onClick.RemoveAllListeners();
		createSquadBtn.onClick.RemoveAllListeners();
		closeBtn.onClick.RemoveAllListeners();
		enrollmentLeftBtn.onClick.RemoveAllListeners();
		enrollmentRightBtn.onClick.RemoveAllListeners();
		gameObject.SetActive(false);
	}

	private void StepEnrollment(int step)
	{
		_squadType = Step(_squadType, step);
		ShowEnrollment();
	}

	private void ShowEnrollment()
	{
		ShowEnrollment(_squadType, enrollmentTxt, enrollmentDescTxt);
	}

	internal static Fleet.FleetType Step(Fleet.FleetType type, int step)
	{
		// The cast relies on the enum values running from 0 to count - 1, and adding count keeps
		// the sum non-negative for steps down to -count. With three values, stepping -1 from 0
		// gives (0 - 1 + 3) % 3 = 2, wrapping to the last value.
		int count = System.Enum.GetValues(typeof(Fleet.FleetType)).Length;
		return (Fleet.FleetType)(((int)type + step + count) % count);
	}

	internal static void ShowEnrollment(Fleet.FleetType type, TextMeshProUGUI enrollmentTxt, TextMeshProUGUI enrollmentDescTxt)
	{
		switch (type)
		{
		case Fleet.FleetType.RESTRICTED:
			enrollmentTxt.text = LanguageManager.Get("SquadOptionsInfoRestricted");
			enrollmentDescTxt.text = LanguageManager.Get("SquadOptionsDescRestricted");
			break;
		case Fleet.FleetType.CLOSED:
			enrollmentTxt.text = LanguageManager.Get("SquadOptionsInfoClosed");
			enrollmentDescTxt.text = LanguageManager.Get("SquadOptionsDescClosed");
			break;
		// Any type other than RESTRICTED and CLOSED shows the open texts.
		default:
			enrollmentTxt.text = LanguageManager.Get("SquadOptionsInfoOpen");
			enrollmentDescTxt.text = LanguageManager.Get("SquadOptionsDescOpen");
			break;
		}
	}

	private void InvalidateName(string ignore)
	{
		squadNameAvail.text = string.Empty;
		createSquadBtn.interactable = false;
	}

	private void CheckName(string name)
	{
		if (name.Length < MinNameLength)
		{
			createSquadBtn.interactable = false;
			squadNameAvail.text = string.Format(LanguageManager.instance.GetValue("SquadNameTooShort"), MinNameLength);
			squadNameAvail.color = Color.red;
			return;
		}
		// Both callbacks unlock the UI and set the create button: an available name turns it on,
		// an error turns it off.
		UIMgr.Instance.IsUILocked = true;
		FleetMessages.CheckName(name, response =>
		{
			UIMgr.Instance.IsUILocked = false;
			createSquadBtn.interactable = true;
			squadNameAvail.text = LanguageManager.Get("SquadNameAvailable");
			squadNameAvail.color = Color.green;
		}, error =>
		{
			UIMgr.Instance.IsUILocked = false;
			createSquadBtn.interactable = false;
			squadNameAvail.text = LanguageManager.Get("SquadNameNotAvailable");
			squadNameAvail.color = Color.red;
		});
	}

	private void CreateSquad()
	{
		long fleetId = Account.Instance.GetFleetId();
		if (fleetId <= 0)
		{
			return;
		}
		UIMgr.Instance.IsUILocked = true;
		FleetMessages.CreateSquad(fleetId, squadCreateNameInputComp.text.ToUpper(), string.Empty, "badge1", _squadType.ToString(), response =>
		{
			UIMgr.Instance.IsUILocked = false;
			Hide();
			UIMgr.Instance.FindPanel<FleetHubPanel>().ResetFleetData();
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}
}
