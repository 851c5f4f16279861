/*
 * Shows a portrait and level for a fleet member or a leaderboard entry. Clicking can ask the
 * server for another player's public profile and open it in PlayerInspectorPanel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CrewAvatarDisplay : MonoBehaviour
{
	public WebSprite portrait;
	public Button button;
	public TextMeshProUGUI levelTxt;
	public TextMeshProUGUI crewName;

	private CrewAvatar _crewAvatar;

	public CrewAvatar crewAvatar
	{
		get { return _crewAvatar; }
		set
		{
			_crewAvatar = value;
			portrait.ImageRef = value != null ? value.portrait : null;
		}
	}

	public void SetFromFleetMember(Fleet.FleetMember member)
	{
		crewAvatar = member.crewAvatar;
		SetLevel(member.level);
	}

	public void SetFromLeaderboard(Leaderboard.LeaderboardEntry entry)
	{
		// Leaderboard entries carry only an image, so any earlier avatar is cleared.
		_crewAvatar = null;
		portrait.ImageRef = entry.image;
		SetLevel(entry.level);
		AddInspectButton(entry.playerId);
	}

	public void AddInspectButton(int playerId)
	{
		// Old listeners are removed first so a reused display never inspects two players. Invalid
		// ids and the player's own id get no handler.
		button.onClick.RemoveAllListeners();
		if (playerId <= 0 || playerId == Account.Instance.id)
		{
			return;
		}
		button.onClick.AddListener(() => Inspect(playerId));
	}

	private void SetLevel(int level)
	{
		if (levelTxt != null)
		{
			levelTxt.text = level.ToString();
		}
	}

	private static void Inspect(int playerId)
	{
		UIMgr.Instance.IsUILocked = true;
		LoginMessages.PlayerInspect(playerId, response =>
		{
			// The UI lock set before the request is lifted here on success; the error path uses
			// the standard unlocking handler.
			UIMgr.Instance.IsUILocked = false;
			PlayerPublic player = new PlayerPublic();
			response.DeserializeInto("player", player);
			PlayerInspectorPanel.Open(player);
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}
}
