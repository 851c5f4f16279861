/*
 * Fills one leaderboard row from an entry: rank, name, level and icon. The player's own row is
 * highlighted, other players' rows get an inspect button, and the row shows the first reward of
 * the tier its rank falls into within the given division.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pvp
{
	public class LeaderboardListItem : MonoBehaviour
	{
		public TextMeshProUGUI rankTxt;
		public TextMeshProUGUI nameTxt;
		public TextMeshProUGUI levelTxt;
		public WebSprite icon;
		public Image listImage;
		public Button inspectBtn;
		public ItemDisplay rewardItem;

		private LeaderboardEntry _entry;

		public void Set(LeaderboardEntry entry, int divisionId)
		{
			_entry = entry;
			// A rank of zero or below counts as unranked, and such a row also gets no reward.
			rankTxt.text = entry.rank > 0 ? entry.rank.ToString() : LanguageManager.Get("Unranked");
			nameTxt.text = entry.name;
			levelTxt.text = entry.level.ToString();
			icon.ImageRef = entry.icon;

			bool isSelf = entry.id == Account.Instance.character.id;
			listImage.color = isSelf ? UIConfig.UIColor.BlueHighlight : UIConfig.UIColor.BlueShadow;

			// Rows are reused, so earlier listeners are cleared before any new one is added. The
			// player's own row gets none.
			inspectBtn.onClick.RemoveAllListeners();
			if (!isSelf)
			{
				inspectBtn.onClick.AddListener(InspectPlayer);
			}

			SetReward(FindRewardTier(divisionId, entry.rank));
		}

		private static RewardTier FindRewardTier(int divisionId, int rank)
		{
			var divisions = Account.Instance.character.pvpDivisions;
			if (divisions == null || rank <= 0)
			{
				return null;
			}
			for (int i = 0; i < divisions.Count; i++)
			{
				Division division = divisions[i];
				if (division.id != divisionId)
				{
					continue;
				}
				RewardTier[] tiers = division.CurrentRewardTiers();
				if (tiers == null)
				{
					return null;
				}
				int size = division.SizeForRewardCalculation();
				for (int j = 0; j < tiers.Length; j++)
				{
					// Tiers are checked in order, and the first whose predicted cutoff reaches the
					// rank wins. With cutoffs of 2, 20 and 100, rank 15 gets the second tier and
					// rank 150 gets none.
					if (rank <= tiers[j].PredictedRank(size))
					{
						return tiers[j];
					}
				}
			}
			return null;
		}

		private void SetReward(RewardTier tier)
		{
			bool hasReward = tier != null && tier.rewards != null && tier.rewards.Length > 0;
			rewardItem.gameObject.SetActive(hasReward);
			if (hasReward)
			{
				rewardItem.Set(tier.rewards[0]);
			}
		}

		private void InspectPlayer()
		{
			UIMgr.Instance.IsUILocked = true;
			// The UI stays locked until the reply comes. Success unlocks it before opening the
			// inspector, and errors go to ErrorPanel.DoStandardErrorUnlockUI.
			LoginMessages.PlayerInspect(_entry.playerId, response =>
			{
				UIMgr.Instance.IsUILocked = false;
				PlayerPublic player = new PlayerPublic();
				response.DeserializeInto("player", player);
				PlayerInspectorPanel.Open(player);
			}, ErrorPanel.DoStandardErrorUnlockUI);
		}
	}
}
