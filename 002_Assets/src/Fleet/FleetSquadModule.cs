/*
 * Lists the fleet's squadrons and runs the create-squadron popup. GetSquadrons fetches up to 50
 * squadrons and adds one row per squadron under squadModuleRoot. Setup first tears down all
 * listeners. It then either disables the create button for accounts already in a squadron or wires
 * the popup. In the popup the name must pass a server check via the enter button before creating
 * is allowed, and any edit to the name disables creating again. The arrows cycle the enrollment
 * type, and a successful create hides the popup and asks the hub panel to recheck fleet status.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FleetSquadModule : MonoBehaviour
{

	public Button createBtn;
	public FleetHubSquadronListPrefab squadListItem;
	public RectTransform squadModuleRoot;
	public FleetHubPanel fleetHubPanel;

	[Header ("Create Squadron Popup")]
	public CanvasGroup squadCreatePopup;

	public Button cancelSquadCreationBtn;
	public Button createSquadBtn;
	public Button leftSquadEnrollBtn;
	public Button rightSquadEnrollBtn;
	public Button enterBtn;
	public TMPro.TextMeshProUGUI squadEnrollmentTxt;
	public TMPro.TextMeshProUGUI squadEnrollmentDescTxt;
	public Text squadCreateNameInput;
	public Text squadCreateNameInputPlaceholder;
	public InputField squadCreateNameInputComp;
	public TMPro.TextMeshProUGUI squadNameAvail;
	/// <summary>
	/// Enrollment type chosen in the popup; it starts as OPEN and is sent as its enum name when
	/// creating.
	/// </summary>
	SquadType _squadType = SquadType.OPEN;

	/// <summary>
	/// The arrow handlers step through these by numeric value, RESTRICTED 0, OPEN 1, CLOSED 2, so
	/// this order defines the cycle.
	/// </summary>
	enum SquadType
	{
		RESTRICTED,
		OPEN,
		CLOSED
	}

	public void GetSquadrons()
	{
		squadModuleRoot.ClearChildren();
		long fleetID = Account.Instance.GetFleetId();
		FleetMessages.GetSquads(fleetID, 0, 50, 
			response =>
			{

			Fleet.SearchSquadResponse fleetResponse = new Fleet.SearchSquadResponse();
			response.DeserializeInto(fleetResponse);
			// A null squads list simply leaves the list empty.
			if (fleetResponse.squads != null)
			{
				for (int i = 0; i < fleetResponse.squads.Count; i++)
				{

					Fleet.FleetDetails details = fleetResponse.squads[i];

					FleetHubSquadronListPrefab gridItem = Instantiate(squadListItem);
					gridItem.Set(details, this);
					gridItem.transform.SetParent(squadModuleRoot);
					gridItem.transform.Reset();
				}

			}
			},
			ErrorPanel.DoStandardErrorUnlockUI
		);
	}

	public void Setup()
	{
		// Clearing first keeps repeated Setup calls from stacking duplicate handlers.
		Teardown();
		if (Account.Instance.InSquadron())
		{
			createBtn.interactable = false;
		}
		else
		{
			createBtn.onClick.AddListener(() => squadCreatePopup.gameObject.SetActive(true));
			cancelSquadCreationBtn.onClick.AddListener(() => squadCreatePopup.gameObject.SetActive(false));
			createSquadBtn.onClick.AddListener(CreateSquad);
			// Create stays off until CheckSquadName succeeds for the current text.
			createSquadBtn.interactable = false;
			enterBtn.onClick.AddListener(CheckSquadName);
			squadCreateNameInputComp.onValueChanged.AddListener(InvalidateSquadName); 
			squadNameAvail.text = string.Empty;
			leftSquadEnrollBtn.onClick.AddListener(SquadOptionsLeft);
			rightSquadEnrollBtn.onClick.AddListener(SquadOptionsRight);
			SetSquadOptions();

			squadCreateNameInputPlaceholder.text = LanguageManager.Get("EnterText");
			createBtn.interactable = true;
		}
	}

	public void Teardown()
	{
		createBtn.onClick.RemoveAllListeners();
		cancelSquadCreationBtn.onClick.RemoveAllListeners();
		createSquadBtn.onClick.RemoveAllListeners();
		enterBtn.onClick.RemoveAllListeners();
		squadCreateNameInputComp.onValueChanged.RemoveAllListeners();
		leftSquadEnrollBtn.onClick.RemoveAllListeners();
		rightSquadEnrollBtn.onClick.RemoveAllListeners();
	}

	private void SetSquadOptions()
	{
		switch (_squadType)
		{
			case SquadType.RESTRICTED:
				squadEnrollmentTxt.text = LanguageManager.Get("squadOptionsInfoRestricted");
				squadEnrollmentDescTxt.text = LanguageManager.Get("squadOptionsDescRestricted");
				break;
			case SquadType.CLOSED:
				squadEnrollmentTxt.text = LanguageManager.Get("squadOptionsInfoClosed");
				squadEnrollmentDescTxt.text = LanguageManager.Get("squadOptionsDescClosed");
				break;
			case SquadType.OPEN:
				squadEnrollmentTxt.text = LanguageManager.Get("squadOptionsInfoOpen");
				squadEnrollmentDescTxt.text = LanguageManager.Get("squadOptionsDescOpen");
				break;
		}
	}

	void SquadOptionsLeft()
	{
		// Left from RESTRICTED (0) wraps to CLOSED; from OPEN (1) it steps down to RESTRICTED.
		if (_squadType == 0)
		{
			_squadType = SquadType.CLOSED;
		}
		else
		{
			_squadType--;
		}
		SetSquadOptions();
	}

	void SquadOptionsRight()
	{
		// Right from CLOSED wraps to RESTRICTED; from OPEN (1) it steps to CLOSED (2).
		if (_squadType == SquadType.CLOSED)
		{
			_squadType = SquadType.RESTRICTED;
		}
		else
		{
			_squadType++;
		}
		SetSquadOptions();
	}

	/// <summary>
	/// Any text change discards the earlier availability result, forcing a new check before
	/// creating.
	/// </summary>
	void InvalidateSquadName(string ignore)
	{
		squadNameAvail.text = string.Empty;
		createSquadBtn.interactable = false;
	}

	void CheckSquadName()
	{
		// The UI stays locked until one of the two callbacks runs, and both of them unlock it.
		UIMgr.Instance.IsUILocked = true;
		FleetMessages.CheckName(squadCreateNameInput.text, (a) =>
		{
			//Success
			UIMgr.Instance.IsUILocked = false;
			createSquadBtn.interactable = true;
			squadNameAvail.text = LanguageManager.Get("SquadNameAvailable");
			squadNameAvail.color = Color.green;
		}, (a) =>
		{
			//Failure
			UIMgr.Instance.IsUILocked = false;
			createSquadBtn.interactable = false;
			squadNameAvail.text = LanguageManager.Get("SquadNameNotAvailable");
			squadNameAvail.color = Color.red;
		}
		);

	}

	void CreateSquad()
	{
		UIMgr.Instance.IsUILocked = true;
		// The name is upper-cased before sending, and the enrollment type is sent as its enum
		// name, e.g. "OPEN".
		FleetMessages.CreateSquad(Account.Instance.GetFleetId(), squadCreateNameInput.text.ToUpper(), string.Empty,
			"badge1", _squadType.ToString(),
			response =>
			{
				UIMgr.Instance.IsUILocked = false;
				squadCreatePopup.gameObject.SetActive(false);
				UpdateHub();
			},
			ErrorPanel.DoStandardErrorUnlockUI
		);
	}

	public void UpdateHub()
	{
		fleetHubPanel.CheckFleetStatus();
	}
}
