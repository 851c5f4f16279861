/*
 * Builds the fleet member list. GetMembers requests up to 50 members of the account's fleet and
 * creates one row per member under fleetModuleRoot. It also shows the member count and fills the
 * admiral name and avatar from any member ranked "LEADER". Rows call back into MemberSelected,
 * which collapses and deselects every other row. SetListeners shows and wires the secondary invite
 * button only for fleet leaders or officers, and Cleanup strips its listeners again.
 */
using UnityEngine;
using UnityEngine.UI;

public class FleetMemberModule : MonoBehaviour
{

	public TMPro.TextMeshProUGUI memberNumTxt;
	public TMPro.TextMeshProUGUI admiralNameTxt;
	public CrewAvatarDisplay admiralImage;
	public Button detailsBtn;
	public Button inviteBtnSecondary;
	public FleetHubListMembersPrefab fleetMemberPrefab;
	public FleetHubSearchableList fleetHubSearchableList;
	public RectTransform fleetModuleRoot;

	public void GetMembers()
	{
		// Old rows are removed first so that repeated calls don't stack duplicate rows.
		fleetModuleRoot.ClearChildren();

		FleetMessages.GetFleetMembersWithRank(Account.Instance.fleetInfo.fleetID, 0, 50,
			response =>
			{
				Fleet.GetFleetMembersResponse fleetResponse = new Fleet.GetFleetMembersResponse();
				response.DeserializeInto(fleetResponse);

				// Leader or officer rights are computed once and passed to every row.
				bool leaderPermission = (Account.Instance.IsFleetLeader() || Account.Instance.IsFleetOfficer());

				memberNumTxt.text = fleetResponse.fleet.members.Count.ToString();

				for (int i = 0; i < fleetResponse.fleet.members.Count; i++)
				{

					Fleet.FleetMember details = fleetResponse.fleet.members[i];

					FleetHubListMembersPrefab gridItem = Instantiate(fleetMemberPrefab);
					gridItem.Set(details, leaderPermission, this, null);
					gridItem.transform.SetParent(fleetModuleRoot);
					gridItem.transform.Reset();

					//Set leader
					if (details.rank == "LEADER")
					{
						admiralNameTxt.text = details.displayName;
						admiralImage.SetFromFleetMember(details);
					}

					//Select first element
					if (i == 0)
					{
						gridItem.SelectMember();
					}
					else
					{
						gridItem.DeselectMember();
					}
				}

			},
			ErrorPanel.DoStandardErrorUnlockUI
		);
	}

	public void MemberSelected(long memberDBID)
	{
		// Compares each row against the chosen id: the matching row is left as it is, and every
		// other row is collapsed and deselected.
		FleetHubListMembersPrefab[] modules = fleetModuleRoot.GetComponentsInChildren<FleetHubListMembersPrefab>();
		for (int i = 0; i < modules.Length; i++)
		{
			FleetHubListMembersPrefab module = modules[i];
			if (module.MemberDBID() != memberDBID)
			{
				module.CollapseMember();
				module.DeselectMember();
			}
		}
	}

	public void SetListeners()
	{
		Fleet.FleetInfo fleetInfo = Account.Instance.fleetInfo;

		if (fleetInfo.IsLeader() || fleetInfo.IsOfficer())
		{
			inviteBtnSecondary.gameObject.SetActive(true);
			// Each call adds one more listener, so Cleanup has to clear them before a repeat call,
			// or SetInviteState will fire twice per click.
			inviteBtnSecondary.onClick.AddListener(fleetHubSearchableList.SetInviteState);
		}
		else
		{
			inviteBtnSecondary.gameObject.SetActive(false);
		}
	}

	public void Cleanup()
	{
		inviteBtnSecondary.onClick.RemoveAllListeners();
	}
}
