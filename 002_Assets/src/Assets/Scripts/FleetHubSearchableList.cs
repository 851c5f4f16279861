/*
 * Drives one list panel in two modes, set by SetJoinState and SetInviteState, which each call
 * Cleanup before adding listeners. Join mode lists fleets with room, or fleets rebuilt from
 * invitation mail, and invite mode lists players. Each list call goes through BeginList, which
 * bumps a request counter. Each response handler returns early unless its captured counter still
 * matches, so only the newest request fills listRoot.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// the fleet hub's list: fleets to join (suggested or inviting) before joining one, players to invite after
public class FleetHubSearchableList : MonoBehaviour
{
	private const int PerPage = 40;
	private const string FleetInviteCategory = "SOCIAL.FLEET.INVITE";

	private enum Mode
	{
		Join,
		Invite
	}

	public Button showSearchGrpBtn;
	public GameObject searchGrp;
	public Toggle suggestedTab;
	public Toggle invitesTab;
	public RectTransform listRoot;
	public FleetHubListBoxPrefab fleetListBoxPrefab;
	public FleetHubListPlayerPrefab playerListPrefab;
	public GameObject emptyGrp;
	public TextMeshProUGUI titleTxt;

	private Mode _mode = Mode.Join;
	/// <summary>
	/// Example: a fleet search takes 5 and a tab switch then takes 6, so the search reply sees 5 !=
	/// 6 and is dropped.
	/// </summary>
	private int _request;

	private FleetHubPanel HubPanel
	{
		get
		{
			FleetHubPanel panel = GetComponentInParent<FleetHubPanel>();
			// Prefers a FleetHubPanel among this object's parents and falls back to one found
			// through UIMgr.
			return panel != null ? panel : UIMgr.Instance.FindPanel<FleetHubPanel>();
		}
	}

	public void SetJoinState()
	{
		Cleanup();
		_mode = Mode.Join;
		titleTxt.text = LanguageManager.Get("FleetSearchFleetName");
		suggestedTab.gameObject.SetActive(true);
		invitesTab.gameObject.SetActive(true);
		// Toggles also fire with false when turned off, so only the tab being turned on loads its
		// list.
		suggestedTab.onValueChanged.AddListener(isOn =>
		{
			if (isOn)
			{
				ListFleets(string.Empty);
			}
		});
		invitesTab.onValueChanged.AddListener(isOn =>
		{
			if (isOn)
			{
				ViewFleetsThatInvitedMe();
			}
		});
		showSearchGrpBtn.onClick.AddListener(ToggleSearch);
	}

	public void SetInviteState()
	{
		Cleanup();
		_mode = Mode.Invite;
		// Invite mode activates this object and loads players at once; join mode loads nothing
		// until a tab turns on.
		gameObject.SetActive(true);
		titleTxt.text = LanguageManager.Get("FleetSearchPlayerName");
		suggestedTab.gameObject.SetActive(false);
		invitesTab.gameObject.SetActive(false);
		showSearchGrpBtn.onClick.AddListener(ToggleSearch);
		ListPlayers(string.Empty);
	}

	public void DoSearch(string term)
	{
		if (_mode == Mode.Invite)
		{
			ListPlayers(term);
		}
		else
		{
			ListFleets(term);
		}
	}

	public void ListFleets(string term)
	{
		int request = BeginList();
		FleetMessages.SearchFleet(0, PerPage, term, "OPEN,RESTRICTED", response =>
		{
			if (request != _request)
			{
				return;
			}
			Fleet.SearchFleetResponse result = new Fleet.SearchFleetResponse();
			response.DeserializeInto(result);
			List<Fleet.FleetDetails> fleets = new List<Fleet.FleetDetails>();
			for (int i = 0; i < result.fleets.Count; i++)
			{
				// Full fleets are left out: size 20 of maxSize 20 is dropped, while 19 of 20 is
				// kept.
				if (result.fleets[i].size < result.fleets[i].maxSize)
				{
					fleets.Add(result.fleets[i]);
				}
			}
			ShowFleets(fleets);
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}

	public void ViewFleetsThatInvitedMe()
	{
		int request = BeginList();
		MailboxMessages.ListWithBody("received", FleetInviteCategory, 0, PerPage, response =>
		{
			if (request != _request)
			{
				return;
			}
			Mailbox.ListBodyResponse result = new Mailbox.ListBodyResponse();
			response.DeserializeInto(result);
			List<Fleet.FleetDetails> fleets = new List<Fleet.FleetDetails>();
			for (int i = 0; i < result.msgs.Count; i++)
			{
				// an invitation carries the inviting fleet's details; accepting it accepts the message
				IDictionary<string, object> details = result.msgs[i].rewardDetails as IDictionary<string, object>;
				// Messages whose reward details are not a dictionary are skipped.
				if (details == null)
				{
					continue;
				}
				Fleet.FleetDetails fleet = new Fleet.FleetDetails();
				JsonSerializable.Deserialize(fleet, details);
				// inviteGiftId is set after Deserialize, so the fleet details cannot overwrite the
				// message id.
				fleet.inviteGiftId = result.msgs[i].msgId;
				fleets.Add(fleet);
			}
			ShowFleets(fleets);
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}

	public void Cleanup()
	{
		// Bumping the counter here also voids replies still in flight, so none of them fill the
		// list after a mode change.
		_request++;
		// Listeners are removed before a state method adds them again, so switching modes does not
		// double the handlers.
		showSearchGrpBtn.onClick.RemoveAllListeners();
		suggestedTab.onValueChanged.RemoveAllListeners();
		invitesTab.onValueChanged.RemoveAllListeners();
		searchGrp.SetActive(false);
		emptyGrp.SetActive(false);
		listRoot.ClearChildren();
	}

	private void ToggleSearch()
	{
		searchGrp.SetActive(!searchGrp.activeSelf);
	}

	private int BeginList()
	{
		_request++;
		listRoot.ClearChildren();
		emptyGrp.SetActive(false);
		return _request;
	}

	private void ListPlayers(string name)
	{
		int request = BeginList();
		FleetMessages.SearchPlayers(name, 0, PerPage, response =>
		{
			if (request != _request)
			{
				return;
			}
			Leaderboard.LeaderboardResponse result = new Leaderboard.LeaderboardResponse();
			response.DeserializeInto(result);
			emptyGrp.SetActive(result.entries.Count == 0);
			for (int i = 0; i < result.entries.Count; i++)
			{
				FleetHubListPlayerPrefab item = Instantiate(playerListPrefab);
				item.SetData(result.entries[i]);
				item.transform.SetParent(listRoot);
				item.transform.Reset();
			}
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}

	private void ShowFleets(List<Fleet.FleetDetails> fleets)
	{
		// Uses the count after filtering, so a search that returns only full fleets still shows
		// the empty group.
		emptyGrp.SetActive(fleets.Count == 0);
		// The hub panel is looked up once and handed to every fleet entry.
		FleetHubPanel panel = HubPanel;
		for (int i = 0; i < fleets.Count; i++)
		{
			FleetHubListBoxPrefab item = Instantiate(fleetListBoxPrefab);
			item.Set(fleets[i], panel);
			item.transform.SetParent(listRoot);
			item.transform.Reset();
		}
	}
}
