/*
 * Shows the result of the completed voyage. On entry it clears old content, fetches that voyage
 * and wires the primary button to claim rewards when hp remains, or to claim as failed when hp is
 * zero or below. Two requests follow: one fills the log list with narrative events, the other
 * fills the summary with loot, skill-check results and random flavor lines, and each reply clears
 * the UI lock. The secondary button switches between the log and summary views, rewiring itself on
 * each switch.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VirtualList;

public class VoyageSummaryPanel : UIPanel {
	
	[Header("Misc")]

	public GameObject successHeader;
	public GameObject failureHeader;

	public Button primaryBtn;
	public Button secondaryBtn;
	public Button shareBtn;

	public WebSprite bgSprite;

	[Header("Log Group")]

	public GameObject logGrp;
	public GameObject voyageItem;
	public VirtualVerticalList virtualList;

	[Header("Summary Group")]
	public GameObject summaryGrp;

	public RectTransform rewardRoot;
	public RewardScrollView rewardScrollView;

	public RectTransform summaryRoot;
	public VoyageSummaryItem voyageSummaryItem;

	/// <summary>
	/// Read on entry; its hp decides the primary action, the header and whether loot is shown.
	/// </summary>
	private Voyage lastVoyage;

	public override UIMgr.LayerNames Layer {
		get {
			return UIMgr.LayerNames.Fullscreen;
		}
	}

	protected override void OnEnter() {
		base.OnEnter();

		ClearRoots();
		bgSprite.ImageRef = new ImageRef("voyages/voyage_bg");

		lastVoyage = VoyageService.Instance.FindCompleted();

		// set button listeners
		primaryBtn.onClick.RemoveAllListeners();

		// continue the voyage if there is still HP left, otherwise end it right away
		if (lastVoyage.hp <= 0) {
			primaryBtn.onClick.AddListener(ClaimAsFailed);
			((RectTransform) primaryBtn.transform.GetChild(0)).GetComponent<TextMeshProUGUI>().text = LanguageManager.Get("VoyageComplete");
		}
		else {
			primaryBtn.onClick.AddListener(ClaimVoyageRewards);
		}
		secondaryBtn.onClick.AddListener(DoLog);

		if (lastVoyage.hp <= 0) {
			failureHeader.SetActive(true);
			successHeader.SetActive(false);
		} else {
			failureHeader.SetActive(false);
			successHeader.SetActive(true);
		}

		VoyageService.Instance.GetNarrativeCompleted(delegate(IList<NarrativeEvent> narrativeEvents) {
			if (narrativeEvents != null) {
				// The list is centred on the last narrative event.
				virtualList.SetSourceAndCenterOn(new SimpleSource<NarrativeEvent, VoyageItem>(narrativeEvents), narrativeEvents.Count - 1);
			}

			UIMgr.Instance.IsUILocked = false;
		});

		UIMgr.Instance.IsUILocked = true;
		GetSummaryItems();
	}

	public void GetSummaryItems() {
		// A working copy, so picks can be removed without touching the account's list.
		List<Summary> summaries = new List<Summary>(Account.Instance.character.voyageSummaryFlavor.Summaries);
		VoyageService.Instance.Summary(VoyageService.Instance.FindCompleted().id, delegate (VoyageSummary summary) {
            try {
				if (lastVoyage.hp > 0) {
					// Loot appears only for voyages that ended with hp left.
					if(summary.rewards.HasLoot()) {
						rewardScrollView.Set(summary.rewards.loot.ToArray());
					}
				}

				foreach (KeyValuePair<string, VoyageSkillCheckSummary> kvpair in summary.skillChecks) {

					// Each key is parsed as a Skill member name; Enum.Parse throws on any other
					// key, and the finally block still releases the UI lock.
					Skill skill = (Skill) Enum.Parse(typeof(Skill), kvpair.Key);

					VoyageSummaryItem vsi = Instantiate(voyageSummaryItem);
					vsi.SetSkillCheck(String.Format("{0} Skill Checks Passed", SkillUtil.ToLocalizedName(skill)), kvpair.Value.count, kvpair.Value.passed);
					vsi.transform.SetParent(summaryRoot.transform);
					vsi.transform.Reset();
				}

				// Picks min(FlavorAmount, Summaries.Count) entries without repeats: FlavorAmount 3
				// with five summaries shows three different ones.
				for (int i = 0; i < Mathf.Min(Account.Instance.character.voyageSummaryFlavor.FlavorAmount, Account.Instance.character.voyageSummaryFlavor.Summaries.Count); i++) {
					int summaryIndex = UnityEngine.Random.Range(0, summaries.Count);
					AddSummary(summaries[summaryIndex]);
					summaries.RemoveAt(summaryIndex);
				}
			} finally {
				UIMgr.Instance.IsUILocked = false;
            }
		});
	}

	/// <summary>
	/// Empties the reward and summary roots and the log list, so a re-entry starts blank.
	/// </summary>
	public void ClearRoots() {
		rewardRoot.ClearChildren();
		summaryRoot.ClearChildren();

		virtualList.Clear();
	}

	/// <summary>
	/// DoSummary and DoLog each show their own group and point secondaryBtn at the other, so one
	/// button toggles the views.
	/// </summary>
	public void DoSummary() {
		this.logGrp.SetActive(false);
		this.summaryGrp.SetActive(true);

		secondaryBtn.onClick.RemoveAllListeners();
		secondaryBtn.onClick.AddListener(DoLog);
	}

	public void DoLog() {
		logGrp.SetActive(true);
		summaryGrp.SetActive(false);

		secondaryBtn.onClick.RemoveAllListeners();
		secondaryBtn.onClick.AddListener(DoSummary);
	}

	/// <summary>
	/// Both claim paths lock the UI and send the completed voyage's id. On reply they unlock, close
	/// this panel and refresh the sector map's voyage button, whatever the success flag says.
	/// </summary>
	private void ClaimAsFailed() {
		Voyage voyage = VoyageService.Instance.FindCompleted();
		UIMgr.Instance.IsUILocked = true;

		VoyageService.Instance.ClaimAsFailed(voyage.id, delegate (bool success) {
			UIMgr.Instance.IsUILocked = false;
			UIMgr.Instance.ClosePanel<VoyageSummaryPanel>();

			UIMgr.Instance.FindPanel<SectorMapUIPanel>().SetVoyageButton();
		});
	}

	private void ClaimVoyageRewards() {
		Voyage voyage = VoyageService.Instance.FindCompleted();
		UIMgr.Instance.IsUILocked = true;

		VoyageService.Instance.Claim(voyage.id, delegate (bool success) {
			UIMgr.Instance.IsUILocked = false;
			UIMgr.Instance.ClosePanel<VoyageSummaryPanel>();

			UIMgr.Instance.FindPanel<SectorMapUIPanel>().SetVoyageButton();
		});
	}

	private void AddSummary(Summary summary) {
		// The integer Random.Range excludes Max, so Min 10 and Max 20 give a value from 10 to 19.
		int value = UnityEngine.Random.Range(summary.Min, summary.Max);
		VoyageSummaryItem vsi = Instantiate(voyageSummaryItem);
		vsi.Set(summary.Name, value);
		vsi.transform.SetParent(summaryRoot.transform);
		vsi.transform.Reset();
	}

	/// <summary>
	/// Maps an encounter type string to a log line type; any other string throws ArgumentException
	/// naming the type.
	/// </summary>
	private VoyageItem.LineItemType LineItemTypeFromEncounterType(string encounterType) {
		switch (encounterType) {
			case "flavor":
				return VoyageItem.LineItemType.FlavorText;
			case "hazard":
				return VoyageItem.LineItemType.HazardText;
			case "reward":
				return VoyageItem.LineItemType.RewardText;
			case "dilemma":
				return VoyageItem.LineItemType.DilemmaText;
			case "hp_change":
				return VoyageItem.LineItemType.DamageBanner;
			case "reward_found":
				return VoyageItem.LineItemType.RewardBanner;
			default:
				string msg = String.Format("Cannot find LineItemType for EncounterType '{0}'", encounterType);
				throw new ArgumentException(msg);
		}
	}

	public void ClosePanel() {
		this.Close();
	}
}
