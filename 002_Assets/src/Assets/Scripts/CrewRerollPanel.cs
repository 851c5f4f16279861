/*
 * Flow: a caller sets the static selectedCrew, and OnEnter then looks up the reroll description
 * for that crew's maxRarity. If one exists, the selected crew is placed first and the remaining
 * places are filled with eligible owned crew. Clicking a card removes that crew, and the add
 * button opens the select panel filtered by IsCandidate. Reroll is allowed only when exactly
 * crewRequired crew are chosen, and it asks for confirmation first. On success the panel closes
 * and shows the first loot item.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// trades a number of crew of one rarity for a new crew member of that rarity
public class CrewRerollPanel : UIPanel
{
	/// <summary>
	/// Must be set before the panel enters; a crew with no matching description makes the panel
	/// show the unavailable text.
	/// </summary>
	public static Crew selectedCrew;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Fullscreen; }
	}

	public TextMeshProUGUI titleTxt;
	public TextMeshProUGUI infoTxt;
	public CrewCard crewCardTemplate;
	public RectTransform crewCardRoot;
	public SelectCrewPanel selectCrewPanel;
	public Button addCrewBtn;
	public BuyButton rerollBtn;
	public Toggle guaranteeToggle;

	private readonly List<CrewCard> _cards = new List<CrewCard>();
	private readonly List<Crew> _crew = new List<Crew>();
	private JalvoLio.Reroll _description;
	/// <summary>
	/// OnEnter runs on every opening, so this flag keeps button listeners from being added twice.
	/// </summary>
	private bool _listening;

	protected override void Awake()
	{
		base.Awake();
		if (crewCardTemplate != null)
		{
			crewCardTemplate.gameObject.SetActive(false);
		}
	}

	protected override void OnEnter()
	{
		Listen();
		_crew.Clear();
		_description = FindDescription(selectedCrew);
		if (_description != null)
		{
			_crew.Add(selectedCrew);
			FillWithCandidates();
		}
		titleTxt.text = LanguageManager.Get("CrewReroll");
		if (_description != null)
		{
			infoTxt.text = LanguageManager.Get("CrewRerollInfo", _description.crewRequired, _description.rarity);
		}
		else
		{
			infoTxt.text = LanguageManager.Get("CrewRerollUnavailable");
		}
		UpdateUI();
	}

	protected override void OnExit()
	{
		selectCrewPanel.Entered = false;
		_crew.Clear();
		_description = null;
	}

	public override void OnEscapePressed()
	{
		if (selectCrewPanel.Entered)
		{
			selectCrewPanel.OnCloseClick();
			return;
		}
		base.OnEscapePressed();
	}

	private void Listen()
	{
		if (_listening)
		{
			return;
		}
		_listening = true;
		addCrewBtn.onClick.AddListener(OnAddCrewClick);
		rerollBtn.button.onClick.AddListener(OnRerollClick);
	}

	private static JalvoLio.Reroll FindDescription(Crew crew)
	{
		List<JalvoLio.Reroll> descriptions = Account.Instance.character.rerollDescriptions;
		for (int i = 0; crew != null && descriptions != null && i < descriptions.Count; i++)
		{
			// The first description whose rarity equals the crew's maxRarity is used.
			if (descriptions[i].rarity == crew.maxRarity)
			{
				return descriptions[i];
			}
		}
		return null;
	}

	private bool IsCandidate(Crew crew)
	{
		// A candidate matches the description's rarity, is not already chosen, is idle in both
		// locations, and is neither favorite nor immortal.
		return crew != null && _description != null && crew.maxRarity == _description.rarity && !_crew.Contains(crew)
			&& crew.ActiveIdle && crew.PassiveIdle && !crew.isFavorite && !crew.IsImmortal();
	}

	// the offer starts with the least trained crew of the rarity; the player may swap any of them
	private void FillWithCandidates()
	{
		var candidates = new List<Crew>();
		List<OwnedCrew> owned = Account.Instance.character.crew;
		for (int i = 0; i < owned.Count; i++)
		{
			if (IsCandidate(owned[i]))
			{
				candidates.Add(owned[i]);
			}
		}
		// Lowest level first, with id deciding ties, so the same crew are offered each time.
		candidates.Sort((c1, c2) => c1.level != c2.level ? c1.level.CompareTo(c2.level) : c1.id.CompareTo(c2.id));
		for (int i = 0; i < candidates.Count && _crew.Count < _description.crewRequired; i++)
		{
			_crew.Add(candidates[i]);
		}
	}

	private void UpdateUI()
	{
		// Cards are created only as needed and reused; extra cards are hidden and cleared.
		while (_cards.Count < _crew.Count)
		{
			CrewCard card = Instantiate(crewCardTemplate, crewCardRoot != null ? (Transform)crewCardRoot : crewCardTemplate.transform.parent);
			// Each card keeps its own index, which stays valid because every card is rebound to
			// _crew[i] after each change.
			int index = _cards.Count;
			card.button.onClick.AddListener(() => OnCardClick(index));
			_cards.Add(card);
		}
		for (int i = 0; i < _cards.Count; i++)
		{
			bool used = i < _crew.Count;
			_cards[i].gameObject.SetActive(used);
			_cards[i].crew = used ? _crew[i] : null;
		}
		bool complete = _description != null && _crew.Count == _description.crewRequired;
		addCrewBtn.gameObject.SetActive(_description != null && !complete);
		rerollBtn.Set(LanguageManager.Get("CrewReroll"));
		rerollBtn.button.interactable = complete;
	}

	private void OnCardClick(int index)
	{
		if (index < _crew.Count)
		{
			_crew.RemoveAt(index);
			UpdateUI();
		}
	}

	private void OnAddCrewClick()
	{
		SelectCrewPanel.Build(selectCrewPanel)
			.CrewFilter(IsCandidate)
			.OnSelected(OnCrewSelected)
			.ShowCloseButton()
			.Show();
	}

	private void OnCrewSelected(Crew crew)
	{
		selectCrewPanel.OnCloseClick();
		// The checks run again because the list may have been filled while the selector was open.
		if (IsCandidate(crew) && _crew.Count < _description.crewRequired)
		{
			_crew.Add(crew);
			UpdateUI();
		}
	}

	private void OnRerollClick()
	{
		if (_description == null || _crew.Count != _description.crewRequired)
		{
			return;
		}
		ConfirmationPopupPanel.Build()
			.TTitle("CrewReroll")
			.TMessage("CrewRerollConfirm", _crew.Count)
			.OnConfirm(DoReroll)
			.Show();
	}

	private void DoReroll()
	{
		bool guarantee = guaranteeToggle != null && guaranteeToggle.isOn;
		UIMgr.Instance.IsUILocked = true;
		// A copy is sent so later changes to _crew do not alter the request.
		RerollMessages.Reroll(new List<Crew>(_crew), _description.rarity, OnRerollSuccess, ErrorPanel.DoStandardErrorUnlockUI, guarantee);
	}

	private void OnRerollSuccess(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;
		var result = new Rewards.EphemeralResponse();
		response.DeserializeInto(result);
		Close();
		// Only the first loot entry is shown.
		if (result.HasRewards() && result.rewards.HasLoot())
		{
			ItemInfoPopup.ShowReward(result.rewards.loot[0]);
		}
	}
}
