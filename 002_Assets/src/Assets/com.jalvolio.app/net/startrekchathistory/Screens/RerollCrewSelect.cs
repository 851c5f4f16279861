/*
 * A Unity panel that shows the player's crew, plus any extra crew, in a virtual scroll list and
 * lets the user pick one. The list can be narrowed by a caller filter, a skill toggle, search text
 * or buy-back mode, and it is ordered by a dropdown choice or a supplied comparer. Callers set the
 * panel up through the nested Builder. Its Show copies the settings into private fields, calls
 * Open, and can then apply a skill toggle. Most changes run through RefreshList, which rebuilds
 * _candidateCrew, sorts it and rebinds the list. The panel is also the list's data source, and row
 * indexes are shifted by one when a deselect button sits in front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Acts as both the data source and the prefab source of crewList, through Count, SetItem and
/// PrefabAt.
/// </summary>
public class RerollCrewSelect : MonoBehaviour, VirtualList.IListSource, VirtualList.IPrefabSource
{
	/// <summary>
	/// A filter returns true to keep a crew member. An evaluator gives a score that is sorted in
	/// descending order. A sorter is a plain comparison.
	/// </summary>
	public delegate bool CrewFilter(Crew crew);
	public delegate float CrewSkillEvaluator(Crew crew, Skill skill);
	public delegate int CrewSorter(Crew c1, Crew c2);

	public VirtualList.AbstractVirtualList crewList;
	public Button infoButton;
	public CanvasGroup canvasGroup;
	public GameObject buttonContainer;
	public Button closeBtn;
	public CanvasGroup buttonGroup;
	public CanvasGroup searchGroup;
	public TextMeshProUGUI titleText;

	public ToggleGroup skillToggleGroup;
	public Toggle skillToggleCommand;
	public Toggle skillToggleDiplomacy;
	public Toggle skillToggleEngineering;
	public Toggle skillToggleSecurity;
	public Toggle skillToggleMedicine;
	public Toggle skillToggleScience;

	/// <summary>
	/// Skill.none means no skill filter. _lastToggledSkill keeps the last real skill chosen, and
	/// SortBySelectedSkillAndProficiency reads it.
	/// </summary>
	private Skill _toggledSkill = Skill.none;
	private Skill _lastToggledSkill = Skill.none;

	public Button searchBtn;
	public Button clearSearchBtn;
	public Button exitSearchBtn;
	
	public Dropdown dropdown;
	public InputField searchInputField;
	public bool showButtons;
	public Button deselectBtnPrefab;

	/// <summary>
	/// Returns the live list object itself, so callers see each refresh and any change they make
	/// affects the rows shown.
	/// </summary>
	public List<Crew> AllCrew { get { return _candidateCrew; } }

	private bool _useDeselect;
	/// <summary>
	/// Set to 1 when a deselect button takes row 0, which shifts every crew row down by one.
	/// </summary>
	private int _crewStartIndex = 0;
	private bool _showActiveStatus;
	private bool _showOverflow = false;
	private bool _buyBackToggle;
	private bool _forceSortByToggle = false;

	private Crew _selectedCrew;
	private List<Crew> _candidateCrew = new List<Crew>();
	private Action<Crew> _onSelected;
	private Action<CrewCard> _cardDecorator;
	private Action _onClose;
	private CrewFilter _crewFilter;
	private CrewSorter _crewSorter;
	private CrewSkillEvaluator _skillValueEvaluator;
	private IEnumerable<Crew> _extraCrew;
	private Skill[] _forceSkillDisplay;
	/// <summary>
	/// Taken from List.IndexOf, so it is -1 when the selected crew is not among the candidates.
	/// </summary>
	private int _lastSelectedIndex;
	private bool _searchFieldActive = false;
	/// <summary>
	/// Built again in each mode. The two indexes below pick entries from it, one index per mode.
	/// </summary>
	private Comparison<Crew>[] _sortingOptions;
	private int _selectedSkillSortMethod;
	private int _selectedAllSortMethod;

	void Start()
	{
		if (closeBtn != null)
		{
			closeBtn.onClick.AddListener(OnCloseClick);
		}
	}

	/// <summary>
	/// In buy-back mode only crew in the buy-back state pass CanShowCrew, and _sortCandidates
	/// leaves them unsorted.
	/// </summary>
	public void SetBuyBackMode(bool b)
	{
		_buyBackToggle = b;
		RefreshList(true, true, true, true);
	}

	public void Open(Crew initialCrew, bool autoSelectInitialCrew)
	{
		//initially set _lastToggledSkill the same as toggled skill
		_lastToggledSkill = _toggledSkill;

		if (buttonContainer != null)
		{
			buttonContainer.SetActive(showButtons);
		}
		if (skillToggleCommand != null)
		{
			skillToggleCommand.isOn = false;
			skillToggleCommand.onValueChanged.AddListener(value => OnSkillToggleValueChanged());
		}
		if (skillToggleDiplomacy != null)
		{
			skillToggleDiplomacy.isOn = false;
			skillToggleDiplomacy.onValueChanged.AddListener(value => OnSkillToggleValueChanged());
		}
		if (skillToggleEngineering != null)
		{
			skillToggleEngineering.isOn = false;
			skillToggleEngineering.onValueChanged.AddListener(value => OnSkillToggleValueChanged());
		}
		if (skillToggleSecurity != null)
		{
			skillToggleSecurity.isOn = false;
			skillToggleSecurity.onValueChanged.AddListener(value => OnSkillToggleValueChanged());
		}
		if (skillToggleMedicine != null)
		{
			skillToggleMedicine.isOn = false;
			skillToggleMedicine.onValueChanged.AddListener(value => OnSkillToggleValueChanged());
		}
		if (skillToggleScience != null)
		{
			skillToggleScience.isOn = false;
			skillToggleScience.onValueChanged.AddListener(value => OnSkillToggleValueChanged());
		}

		if (searchBtn != null)
		{
			searchBtn.onClick.AddListener(_showSearchGroup);
			clearSearchBtn.onClick.AddListener(_clearSearch);
			exitSearchBtn.onClick.AddListener(_hideSearchGroup);
			searchInputField.onEndEdit.AddListener(_searchValueChanged);
		}

		// This clears any skill Builder.Show assigned, but the line above has already copied it
		// into _lastToggledSkill. Show then reapplies it with SetToggle.
		_toggledSkill = Skill.none;
		_createSortingDropDown();
		// The deselect row needs both the builder flag and an assigned prefab.
		_crewStartIndex = _useDeselect && deselectBtnPrefab != null ? 1 : 0;
		AddOnDeleteListener();
		ClearSelectedCrew();
		RefreshList(true, true, true, false);

		if (autoSelectInitialCrew)
		{
			// Falls back to the first candidate. With no candidates and no initial crew,
			// SelectCrew receives null.
			if (initialCrew == null && _candidateCrew.Count > 0)
			{
				initialCrew = _candidateCrew[0];
			}

			SelectCrew(initialCrew, false);
		}
	}
	public void SelectFirstCandidate()
	{
		if (_candidateCrew.Count > 0)
		{
			SelectCrew(_candidateCrew[0], false);
		}
	}
	/// <summary>
	/// Wraps around at the end. With 5 candidates and index 4, it selects index 0. An index of -1
	/// also leads to index 0.
	/// </summary>
	public void SelectNextCandidate()
	{
		if (_candidateCrew.Count == 0) { return; }
		if (_lastSelectedIndex + 1 < _candidateCrew.Count)
		{
			SelectCrew(_candidateCrew[_lastSelectedIndex + 1]);
		}
		else
		{
			SelectCrew(_candidateCrew[0]);
		}
	}
	/// <summary>
	/// Wraps to the end. With 5 candidates and index 0 or -1, it selects index 4.
	/// </summary>
	public void SelectPrevCandidate()
	{
		if (_candidateCrew.Count == 0) { return; }
		// The upper bound is checked because the list may have shrunk since the last selection.
		if (_lastSelectedIndex - 1 >= 0 && _lastSelectedIndex - 1 < _candidateCrew.Count)
		{
			SelectCrew(_candidateCrew[_lastSelectedIndex - 1]);
		}
		else
		{
			SelectCrew(_candidateCrew[_candidateCrew.Count - 1]);
		}
	}
	public void ForceUseDefault(bool useSortByToggle)
	{
		_forceSortByToggle = useSortByToggle;
	}
	/// <summary>
	/// Clamps to the last entry when the list has shrunk. For example, index 7 with 5 candidates
	/// selects index 4. Does nothing after an index of -1.
	/// </summary>
	public void ReselectLastIndex()
	{
		int count = _candidateCrew.Count;
		if (count == 0 || _lastSelectedIndex < 0) { return; }
		if (count <= _lastSelectedIndex)
		{
			SelectCrew(_candidateCrew[count - 1], false);
		}
		else
		{
			SelectCrew(_candidateCrew[_lastSelectedIndex], false);
		}
	}
	private void _showSearchGroup()
	{
		_searchFieldActive = true;
		searchGroup.gameObject.SetActive(true);
		buttonGroup.gameObject.SetActive(false);
		_searchValueChanged(string.Empty);
	}
	private void _hideSearchGroup()
	{
		_searchFieldActive = false;
		searchGroup.gameObject.SetActive(false);
		buttonGroup.gameObject.SetActive(true);
		_searchValueChanged(string.Empty);
	}
	private void _clearSearch()
	{
		searchInputField.text = string.Empty;
		_searchValueChanged(string.Empty);
	}
	/// <summary>
	/// The argument is ignored. Matching reads searchInputField.text during the full refilter.
	/// </summary>
	private void _searchValueChanged(string newValue)
	{
		RefreshList(true, true, true, true);
	}
	/// <summary>
	/// The label order in each branch must match the order of comparisons in _sortingOptions,
	/// because the dropdown index selects from that array.
	/// </summary>
	private void _createSortingDropDown()
	{
		if (dropdown == null) { return; }
		List<string> dropdownOptions = new List<string>();

		dropdown.ClearOptions();

		if (_toggledSkill == Skill.none)
		{
			dropdownOptions.Add(LanguageManager.Get("CrewDetailsSortDefault"));
			dropdownOptions.Add(LanguageManager.Get("CrewDetailsSortLevel"));
			dropdownOptions.Add(LanguageManager.Get("CrewDetailsSortRarity"));
			dropdownOptions.Add(LanguageManager.Get("CrewDetailsSortAlphabetical"));
			_sortingOptions = new Comparison<Crew>[]{_defaultSort, _sortCrewByLevel, _sortCrewByRarity, _sortAlphabetical };

		}
		else
		{
			dropdownOptions.Add(LanguageManager.Get("CrewDetailsSortSkillBase"));
			dropdownOptions.Add(LanguageManager.Get("CrewDetailsSortSkillProficiency"));
			dropdownOptions.Add(LanguageManager.Get("CrewDetailsSortSkillCombined"));
			_sortingOptions = new Comparison<Crew>[]{ _sortCrewByBase, _sortCrewByProficiency, _sortCrewByCombined };
		}

		dropdown.AddOptions(dropdownOptions);
		// Clearing the listeners first keeps HandleDropdownChange registered only once across
		// rebuilds.
		dropdown.onValueChanged.RemoveAllListeners();
		dropdown.onValueChanged.AddListener(HandleDropdownChange);

		if (_toggledSkill == Skill.none)
		{
			// Each mode keeps its own remembered choice, so switching a skill on and off restores
			// the option last picked in that mode.
			dropdown.value = _selectedAllSortMethod;
		}
		else
		{
			dropdown.value = _selectedSkillSortMethod;
		}

		dropdown.RefreshShownValue();
	}

	/// <summary>
	/// Order of precedence: buy-back keeps the collected order, search uses the caller sorter, then
	/// the dropdown choice, then the forced skill sort, then the evaluator sort for the toggled
	/// skill, and otherwise the caller sorter.
	/// </summary>
	private void _sortCandidates()
	{
		if (_buyBackToggle)
		{
			return;
		}

		if (_searchFieldActive)
		{
			_candidateCrew.Sort(_defaultSort);
		}
		else
		{
			if (dropdown != null)
			{
				if (_toggledSkill == Skill.none)
				{
					// Both indexes come from the dropdown built for the current mode, so they
					// match the array length of 4 or 3.
					_candidateCrew.Sort(_sortingOptions[_selectedAllSortMethod]);
				}
				else
				{
					_candidateCrew.Sort(_sortingOptions[_selectedSkillSortMethod]);
				}

			}
			else
			{
				if (_forceSortByToggle)
				{
					// Uses _lastToggledSkill, so the order follows the last chosen skill even
					// after every toggle is off.
					_candidateCrew.Sort(SortBySelectedSkillAndProficiency);
				}
				else
				{
					if (_toggledSkill != Skill.none)
					{
						_candidateCrew.Sort((c1, c2) => CrewSkillSorter(c1, c2, _toggledSkill, _skillValueEvaluator));
					}
					else
					{
						_candidateCrew.Sort(_defaultSort);
					}
				}
			}
		}
	}

	/// <summary>
	/// Sorts without filtering again, then rebinds the list.
	/// </summary>
	private void HandleDropdownChange(int index)
	{
		if (_toggledSkill == Skill.none)
		{
			_selectedAllSortMethod = index;
		}
		else
		{
			_selectedSkillSortMethod = index;
		}
		_sortCandidates();
		crewList.scrollRect.verticalNormalizedPosition = 1; //needed for changing the scroll position back to the top 
		ListCrew();
	}

	/// <summary>
	/// Overflow crew go last. Then higher level comes first, so level 50 sorts above 40, and ties
	/// are broken by higher max rarity.
	/// </summary>
	private int _sortCrewByLevel(Crew c1, Crew c2)
	{
		if (c1.InOverFlow && !c2.InOverFlow) { return 1; }
		if (!c1.InOverFlow && c2.InOverFlow) { return -1; }

		//by level
		if (c1.level > c2.level)
		{
			return -1;
		}
		else if (c2.level > c1.level)
		{
			return 1;
		}

		//by max rarity
		if (c1.maxRarity > c2.maxRarity)
		{
			return -1;
		}
		else if (c2.maxRarity > c1.maxRarity)
		{
			return 1;
		}

		return 0;
	}
	private int _defaultSort(Crew c1, Crew c2)
	{
		// With no caller sorter every pair compares equal.
		if (_crewSorter == null) { return 0; }
		return _crewSorter(c1, c2);
	}

	/// <summary>
	/// Overflow crew go last. Then by shortName, then by name, using culture-aware string.Compare,
	/// and finally by higher level first.
	/// </summary>
	private int _sortAlphabetical(Crew c1, Crew c2)
	{
		if (c1.InOverFlow && !c2.InOverFlow) { return 1; }
		if (!c1.InOverFlow && c2.InOverFlow) { return -1; }

		int compareShortName = string.Compare(c1.shortName, c2.shortName);
		if (compareShortName != 0)
			return compareShortName;

		int compareName = string.Compare(c1.name, c2.name);
		if (compareName != 0)
			return compareName;

		if (c1.level > c2.level)
		{
			return -1;
		}
		else if (c2.level > c1.level)
		{
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// Crew who are unavailable or pending a voyage score 0 and sink. Others score core plus the
	/// integer mean of the range. For example, core 300 with range 50 to 101 gives 300 + 75 = 375.
	/// Ties fall back to Crew.CompareByCoreSum.
	/// </summary>
	private int SortBySelectedSkillAndProficiency(Crew c1, Crew c2)
	{
		int c1SkillCombined = 0;
		int c2SkillCombined = 0;
		if (!c1.Available || c1.ActiveStatus == CrewActiveStatus.PendingOnVoyage)
		{
			c1SkillCombined = 0;
		}
		else
		{
			SkillValue c1sv = c1.GetSkill(_lastToggledSkill);
			c1SkillCombined = c1sv.core + (c1sv.range_max + c1sv.range_min) / 2;
		}

		if(!c2.Available || c2.ActiveStatus == CrewActiveStatus.PendingOnVoyage)
		{
			c2SkillCombined = 0;
		}
		else
		{
			SkillValue c2sv = c2.GetSkill(_lastToggledSkill);
			c2SkillCombined = c2sv.core + (c2sv.range_min + c2sv.range_max) / 2;
		}

		if (c1SkillCombined > c2SkillCombined)
		{
			return -1;
		}
		else if (c1SkillCombined < c2SkillCombined)
		{
			return 1;
		}
		else
		{
			//Fall back to default sort, when they cant be ordered by combined skills
			return Crew.CompareByCoreSum(c1, c2);
		}
	}

	/// <summary>
	/// The three skill dropdown sorts use the fixed Builder evaluators, not the evaluator supplied
	/// to the panel.
	/// </summary>
	private int _sortCrewByBase(Crew c1, Crew c2)
	{
		return CrewSkillSorter(c1, c2, _toggledSkill, Builder.EvaluateSkillDefault);
	}

	private int _sortCrewByProficiency(Crew c1, Crew c2)
	{
		return CrewSkillSorter(c1, c2, _toggledSkill, Builder.EvaluateSkillMaxProficiency);
	}
	private int _sortCrewByCombined(Crew c1, Crew c2)
	{
		return CrewSkillSorter(c1, c2, _toggledSkill, Builder.EvaluateSkillCombined);
	}

	/// <summary>
	/// Overflow crew go last. Then higher max rarity comes first, with ties broken by higher level.
	/// </summary>
	private int _sortCrewByRarity(Crew c1, Crew c2)
	{
		if (c1.InOverFlow && !c2.InOverFlow) { return 1; }
		if (!c1.InOverFlow && c2.InOverFlow) { return -1; }
		//by max rarity
		if (c1.maxRarity > c2.maxRarity)
		{
			return -1;
		}
		else if (c2.maxRarity > c1.maxRarity)
		{
			return 1;
		}
		//by level
		if (c1.level > c2.level)
		{
			return -1;
		}
		else if (c2.level > c1.level)
		{
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// Setting isOn on a toggle with a listener from Open can already run the handler. The handler
	/// only refreshes when the skill changes, so the explicit call after it does not refresh twice.
	/// Any other skill value turns every toggle off, which means Skill.none.
	/// </summary>
	public void SetToggle(Skill skill)
	{
		_lastToggledSkill = _toggledSkill;	// the _toggledSkill gets set to the provided skill in the the onValueChanged method. therefor we have to set lastTS to the current toggledSkill, in this case the "new" toggled skill will be set to the _toggledSkill var. 
		switch (skill)
		{
			case Skill.command_skill:
				skillToggleCommand.isOn = true;
				OnSkillToggleValueChanged();
				break;
			case Skill.diplomacy_skill:
				skillToggleDiplomacy.isOn= true;
				OnSkillToggleValueChanged();
				break;
			case Skill.engineering_skill:
				skillToggleEngineering.isOn= true;
				OnSkillToggleValueChanged();
				break;
			case Skill.medicine_skill:
				skillToggleMedicine.isOn= true;
				OnSkillToggleValueChanged();
				break;
			case Skill.science_skill:
				skillToggleScience.isOn = true;
				OnSkillToggleValueChanged();
				break;
			case Skill.security_skill:
				skillToggleSecurity.isOn = true;
				OnSkillToggleValueChanged();
				break;
			default:
				skillToggleGroup.SetAllTogglesOff();
				OnSkillToggleValueChanged();
				break;
		}
	}

	/// <summary>
	/// With retainPool true only the source is detached, so the pooled cells stay. Also removes the
	/// crew-count subscription that AddOnDeleteListener adds.
	/// </summary>
	public void Cleanup(bool retainPool = false)
	{
		if (retainPool)
		{
			crewList.SetSource(null);
		}
		else
		{
			crewList.Clear();
		}
		if (infoButton != null)
		{
			infoButton.onClick.RemoveAllListeners();
		}
		ClearSelectedCrew();
		Account.Instance.character.CrewCountChanged -= OnCrewCountChanged;
	}

	/// <summary>
	/// Extra crew are added after the account crew and pass through the same CanShowCrew test.
	/// </summary>
	public void SetExtraCrew(IEnumerable<Crew> extraCrew)
	{
		_extraCrew = extraCrew;
		RefreshList(true, true, true, false);
	}

	/// <summary>
	/// The caller filter runs first. An active search then decides alone, so unavailable crew or
	/// crew without the toggled skill still appear when they match.
	/// </summary>
	private bool CanShowCrew(Crew crew)
	{
		if (_crewFilter != null && !_crewFilter(crew))
		{
			return false;
		}

		if (_searchFieldActive)
		{
			return _crewMatchSearch(crew);
		}

		if (_buyBackToggle)
		{
			return crew.inBuyBackState;
		}

		if (crew.inBuyBackState) { return false; }
		// Unavailable crew stay hidden unless overflow is shown.
		if (!crew.Available && !_showOverflow && !_buyBackToggle)
		{
			return false;
		}

		// When a skill is toggled, crew whose value for it is 0 or less are dropped.
		return ValidateCrewBySkill(crew, _toggledSkill);
	}

	/// <summary>
	/// A case-insensitive substring match on the name and on each trait's display name. An empty
	/// query matches every crew member not in buy-back.
	/// </summary>
	public bool _crewMatchSearch(Crew crew)
	{
		if (crew.inBuyBackState) { return false; }

		string lowerQueryString = searchInputField.text.ToLower();
		if (lowerQueryString == string.Empty)
		{
			return true;
		}

		if (crew.name.ToLower().Contains(lowerQueryString))
		{
			return true;
		}

		int traitCount = crew.traits.Count;
		ConfigFromServer cfg = ConfigFromServer.Instance;
		for (int i = 0; i < traitCount; i += 1)
		{
			string traitName = cfg.NameForTrait(crew.traits[i]);
			if (traitName.ToLower().Contains(lowerQueryString))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Rebuilds the list in place, keeping the same list object that AllCrew returns.
	/// </summary>
	public void PopulateCandidates()
	{
		List<OwnedCrew> allCrew = Account.Instance.character.crew;
		_candidateCrew.Clear();
		for (int i = 0; i < allCrew.Count; i++)
		{
			Crew crew = allCrew[i];
			if (CanShowCrew(crew))
			{
				_candidateCrew.Add(crew);
			}
		}

		if (_extraCrew != null)
		{
			foreach (Crew crew in _extraCrew)
			{
				if (CanShowCrew(crew))
				{
					_candidateCrew.Add(crew);
				}
			}
		}
	}

	/// <summary>
	/// With onlyOnNoSkill true, nothing happens while a skill toggle is on.
	/// </summary>
	public void ResortCrew(bool onlyOnNoSkill)
	{
		if (!onlyOnNoSkill || _toggledSkill == Skill.none)
		{
			RefreshList(true, true, true, false);
		}
	}

	/// <summary>
	/// The first toggle that is on decides the skill, and no toggle on means Skill.none. The
	/// dropdown is rebuilt and the list refreshed only when the skill actually changes.
	/// </summary>
	void OnSkillToggleValueChanged()
	{
		Toggle activeToggle = null;
		foreach (Toggle t in skillToggleGroup.ActiveToggles())
		{
			if (t.isOn && activeToggle == null)
			{
				activeToggle = t;
			}
		}
		Skill skill;
		if (activeToggle == skillToggleCommand)
		{
			skill = Skill.command_skill;
		}
		else if (activeToggle == skillToggleDiplomacy)
		{
			skill = Skill.diplomacy_skill;
		}
		else if (activeToggle == skillToggleEngineering)
		{
			skill = Skill.engineering_skill;
		}
		else if (activeToggle == skillToggleSecurity)
		{
			skill = Skill.security_skill;
		}
		else if (activeToggle == skillToggleMedicine)
		{
			skill = Skill.medicine_skill;
		}
		else if (activeToggle == skillToggleScience)
		{
			skill = Skill.science_skill;
		}
		else
		{
			skill = Skill.none;
		}

		if (skill != Skill.none)
		{
			_lastToggledSkill = skill;
		}

		if (_toggledSkill != skill)
		{
			_toggledSkill = skill;
			_createSortingDropDown();
			RefreshList(true, true, true, true);
		}
	}

	/// <summary>
	/// Sorts and redraws without filtering again.
	/// </summary>
	public void UpdateCrewFavorites()
	{
		RefreshList(false, true, true, false);
	}

	/// <summary>
	/// The steps run in order because sorting works on the filtered list and drawing binds rows to
	/// the sorted order.
	/// </summary>
	void RefreshList(bool filter, bool sort, bool draw, bool resetScroll)
	{
		if (filter)
		{
			PopulateCandidates();
		}
		if (sort)
		{
			_sortCandidates();
		}
		if (draw)
		{
			ListCrew();
		}
		if (resetScroll)
		{
			ResetScroll();
		}
	}

	/// <summary>
	/// Overflow crew go last. With no skill the order is max rarity, then rarity, then level, each
	/// highest first, and then symbol in reverse. With a skill, a higher evaluator score comes
	/// first, so 120 beats 95, and ties use reverse symbol order.
	/// </summary>
	int CrewSkillSorter(Crew c1, Crew c2, Skill aSkill, CrewSkillEvaluator eval)
	{
		if (c1.InOverFlow && !c2.InOverFlow) { return 1; }
		if (!c1.InOverFlow && c2.InOverFlow) { return -1; }

		switch (aSkill)
		{
			case Skill.none:
			int rarityCmp = c2.maxRarity.CompareTo(c1.maxRarity);
			if (rarityCmp != 0) { return rarityCmp; }
			rarityCmp = c2.rarity.CompareTo(c1.rarity);
			if (rarityCmp != 0) { return rarityCmp; }
			int levelCmp = c2.level.CompareTo(c1.level);
			if (levelCmp != 0) { return levelCmp; }
			return c2.symbol.CompareTo(c1.symbol);

			default:
			float skill1 = eval(c1, aSkill);
			float skill2 = eval(c2, aSkill);
			int skillCmp = skill2.CompareTo(skill1);
			if (skillCmp != 0) { return skillCmp; }
			return c2.symbol.CompareTo(c1.symbol);
		}
	}

	public bool ValidateCrewBySkill(Crew crew, Skill aSkill)
	{
		if (aSkill != Skill.none && crew.GetSkillValue(aSkill, true) <= 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Setting the source again makes the list read Count and SetItem anew.
	/// </summary>
	void ListCrew()
	{
		crewList.SetSource(this);
	}

	void ResetScroll()
	{
		crewList.scrollRect.verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// Card views are reused for other rows, so old click listeners are removed before the new one
	/// captures this crew. The decorator runs after the selection state, and forced skills go into
	/// card slots by array position.
	/// </summary>
	void UpdateCrewCard(CrewCard card, Crew crew)
	{
		card.showActiveStatus = _showActiveStatus;
		card.crew = crew;
		card.button.onClick.RemoveAllListeners();
		if (crew != null)
		{
			card.button.onClick.AddListener(() => SelectCrew(crew));
		}
		UpdateCardSelection(card);
		if (_cardDecorator != null)
		{
			_cardDecorator(card);
		}
		if (_forceSkillDisplay != null)
		{
			for (int i = 0; i < _forceSkillDisplay.Length; ++i)
			{
				card.ShowSkillAtIndex(_forceSkillDisplay[i], i);
			}
		}
	}

	public void UpdateCardDecoration()
	{
		if (_cardDecorator == null)
		{
			return;
		}

		EachCrewCard(_cardDecorator);
	}

	void UpdateCrewSelection()
	{
		EachCrewCard(UpdateCardSelection);
	}

	/// <summary>
	/// Visits only the cells in the list's StartIndex to EndIndex range. Empty cells and the
	/// deselect row, which has no CrewCard, are skipped.
	/// </summary>
	void EachCrewCard(Action<CrewCard> action)
	{
		int end = crewList.EndIndex;
		for (int i = crewList.StartIndex; i < end; i++)
		{
			GameObject obj = crewList.GetCell(i);
			if (obj == null) { continue; }
			CrewCard card = obj.GetComponent<CrewCard>();
			if (card != null)
			{
				action(card);
			}
		}
	}

	void UpdateCardSelection(CrewCard card)
	{
		// The selected card is made non-interactable, so clicking it cannot select it again.
		card.button.interactable = card.crew != _selectedCrew;
		card.selected = card.crew == _selectedCrew;
	}
	
	/// <summary>
	/// The index is stored before the same-crew check so navigation follows the current position.
	/// Cards update before the callback runs. The voice clip plays only for a non-null,
	/// player-driven choice.
	/// </summary>
	public void SelectCrew(Crew crew, bool playerDriven = true)
	{
		_lastSelectedIndex = _candidateCrew.IndexOf(crew);
		if (_selectedCrew == crew)
		{
			return;
		}
		_selectedCrew = crew;
		UpdateCrewSelection();

		if (_onSelected != null)
		{
			_onSelected(crew);
		}

		if (_selectedCrew == null)
		{
			ClearSelectedCrew();
		}
		else if(playerDriven)
		{
			crew.PlayVOClip("hero");
		}
	}

	public void OnCloseClick()
	{
		if (_onClose != null)
		{
			_onClose();
		}
	}

	void ClearSelectedCrew()
	{
		_selectedCrew = null;
	}

	/// <summary>
	/// Removing before adding keeps a single subscription when Open runs again.
	/// </summary>
	void AddOnDeleteListener()
	{
		Character ch = Account.Instance.character; 
		ch.CrewCountChanged -= OnCrewCountChanged;
		ch.CrewCountChanged += OnCrewCountChanged;
	}

	void OnCrewCountChanged()
	{
		RefreshList(true, true, true, false);
	}

	/* virtual list data source & prefab source */

	public int Count
	{
		// For example, 10 candidates with a deselect row gives 11 rows.
		get { return _candidateCrew.Count + _crewStartIndex; }
	}

	/// <summary>
	/// With a deselect row, index 0 gets a button that selects null, and index 3 maps to
	/// _candidateCrew[2].
	/// </summary>
	public void SetItem(GameObject view, int index)
	{
		if (index < _crewStartIndex)
		{
			Button btn = view.GetComponent<Button>();
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(() => SelectCrew(null));
		}
		else
		{
			Crew aCrew = _candidateCrew[index - _crewStartIndex];
			CrewCard crewCard = view.GetComponent<CrewCard>();
			UpdateCrewCard(crewCard, aCrew);
		}
	}

	public GameObject PrefabAt(int index)
	{
		// Returns the deselect prefab for the leading row and null for crew rows.
		return index < _crewStartIndex ? deselectBtnPrefab.gameObject : null;
	}

	public static Builder Build(RerollCrewSelect panel)
	{
		return new Builder(panel);
	}

	/// <summary>
	/// A fluent setup object. Nothing reaches the panel until Show.
	/// </summary>
	public class Builder
	{
		private Crew _currentCrew = null;
		private Action<Crew> _onSelected;
		private CrewFilter _crewFilter;
		private CrewSorter _crewSorter;
		private bool _forceSortbyToggleSkill = false;
		private Action<CrewCard> _cardDecorator;
		private Action _onClose;
		private CrewSkillEvaluator _skillEvaluator;
		private Skill[] _forceSkillDisplays;
		private IEnumerable<Crew> _extraCrew;
		private bool _autoSelectInitialCrew;
		private bool _currentCrewIsSelected;
		private bool _showCloseButton;
		private bool _useDeselect;
		private bool _showActiveStatus;
		private Skill _skillToggle;
		private string _title;
		private bool _showOverflow;
		private readonly RerollCrewSelect _panel;

		public Builder(RerollCrewSelect panel)
		{
			_panel = panel;
		}

		public Builder CurrentCrew(Crew crew)
		{
			_currentCrew = crew;
			return this;
		}

		public Builder AutoSelectInitialCrew(bool val = true)
		{
			_autoSelectInitialCrew = val;
			return this;
		}

		public Builder CurrentCrewIsSelected()
		{
			_currentCrewIsSelected = true;
			return this;
		}
		
		public Builder UseDeselect()
		{
			_useDeselect = true;
			return this;
		}

		public Builder OnSelected(Action<Crew> onSelected)
		{
			_onSelected = onSelected;
			return this;
		}

		public Builder OnClose(Action onClose)
		{
			_onClose = onClose;
			return this;
		}

		public Builder CrewFilter(CrewFilter filter)
		{
			_crewFilter = filter;
			return this;
		}

		public Builder ForceSortByToggle(bool useDefaultSort)
		{
			_forceSortbyToggleSkill = useDefaultSort;
			return this;
		}

		public Builder CrewSkillEvaluator(CrewSkillEvaluator evaluator)
		{
			_skillEvaluator = evaluator;
			return this;
		}

		public Builder CrewSorter(CrewSorter sorter)
		{
			_crewSorter = sorter;
			return this;
		}

		public Builder CardDecorator(Action<CrewCard> decorator)
		{
			_cardDecorator = decorator;
			return this;
		}

		public Builder ShowOverflow(bool overflow)
		{
			_showOverflow = overflow;
			return this;
		}

		public Builder ShowCloseButton()
		{
			_showCloseButton = true;
			return this;
		}

		public Builder ForceSkillDisplay(Skill[] skills)
		{
			_forceSkillDisplays = skills;
			return this;
		}

		public Builder ExtraCrew(IEnumerable<Crew> extraCrew)
		{
			_extraCrew = extraCrew;
			return this;
		}

		public Builder ShowActiveStatus(bool val = true)
		{
			_showActiveStatus = val;
			return this;
		}

		public Builder DefaultSkillToggle(Skill skill)
		{
			_skillToggle = skill;
			return this;
		}

		public Builder Title(string title)
		{
			_title = title;
			return this;
		}

		public static float EvaluateSkillDefault(Crew crew, Skill skill)
		{
			return crew.GetSkillValue(skill, true);
		}

		/// <summary>
		/// Scores the top of the crew's range for the skill, or 0 when the crew lacks that skill.
		/// </summary>
		public static float EvaluateSkillMaxProficiency(Crew crew, Skill skill)
		{
			return crew.HasSkill(skill) ? crew.GetSkill(skill).range_max : 0;
		}

		public static float EvaluateSkillCombined(Crew crew, Skill skill)
		{
			// Adds the top of the range to the skill value, or gives 0 when the crew lacks that
			// skill.
			return crew.HasSkill(skill) ? crew.GetSkill(skill).range_max + crew.GetSkillValue(skill, true) : 0;
		}

		/// <summary>
		/// Fields are copied before Open because Open's refresh uses the filter and sorter.
		/// SetToggle runs after Open, once the toggles are reset. The current-crew highlight is set
		/// directly, so onSelected does not fire and _lastSelectedIndex keeps its value.
		/// </summary>
		public void Show()
		{
			_panel._crewFilter = _crewFilter;
			_panel._crewSorter = _crewSorter;
			_panel._cardDecorator = _cardDecorator;
			_panel._onSelected = _onSelected;
			_panel._onClose = _onClose;
			_panel._useDeselect = _useDeselect;
			_panel._forceSkillDisplay = _forceSkillDisplays;
			_panel._toggledSkill = _skillToggle;
			_panel._showActiveStatus = _showActiveStatus;
			_panel._showOverflow = _showOverflow;
			// Falls back to the base skill value when no evaluator was given.
			_panel._skillValueEvaluator = _skillEvaluator ?? EvaluateSkillDefault;
			_panel._extraCrew = _extraCrew;
			_panel._forceSortByToggle = _forceSortbyToggleSkill;
			if (_panel.closeBtn != null) { _panel.closeBtn.gameObject.SetActive(_showCloseButton); }
			if (_title != null)
			{
				_panel.titleText.text = _title;
			}
			_panel.Open(_currentCrew, _autoSelectInitialCrew);

			if (_skillToggle != Skill.none)
			{
				_panel.SetToggle(_skillToggle);
			}

			if (_currentCrewIsSelected)
			{
				_panel._selectedCrew = _currentCrew;
				_panel.UpdateCrewSelection();
			}
		}
	}
}
