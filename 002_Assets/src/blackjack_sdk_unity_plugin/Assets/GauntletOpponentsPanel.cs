/*
 * Shows the active gauntlet's two contest skills, the player's rank and a fixed set of opponent
 * slots, and lets the player pay to refresh the opponent pool. OnEnter wires the buttons, hides
 * every opponent slot and calls Draw, which reads the active gauntlet from the account and fills
 * skills, rank, opponents and the refresh price. Refresh goes through a purchase popup, then locks
 * the UI and sends the refresh request; OnRefreshReturn unlocks and redraws. OnExit removes all
 * listeners that OnEnter added, so entering again does not stack duplicate handlers.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GauntletOpponentsPanel : UIPanel
{
	public Button btnClose;
	public Button btnBack;
	public BuyButton btnRefresh;
	public GauntletOpponentPrefab[] opponentList;
	public SkillDisplay primarySkill, secondarySkill;
	public GameObject myOpponents;
	public TopHudBar topHudBar;
	public TMPro.TextMeshProUGUI myRank;

	public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Fullscreen;

	protected override void OnEnter()
	{
		btnClose.onClick.AddListener(delegate () { Close(); });
		btnBack.onClick.AddListener(delegate () { BackToGauntlet(); });
		btnRefresh.button.onClick.AddListener(delegate () { Refresh(); });

		topHudBar.Open(true);
		base.OnEnter();

		for (int i = 0; i < opponentList.Length; i++)
		{
			// Slots start hidden so that ShowOpponents can reveal them one after another once Draw
			// has filled them.
			opponentList[i].gameObject.SetActive(false);
		}

		myOpponents.SetActive(true);

		Draw();
	}

	private void populateContestInfo()
	{
		Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();
		primarySkill.Set(gauntlet.contestData.primarySkill);
		secondarySkill.Set(gauntlet.contestData.secondarySkill);
		myRank.text = gauntlet.rank.ToString();
	}

	private void populateOpponentList()
	{
		GauntletOpponent[] list = Account.Instance.character.ActiveGauntlet().opponents;
		for (int i = 0; i < opponentList.Length; i++)
		{
			// A slot past the end of the server list, or every slot when the list is null, gets no
			// new data and keeps whatever it showed before.
			if (list != null && list.Length > i)
			{
				opponentList[i].SetData(list[i]);
			}
		}

		StartCoroutine(ShowOpponents());
	}

	private IEnumerator ShowOpponents()
	{
		for (int i = 0; i < opponentList.Length; i++)
		{
			opponentList[i].gameObject.SetActive(true);
			// The reveal is staggered: with five slots, the last one appears about 0.4 seconds
			// after the first.
			yield return new WaitForSeconds(0.1f);
		}
	}

	public void Draw()
	{
		Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();

		populateContestInfo();
		populateOpponentList();
		btnRefresh.Set("Refresh", gauntlet.refreshCost);
	}

	public void BackToGauntlet()
	{
		UIMgr.Instance.GotoPanel(typeof(GauntletPanel));
	}

	public void OnRefreshReturn(NetMsg.Response response)
	{
		// The lock set in Refresh is released here on success; on failure the standard error
		// handler passed with the request releases it.
		UIMgr.Instance.IsUILocked = false;
		Draw();
	}

	public void Refresh()
	{
		Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet();
		PurchasePopupPanel.Build()
			.Cost(gauntlet.refreshCost)
			.OnCompletion(delegate () {
				UIMgr.Instance.IsUILocked = true;
				GauntletMessages.RefreshOpponentPoolAndReviveCrew(Account.Instance.character.ActiveGauntlet().gauntletId, true, OnRefreshReturn, ErrorPanel.DoStandardErrorUnlockUI);
			})
			.Show();
	}

	protected override void OnExit()
	{
		base.OnExit();
		btnClose.onClick.RemoveAllListeners();
		btnBack.onClick.RemoveAllListeners();
		btnRefresh.button.onClick.RemoveAllListeners();
		topHudBar.Close();
	}
}
