/*
 * Shows a scrolling list of crew that the player can filter, sort and pick from. A caller
 * configures the panel through the nested Builder, whose Show copies the settings onto the panel
 * and calls Open. Open wires the skill toggles and the search controls, subscribes to crew count
 * changes and runs RefreshList. RefreshList filters crew into _candidateCrew through CanShowCrew,
 * orders them with _sortCandidates, then hands the panel to the virtual list as its source. The
 * virtual list then calls Count, PrefabAt and SetItem to fill the visible cells. The selected crew
 * is tracked in _selectedCrew and _selectedCrewCard and is pushed to the visible cards through
 * EachCrewCard.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SelectCrewPanel : UIReactionRoot, VirtualList.IListSource, VirtualList.IPrefabSource
{
	/// <summary>
	/// Comparison used by _defaultSort: a negative result puts c1 first, a positive result puts c2
	/// first.
	/// </summary>
	public delegate int CrewSorter(Crew c1, Crew c2);

	/// <summary>
	/// Checked first in CanShowCrew; returning false hides the crew in every mode, including search
	/// and buy-back.
	/// </summary>
	public delegate bool CrewFilter(Crew crew);

	/// <summary>
	/// Gives the number that orders crew when a skill toggle is on and the panel has no dropdown;
	/// Show falls back to EvaluateSkillDefault when none is set.
	/// </summary>
	public delegate float CrewSkillEvaluator(Crew crew, Skill skill);

    /// <summary>
    /// When set, replaces the account's owned crew as the base list in PopulateCandidates.
    /// </summary>
    public delegate List<Crew> CrewSource();
    
    /// <summary>
    /// Collects options in its own fields; nothing reaches the panel until Show is called.
    /// </summary>
    public class Builder
	{
		private Crew _currentCrew;

		private Action<Crew> _onSelected;

		private CrewFilter _crewFilter;

		private CrewSorter _crewSorter;

		private bool _forceSortbyToggleSkill;

		private Action<CrewCard> _cardDecorator;

		private Action _onClose;

		private CrewSkillEvaluator _skillEvaluator;

		private Skill[] _forceSkillDisplays;

		private IEnumerable<Crew> _extraCrew;

		/// <summary>
		/// Open then selects the crew through SelectCrew, so _onSelected fires, falling back to the
		/// first candidate when no crew is given.
		/// </summary>
		private bool _autoSelectInitialCrew;

		/// <summary>
		/// Marks the current crew as selected directly after Open, without calling _onSelected.
		/// </summary>
		private bool _currentCrewIsSelected;

		private bool _showCloseButton;

		private bool _useDeselect;

		private bool _showActiveStatus;

		private bool _showOverflow;

		private Skill _skillToggle;

		private string _title;

        private CrewSource _crewSource;

		private readonly SelectCrewPanel _panel;

		public Builder(SelectCrewPanel panel)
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

		/// <summary>
		/// The value is stored as the panel's forced toggle sort flag, which _sortCandidates reads
		/// only when there is no active search and no dropdown.
		/// </summary>
		public Builder ForceSortByToggle(bool useDefaultSort = true)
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

		/// <summary>
		/// Uses the crew's trimmed value for the skill.
		/// </summary>
		public static float EvaluateSkillDefault(Crew crew, Skill skill)
		{
			return crew.GetSkillValue(skill, trim: true);
		}

		public static float EvaluateSkillMaxProficiency(Crew crew, Skill skill)
		{
			// Crew without the skill score 0, so they sort below any crew that has it.
			return (!crew.HasSkill(skill)) ? 0f : crew.GetSkill(skill).range_max;
		}

		public static float EvaluateSkillCombined(Crew crew, Skill skill)
		{
			// Adds range_max to the trimmed skill value; for example range_max 40 with a trimmed
			// value of 500 scores 540.
			return (!crew.HasSkill(skill)) ? 0f : ((float)crew.GetSkill(skill).range_max + crew.GetSkillValue(skill, trim: true));
		}

        public Builder SetCrewSource(CrewSource crewSource)
        {
            _crewSource = crewSource;
            return this;
        }

		/// <summary>
		/// Settings must be copied before Open, because the RefreshList call inside Open reads the
		/// filter, sorter, evaluator and source. Open moves _toggledSkill into _lastToggledSkill
		/// and resets it to none, so the default toggle is applied again afterwards through
		/// SetToggle.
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
			_panel._skillValueEvaluator = (_skillEvaluator ?? EvaluateSkillDefault);
			_panel._extraCrew = _extraCrew;
			_panel._forceSortByToggle = _forceSortbyToggleSkill;
            // The source is only overwritten when one is given, so a source from an earlier Show
            // stays in effect.
            if (_crewSource != null)
            {
                _panel._crewSource = _crewSource;
            }

			if (_panel.closeBtn != null)
			{
				_panel.closeBtn.gameObject.SetActive(_showCloseButton);
			}
			if (_title != null)
			{
				_panel.titleText.text = _title;
			}
			_panel.Open(_currentCrew, _autoSelectInitialCrew);
			// Runs after Open so that the toggle turns on against a list that has already been
			// built; the toggle change rebuilds the dropdown and refreshes the list.
			if (_skillToggle != 0)
			{
				_panel.SetToggle(_skillToggle);
			}
			// Open cleared the selection, so this sets it again without firing _onSelected and
			// only updates the visible cards.
			if (_currentCrewIsSelected)
			{
				_panel._selectedCrew = _currentCrew;
                _panel.UpdateCrewSelection();
            }
        }
    }

	public VirtualList.AbstractVirtualList crewList;
    
	public Button infoButton;
    
	public CanvasGroup canvasGroup;

    public GameObject buttonContainer;

    //Close button
    public Button closeBtn;
    
    public CanvasGroup buttonGroup;

    #region skill_toggles
    [SerializeField]
    public ToggleGroup skillToggleGroup;
    
    public Toggle skillToggleCommand;
    
    public Toggle skillToggleDiplomacy;
    
    public Toggle skillToggleEngineering;
    
    public Toggle skillToggleSecurity;
    
    public Toggle skillToggleMedicine;
    
    public Toggle skillToggleScience;
    
    /// <summary>
    /// The skill whose toggle is on, or Skill.none. It decides the skill filter in CanShowCrew and
    /// which set of options the dropdown offers.
    /// </summary>
    private Skill _toggledSkill;

    /// <summary>
    /// Keeps the most recent real skill, because OnSkillToggleValueChanged never sets it back to
    /// none; the forced toggle sort filters and scores by it.
    /// </summary>
    private Skill _lastToggledSkill;

    #endregion

    #region search
    public CanvasGroup searchGroup;

    public Button searchBtn;

    public Button clearSearchBtn;

    public Button exitSearchBtn;

    public Dropdown dropdown;

    public InputField searchInputField;



    #endregion

    public TextMeshProUGUI titleText;

    public bool showButtons;
    
    public Button deselectBtnPrefab;
    
    private bool _useDeselect;

    /// <summary>
    /// 1 when a deselect row sits above the crew, otherwise 0; list indexes are shifted by this
    /// amount.
    /// </summary>
    private int _crewStartIndex;
    
    private bool _showActiveStatus;
    
    private bool _showOverflow;

    /// <summary>
    /// While set, only buy-back crew are shown and _sortCandidates leaves them in source order.
    /// </summary>
    private bool _buyBackToggle;

    private bool _forceSortByToggle;

    private Crew _selectedCrew;

    private Action<Crew> _onSelected;

    private Action<CrewCard> _cardDecorator;

    private Action _onClose;

    private CrewFilter _crewFilter;

    private CrewSorter _crewSorter;

    private CrewSource _crewSource;

    private CrewSkillEvaluator _skillValueEvaluator;
    
    private IEnumerable<Crew> _extraCrew;

    private Skill[] _forceSkillDisplay;

    /// <summary>
    /// Filtered and sorted crew; AllCrew exposes this list itself, and the forced toggle sort
    /// replaces it with a new list.
    /// </summary>
    private List<Crew> _candidateCrew = new List<Crew>();
    public List<Crew> AllCrew
    {
        get {return _candidateCrew;}
    }

    /// <summary>
    /// Index in _candidateCrew passed to the last SelectCrew call, or -1 when that crew was not a
    /// candidate; used by the next, previous and reselect navigation.
    /// </summary>
    private int _lastSelectedIndex;

    private bool _searchFieldActive;

    /// <summary>
    /// Parallel to the dropdown's option list, so the dropdown index selects the comparer directly.
    /// </summary>
    private Comparison<Crew>[] _sortingOptions;

    //remember selected values for sorting dropdowns
    private int _selectedSkillSortMethod;
    private int _selectedAllSortMethod;

	/// <summary>
	/// Assigned in UpdateCardSelection whenever a visible card shows _selectedCrew.
	/// </summary>
	private CrewCard _selectedCrewCard;

	private void Start()
	{
		// The close listener is added once here, while Open adds its listeners on every call.
		crewList.transform.ClearChildren();
		if (closeBtn != null)
		{
			closeBtn.onClick.AddListener(OnCloseClick);
		}
	}

	public void SetBuyBackMode(bool b)
	{
		// Triggers a full refilter, resort and redraw, with the scroll reset to the top.
		_buyBackToggle = b;
		RefreshList( true, true, true, true );
	}

	public void Open(Crew initialCrew, bool autoSelectInitialCrew)
	{
		// Saves the skill given by the Builder before the reset, so the forced toggle sort still
		// knows it.
		_lastToggledSkill = _toggledSkill;
		_toggledSkill = Skill.none;
		// Built while _toggledSkill is none, so the dropdown starts with the general sort options.
		_createSortingDropDown();
		if (buttonContainer != null)
		{
			buttonContainer.SetActive(showButtons);
		}
		if (skillToggleCommand != null)
		{
			skillToggleCommand.isOn = false;
			// Turning the toggle off before adding the listener keeps this new listener from
			// firing for the reset.
			skillToggleCommand.onValueChanged.AddListener(delegate
			{
				OnSkillToggleValueChanged();
			});
		}
		if (skillToggleDiplomacy != null)
		{
			skillToggleDiplomacy.isOn = false;
			skillToggleDiplomacy.onValueChanged.AddListener(delegate
			{
				OnSkillToggleValueChanged();
			});
		}
		if (skillToggleEngineering != null)
		{
			skillToggleEngineering.isOn = false;
			skillToggleEngineering.onValueChanged.AddListener(delegate
			{
				OnSkillToggleValueChanged();
			});
		}
		if (skillToggleSecurity != null)
		{
			skillToggleSecurity.isOn = false;
			skillToggleSecurity.onValueChanged.AddListener(delegate
			{
				OnSkillToggleValueChanged();
			});
		}
		if (skillToggleMedicine != null)
		{
			skillToggleMedicine.isOn = false;
			skillToggleMedicine.onValueChanged.AddListener(delegate
			{
				OnSkillToggleValueChanged();
			});
		}
		if (skillToggleScience != null)
		{
			skillToggleScience.isOn = false;
			skillToggleScience.onValueChanged.AddListener(delegate
			{
				OnSkillToggleValueChanged();
			});
		}

        if (searchBtn != null)
        {
            searchBtn.onClick.AddListener(_showSearchGroup);
            clearSearchBtn.onClick.AddListener(_clearSearch);
            exitSearchBtn.onClick.AddListener(_hideSearchGroup);
            searchInputField.onEndEdit.AddListener(_searchValueChanged);
            // If the window had previously been opened with a search containing contents, we need to clear it
            if (_searchFieldActive)
            {
                searchInputField.text = string.Empty;
                _searchFieldActive = false;
                searchGroup.gameObject.SetActive(false);
                buttonGroup.gameObject.SetActive(true);
            }
        }

        // Reset again because turning off the toggles above can run OnSkillToggleValueChanged
        // through listeners added by an earlier Open.
        _toggledSkill = Skill.none;
		// Must be set before RefreshList, since Count and SetItem offset by it.
		_crewStartIndex = ((_useDeselect && deselectBtnPrefab != null) ? 1 : 0);

		AddOnDeleteListener();
		// Clearing first keeps SelectCrew from returning early when the initial crew equals the
		// previous selection.
		ClearSelectedCrew();

        RefreshList( true, true, true, false);

        if (autoSelectInitialCrew)
		{
			// If there is no crew and no candidates, SelectCrew receives null while the selection
			// is already null and returns early.
			if(initialCrew == null && _candidateCrew.Count > 0)
			{
				initialCrew = _candidateCrew[0];
			}
			SelectCrew(initialCrew, playerDriven: false);
		}
		// UpdateCardDecoration only acts while this is true.
		Entered = true;
	}

    public void SelectFirstCandidate()
    {
        // Not player driven, so no voice clip plays.
        if(_candidateCrew.Count > 0)
            SelectCrew(_candidateCrew[0], false);
    }

    public void SelectNextCandidate()
    {
        // Wraps around: with 5 candidates and last index 4, the selection moves to index 0; a last
        // index of -1 also moves to index 0.
        if (_lastSelectedIndex + 1 < _candidateCrew.Count)
        {
            SelectCrew( _candidateCrew[ _lastSelectedIndex + 1 ] );
        }
        else
        {
            SelectCrew( _candidateCrew[0] );   
        }
    }
    
    public void SelectPrevCandidate()
    {
        // From index 0, or from -1, the selection wraps to the last candidate.
        if (_lastSelectedIndex - 1 >= 0 && _lastSelectedIndex - 1 < _candidateCrew.Count)
        {
            SelectCrew( _candidateCrew[ _lastSelectedIndex - 1 ] );
        }
        else
        {
            SelectCrew( _candidateCrew[ _candidateCrew.Count - 1 ] );
        }
    }

    public void ForceUseDefault(bool useSortByToggle)
    {
        // Only stores the flag; the order changes at the next sort.
        _forceSortByToggle = useSortByToggle;
    }
    
    public void ReselectLastIndex( )
    {
        int cnt = _candidateCrew.Count;
        
        if( cnt == 0 || _lastSelectedIndex < 0)
            return;
        
            // Clamps to the end of the list: with a last index of 7 and 5 candidates, index 4 is
            // selected.
            if (cnt <= _lastSelectedIndex)
        {
            SelectCrew( _candidateCrew[ cnt - 1 ], false );
        }
        else
        {
            SelectCrew( _candidateCrew[ _lastSelectedIndex ], false );
        }
        
        
    }
    
    #region search
    
    private void _showSearchGroup()
    {
        // Swaps the button group for the search group and refreshes, so CanShowCrew switches to
        // search matching.
        _searchFieldActive = true;
        searchGroup.gameObject.SetActive(true);
        buttonGroup.gameObject.SetActive(false);
        _searchValueChanged( string.Empty );
    }

    private void _hideSearchGroup()
    {
        // Restores the button group; with the flag cleared, the refresh goes back to the normal
        // filters.
        _searchFieldActive = false;
        searchGroup.gameObject.SetActive(false);
        buttonGroup.gameObject.SetActive(true);
        _searchValueChanged( string.Empty );
    }

    private void _clearSearch()
    {
        searchInputField.text = string.Empty;
        _searchValueChanged( string.Empty );
    }

    private void _searchValueChanged(string newValue)
    {     
        // Clean up any smart quotes because they're not allowed in game strings
        searchInputField.text = ReplaceSmartQuotes( searchInputField.text );
        // A full refresh with the scroll reset, so results start at the top.
        RefreshList( true, true, true, true );
    }

    public static string ReplaceSmartQuotes(string s)
    {
        // Each curly quote maps to one character, so the string length does not change; for
        // example "Rock’s" becomes "Rock's".
        char[] cArray = s.ToCharArray();
        for ( int i = 0; i < s.Length; ++i )
        {
            char c = cArray[i];
            if ( c == '\u2018' || c == '\u2019' )
            {
                cArray[i] = '\'';
            }
            if ( c == '\u201c' || c == '\u201d' )
            {
                cArray[i] = '\"';
            }
        }
        return new string(cArray);
    }

    #endregion
    
    #region sorting
    
    private void _createSortingDropDown()
    {
        if( dropdown == null)
            return;
        
        var options = new List<string>();

        // Labels and comparers are built in the same order, so dropdown index n runs
        // _sortingOptions[n].
        dropdown.ClearOptions();
        
        if (_toggledSkill == Skill.none)
        {
            options.Add(LanguageManager.Get("CrewDetailsSortDefault"));
            options.Add(LanguageManager.Get("CrewDetailsSortLevel"));
            options.Add(LanguageManager.Get("CrewDetailsSortRarity"));    
            options.Add(LanguageManager.Get("CrewDetailsSortAlphabetical"));    
            options.Add(LanguageManager.Get("Immortalized"));    
            _sortingOptions = new Comparison<Crew>[]
            {
                _defaultSort,
                _sortCrewByLevel,
                _sortCrewByRarity,
                _sortAlphabetical,
                _sortCrewByImmortalized
            };
        }
        else
        {
            options.Add(LanguageManager.Get("CrewDetailsSortSkillBase"));
            options.Add(LanguageManager.Get("CrewDetailsSortSkillProficiency"));
            options.Add(LanguageManager.Get("CrewDetailsSortSkillCombined"));    
            _sortingOptions = new Comparison<Crew>[]
            {
				_sortCrewByBase,
				_sortCrewByProficiency,
				_sortCrewByCombined
            };
        }

        dropdown.AddOptions(options);
        // Removing the old listeners first keeps repeated rebuilds from stacking
        // HandleDropdownChange calls.
        dropdown.onValueChanged.RemoveAllListeners();
        dropdown.onValueChanged.AddListener(HandleDropdownChange);

        // Each mode restores its own remembered choice; because the listener is already attached,
        // setting a different value can run HandleDropdownChange.
        if (_toggledSkill == Skill.none)
        {
            dropdown.value = _selectedAllSortMethod;
        }
        else
        {
            dropdown.value = _selectedSkillSortMethod;
        }
        dropdown.RefreshShownValue();
    }

    public void ClearAllFilters()
    {
        // Hiding the search group refreshes the list, and ResortCrew refreshes it again with the
        // current sort before the general sort index is reset to default.
        _hideSearchGroup();
        ResortCrew(false);

        _selectedAllSortMethod = 0;
        // Sorts in place without redrawing or updating the dropdown's shown value.
        _sortCandidates();
    }

    private void _sortCandidates()
    {
        // The order of checks sets priority: buy-back mode leaves source order, search always uses
        // the default sort, and a dropdown choice beats the forced and toggle sorts.
        if (_buyBackToggle)
        {
            return;
        }
        if (_searchFieldActive)
        {
            _candidateCrew.Sort(_defaultSort); // Sort is always default in search
        }
        else if (dropdown != null)
        {
            if (_toggledSkill == Skill.none)
            {
                // Relies on _sortingOptions matching the current mode; for example a skill-mode
                // index of 2 picks _sortCrewByCombined.
                _candidateCrew.Sort(_sortingOptions[_selectedAllSortMethod]);
            }
            else
            {
                _candidateCrew.Sort(_sortingOptions[_selectedSkillSortMethod]);
            }
        }
        else if (_forceSortByToggle)
		{
			// Builds a new list that holds only crew having _lastToggledSkill, so
			// SortBySelectedSkillAndProficiency can read that skill for every crew.
			_candidateCrew = FilterCrewBy(_candidateCrew, _lastToggledSkill);
			_candidateCrew.Sort(SortBySelectedSkillAndProficiency);
		}
		else if (_toggledSkill != 0)
		{
			_candidateCrew.Sort((Crew c1, Crew c2) => CrewSkillSorter(c1, c2, _toggledSkill, _skillValueEvaluator));
		}
		else
		{
			_candidateCrew.Sort(_defaultSort);
		}
    }

	private List<Crew> FilterCrewBy(List<Crew> crew, Skill skill)
	{
		List<Crew> list = new List<Crew>();
		foreach (Crew item in crew)
		{
			// Keeps crew whose GetSkill result is not null and preserves their order.
			if (item.GetSkill(skill) != null)
			{
				list.Add(item);
			}
		}
		return list;
	}

	private void HandleDropdownChange(int index)
    {
        // Stores the index for the current mode only, so switching skill toggles on and off
        // restores each mode's last choice.
        if (_toggledSkill == Skill.none)
        {
            _selectedAllSortMethod = index; 
        }
        else
        {
            _selectedSkillSortMethod = index;
        }
        // Reorders without refiltering, then scrolls to the top and redraws.
        _sortCandidates();
        crewList.scrollRect.verticalNormalizedPosition = 1;
        ListCrew();
    }


    //sort by level
    private int _sortCrewByLevel(Crew c1, Crew c2)
    {
        // Overflow crew go last, then higher level first, then higher max rarity first; anything
        // else ties.
        if (c1.InOverFlow && !c2.InOverFlow)
            return 1;
        if (!c1.InOverFlow && c2.InOverFlow)
            return -1;
        
        if (c1.level > c2.level)
            return -1;
        if (c2.level > c1.level)
            return 1;

        if (c1.maxRarity > c2.maxRarity)
            return -1;
        if (c2.maxRarity > c1.maxRarity)
            return 1;
        
        return 0;
    }

    private int _defaultSort(Crew c1, Crew c2)
    {
        // With no caller sorter every pair ties, and List.Sort does not keep the order of ties.
        if (_crewSorter == null)
            return 0;
        
        return _crewSorter(c1, c2);
    }

    //sort by name
    private int _sortAlphabetical(Crew c1, Crew c2)
    {
        // Overflow crew go last, then order by short name, then full name, both with
        // string.Compare, then higher level first.
        if (c1.InOverFlow && !c2.InOverFlow)
            return 1;
        if (!c1.InOverFlow && c2.InOverFlow)
            return -1;

        var shortnameComp = string.Compare(c1.shortName, c2.shortName);
        if (shortnameComp != 0)
        {
            return shortnameComp;
        }

        var nameComp = string.Compare(c1.name, c2.name);
        if (nameComp != 0)
        {   
            return nameComp;
        }
        
        if (c1.level > c2.level)
            return -1;
        if (c2.level > c1.level)
            return 1;

        return 0;
    }

	private int SortBySelectedSkillAndProficiency(Crew c1, Crew c2)
	{
		int c1Value = 0;
		int c2Value = 0;
		// Unavailable crew and crew pending on a voyage score 0. Others score core plus the
		// integer mean of the range; for example core 1000 with range 100 to 251 scores 1000 + 175
		// = 1175.
		if (!c1.Available || c1.ActiveStatus == CrewActiveStatus.PendingOnVoyage)
		{
			c1Value = 0;
		}
		else
		{
			SkillValue skill = c1.GetSkill(_lastToggledSkill);
			c1Value += skill.core + (skill.range_max + skill.range_min) / 2;
		}
		if (!c2.Available || c2.ActiveStatus == CrewActiveStatus.PendingOnVoyage)
		{
			c2Value = 0;
		}
		else
		{
			SkillValue skill2 = c2.GetSkill(_lastToggledSkill);
			c2Value += skill2.core + (skill2.range_min + skill2.range_max) / 2;
		}
		// Higher score first; Crew.CompareByCoreSum settles equal scores.
		if (c1Value > c2Value)
		{
			return -1;
		}
		if (c1Value < c2Value)
		{
			return 1;
		}
		return Crew.CompareByCoreSum(c1, c2);
	}

	private int _sortCrewByBase(Crew c1, Crew c2)
	{
		// Each dropdown skill option uses the same comparer with a different evaluator, always for
		// _toggledSkill.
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

    //Sorts crew based on progress towards making them immortal
    private int _sortCrewByImmortalized(Crew c1, Crew c2)
    {
        //compare immortalized crew to the immortalized crew
        if(c1.IsImmortal() && c2.IsImmortal())
        {
            // Immortal crew go first; among immortal crew, higher max rarity comes first.
            return c2.maxRarity.CompareTo(c1.maxRarity);
        }

        if(!c1.IsImmortal() && !c2.IsImmortal())
        {
            // Among crew who are not immortal, higher progress comes first.
            float progress1 = GetImmortalizationProgress(c1);
            float progress2 = GetImmortalizationProgress(c2);

            return progress2.CompareTo(progress1);
        }
        else if(c1.IsImmortal() && !c2.IsImmortal()) //put the immortalized crew first
        {
            return -1;
        }
        if(!c1.IsImmortal() && c2.IsImmortal())
        {
            return 1;
        }
        
        return 0;
    }

    
    private float GetImmortalizationProgress(Crew crew)
    {
        float crewLevel = crew.level;
        // Above level 92, the level counts only up to 92 plus 2 for each of the first four
        // equipment slots that holds a positive value. For example, level 100 with two such slots
        // counts as min(100, 96) = 96.
        if(crewLevel > 92) 
        {
            //we need to get the amount to add to the level considering that equipment will allow levels past 92 
            float equipmentAddition = 0;
            for (int i = 0; i < 4; i++)
            {
				equipmentAddition += ((crew.equipment[i] > 0) ? 1 : 0);
            }
            crewLevel = Mathf.Min( crewLevel, 92f + equipmentAddition * 2);
        }

        float levelPercentage = (crewLevel / 100f); 
        // Example: rarity 3 of max 5 gives sqrt(4/6) ≈ 0.816, and with level 96 the result is 0.05
        // + 0.95 × 0.816 × 0.96 ≈ 0.795. The minimum is 0.05 at level 0, and the result never
        // exceeds 1.
        float rarityPercentage = Mathf.Sqrt( ( crew.rarity + 1f ) / ( crew.maxRarity + 1f ) ); // sqrt to add a bit of weight wrt to rarity
        return Mathf.Min( 1f, 0.05f + 0.95f * rarityPercentage * levelPercentage); //0.05 as a bias to make sure it's not the 0th index in sorting

    }
    
    //sort by rarity
    private int _sortCrewByRarity(Crew c1, Crew c2)
    {
        // Overflow crew go last, then higher max rarity first, then higher level first.
        if (c1.InOverFlow && !c2.InOverFlow)
            return 1;
        if (!c1.InOverFlow && c2.InOverFlow)
            return -1;
        
        if (c1.maxRarity > c2.maxRarity)
            return -1;
        if (c2.maxRarity > c1.maxRarity)
            return 1;
        
        if (c1.level > c2.level)
            return -1;
        if (c2.level > c1.level)
            return 1;
        
        return 0;
    }
    
    #endregion

	public void SetToggle(Skill skill)
	{
		// In a ToggleGroup, turning one toggle on turns the others off. The handler is also called
		// directly, and a second run changes nothing because it only refreshes when the skill
		// differs.
		_lastToggledSkill	= _toggledSkill;
		switch (skill)
		{
		case Skill.command_skill:
			skillToggleCommand.isOn = true;
			OnSkillToggleValueChanged();
			break;
		case Skill.diplomacy_skill:
			skillToggleDiplomacy.isOn = true;
			OnSkillToggleValueChanged();
			break;
		case Skill.engineering_skill:
			skillToggleEngineering.isOn = true;
			OnSkillToggleValueChanged();
			break;
		case Skill.medicine_skill:
			skillToggleMedicine.isOn = true;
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
			// Skill.none, or any skill without a toggle, clears every toggle, which sets the skill
			// back to none.
			skillToggleGroup.SetAllTogglesOff();
			OnSkillToggleValueChanged();
			break;
		}
	}

	public void Cleanup(bool retainPool = false)
	{
		// Detaching the source keeps the pooled cells, while Clear releases them; either way the
		// crew count subscription added in Open is removed.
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

    public void SetExtraCrew(IEnumerable<Crew> extraCrew)
    {
        _extraCrew = extraCrew;
        // Refilters so the new extra crew go through CanShowCrew; the scroll position is kept.
        RefreshList( true, true, true, false );
    }

	private bool CanShowCrew(Crew crew)
	{
		// Search mode skips the buy-back, availability and skill checks, but still hides buy-back
		// crew through _crewMatchSearch.
		if (_crewFilter != null && !_crewFilter(crew))
		{
			return false;
		}

        if (_searchFieldActive)
        {
            return _crewMatchSearch( crew );
        }

        if (_buyBackToggle)
        {
            return crew.inBuyBackState;
        }

        if (crew.inBuyBackState)
        {
            return false;
        }
        
		// Unavailable crew appear only when overflow display is on; the last check is the active
		// skill toggle.
		if (!crew.Available && !_showOverflow && !_buyBackToggle)
		{
			return false;
		}
		return ValidateCrewBySkill(crew, _toggledSkill);
	}

    public bool _crewMatchSearch(Crew crew )
    {
        // Buy-back crew never match a search.
        if (crew.inBuyBackState)
        {
            return false;
        }

		// Matching is case-insensitive substring matching; an empty field matches every crew not
		// in buy-back state.
		string searchString = searchInputField.text.ToLower();
		if (searchString == string.Empty)
		{
			return true;
		}
		if (crew.name.ToLower().Contains(searchString))
		{
			return true;
		}
        int traitCount = crew.traits.Count;
        ConfigFromServer _config = ConfigFromServer.Instance;
        for (int i = 0; i < traitCount; ++i)
		{
            // Trait ids are matched through their readable names, so "sci" would match a trait
            // that reads "Scientist".
            string readableTrait = _config.NameForTrait(crew.traits[i]);
			if (readableTrait.ToLower().Contains(searchString))
			{
				return true;
			}
		}
		return false;
    }

    public void PopulateCandidates()
    {
        // A caller-supplied source replaces the account's crew; extra crew are added in either
        // case.
        if (_crewSource != null)
        {
            PopulateDelegatedCrew();
        }
        else
        {
            PopulateDefaultCrew();
        }
    }

    private void PopulateDelegatedCrew()
    {
        // The candidate list is cleared and refilled in place; extra crew are appended after the
        // source crew, and sorting reorders them later.
        List<Crew> allCrew = _crewSource();
        _candidateCrew.Clear();
        for (int i= 0; i < allCrew.Count; i++)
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

    private void PopulateDefaultCrew()
    {
        // Reads the account's owned crew each time, so a refresh picks up changes in that list.
        List<OwnedCrew> allCrew = Account.Instance.character.crew;
        _candidateCrew.Clear();
        for (int i= 0; i < allCrew.Count; i++)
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

    public void ResortCrew(bool onlyOnNoSkill)
    {
        // With true, the refresh is skipped while a skill toggle is on; the scroll position is
        // never reset.
        if (!onlyOnNoSkill || _toggledSkill == Skill.none)
        {
            RefreshList(true, true, true, false);
        }
    }
    
    private void OnSkillToggleValueChanged()
    {
        Toggle anActiveToggle = null;
        var activeToggles = skillToggleGroup.ActiveToggles().GetEnumerator();
        // Takes the first toggle that is on; when none is on, the skill becomes none.
        while (activeToggles.MoveNext() && anActiveToggle == null)
        {
            if (activeToggles.Current.isOn)
            {
                anActiveToggle = activeToggles.Current;
            }
        }

        Skill skill;
        if (anActiveToggle == skillToggleCommand)
        {
            skill = Skill.command_skill;
        }
        else if (anActiveToggle == skillToggleDiplomacy)
        {
            skill = Skill.diplomacy_skill;
        }
        else if (anActiveToggle == skillToggleEngineering)
        {
            skill = Skill.engineering_skill;
        }
        else if (anActiveToggle == skillToggleSecurity)
        {
            skill = Skill.security_skill;
        }
        else if (anActiveToggle == skillToggleMedicine)
        {
            skill = Skill.medicine_skill;
        }
        else if (anActiveToggle == skillToggleScience)
        {
            skill = Skill.science_skill;
        }
        else
        {
            skill = Skill.none;
        }
        // Only real skills are remembered, so turning a toggle off keeps _lastToggledSkill for the
        // forced sort.
        if (skill != Skill.none)
        {
            _lastToggledSkill = skill;
        }
        if (_toggledSkill != skill)
        {
            _toggledSkill = skill;
            // The dropdown must be rebuilt before the refresh, so that _sortingOptions matches the
            // new mode when _sortCandidates indexes it.
            _createSortingDropDown();
            RefreshList( true, true, true, true );
        }
    }

    public void UpdateCrewFavorites()
    {
        // Reorders and redraws the current candidates without refiltering them.
        RefreshList( false, true, true, false );
    }

    private void RefreshList(bool filter, bool sort, bool draw, bool resetScroll)
    {
        // The steps run in a fixed order: the sort works on the freshly filtered list, and drawing
        // shows the sorted result.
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

    private int CrewSkillSorter(Crew c1, Crew c2, Skill aSkill, CrewSkillEvaluator eval)
    {
        // Overflow crew always go last. Without a skill, order is max rarity, then rarity, then
        // level, all descending, with symbol as the final reversed tiebreak.
        if (c1.InOverFlow && !c2.InOverFlow)
            return 1;
        if (!c1.InOverFlow && c2.InOverFlow)
            return -1;
        
        switch (aSkill)
        {
            case Skill.none:
            {
                int defRarityComp = c2.maxRarity.CompareTo(c1.maxRarity);
                if (defRarityComp != 0)
                {
                    return defRarityComp;
                }

                int defRarityComp2 = c2.rarity.CompareTo(c1.rarity);
                if (defRarityComp2 != 0)
                {
                    return defRarityComp2;
                }

                int defLevelComp = c2.level.CompareTo(c1.level);
                if (defLevelComp != 0)
                {
                    return defLevelComp;
                }
                int defSymComp = c2.symbol.CompareTo(c1.symbol);
                return defSymComp;
            }
            default:
            {
                // Higher evaluator value first; for example 540 against 300 gives
                // 300.CompareTo(540) = -1, so c1 comes first. Ties fall back to reversed symbol
                // order.
                float c1Val = eval(c1, aSkill);
                float c2Val = eval(c2, aSkill);

                int skillValCompare = c2Val.CompareTo(c1Val);
                if (skillValCompare != 0)
                {
                    return skillValCompare;
                }
                int symbolCompare = c2.symbol.CompareTo(c1.symbol);
                return symbolCompare;
            }
        }
    }

    public bool ValidateCrewBySkill(Crew crew, Skill aSkill)
    {
        // Skill.none and positive trimmed values pass. Otherwise only a crew with id -1 whose
        // AvatarSkills contain the enum name, such as "science_skill", passes.
        if (aSkill != Skill.none && crew.GetSkillValue(aSkill, trim: true) <= 0f)
        {
            if (crew.id == -1 && crew.AvatarSkills.Contains(aSkill.ToString()))
            {
                return true;
            }
            return false;
        }
        return true;
    }
    
    //Feed data to list - called after all sorting and filtering has been done
    private void ListCrew()
    {
        // Setting the panel as source makes the virtual list pull Count, PrefabAt and SetItem for
        // its visible cells.
        crewList.SetSource(this);
    }
    
    //Sets the list scroll back to top when list is opened or re-sorted
    private void ResetScroll()
    {
        // HandleDropdownChange sets the same value inline.
        crewList.scrollRect.verticalNormalizedPosition = 1;
    }

	private void UpdateCrewCard(CrewCard card, Crew crew)
	{
		card.showActiveStatus = _showActiveStatus;
		card.crew = crew;
		// Cells are reused, so the previous crew's click listener is removed before the new one is
		// bound to this crew.
		card.button.onClick.RemoveAllListeners();
		if (crew != null)
		{
			card.button.onClick.AddListener(delegate
			{
				SelectCrew(crew);
			});
		}
		// Selection state is applied before the decorator runs, so the decorator sees it.
		UpdateCardSelection(card);
		if (_cardDecorator != null)
		{
			_cardDecorator(card);
		}
        if (_forceSkillDisplay != null)
        {
	        // Skills fill card slots in array order; for example [science, command] puts science
	        // in slot 0.
	        for (int i = 0; i < _forceSkillDisplay.Length; i++)
	        {
		        card.ShowSkillAtIndex(_forceSkillDisplay[i], i); 
	        }
        }
	}

	public void UpdateCardDecoration()
	{
		// Only the visible cells are decorated again; the rest get decorated in UpdateCrewCard as
		// they scroll into view.
		if (Entered && _cardDecorator != null)
		{
			EachCrewCard(_cardDecorator);
		}
	}

	private void UpdateCrewSelection()
	{
		EachCrewCard(UpdateCardSelection);
	}

	private void EachCrewCard(Action<CrewCard> action)
	{
		// Walks the virtual list's visible index window, which includes the deselect row offset.
		// Empty cells and cells without a CrewCard, such as the deselect button, are skipped.
		int startIndex = crewList.StartIndex;
		int endIndex = crewList.EndIndex;
		for (int i = startIndex; i < endIndex; ++i)
		{
			GameObject cell = crewList.GetCell(i);
			if (cell == null)
			{
				continue;
			}
			CrewCard component = cell.GetComponent<CrewCard>();
			if (component != null)
			{
				action.Invoke(component);
			}
		}
	}

	private void UpdateCardSelection(CrewCard card)
	{
		// Compared by reference. The selected card is made non-interactable, so clicking it again
		// does nothing.
		if (card.crew == _selectedCrew)
		{
			_selectedCrewCard = card;
			card.button.interactable = false;
			card.selected = true;
		}
		else
		{
			card.button.interactable = true;
			card.selected = false;
		}
	}

    public void ActivateImmortalBg()
    {
        // Uses the card last matched in UpdateCardSelection.
        _selectedCrewCard.immortalImg.gameObject.SetActive(true);
    }

	public void SelectCrew(Crew crew, bool playerDriven = true)
	{
		// Updated before the early return, so navigation follows reselecting the same crew; the
		// index is -1 for null or for crew not in the list.
		_lastSelectedIndex = _candidateCrew.IndexOf(crew);
		if (_selectedCrew == crew)
		{
			return;
		}
		ClearSelectedCrew();
		_selectedCrew = crew;
		UpdateCrewSelection();
		// The callback runs after the cards show the new selection and receives null on deselect.
		if (_onSelected != null)
		{
			_onSelected(crew);
		}
		if (_selectedCrew == null)
		{
			ClearSelectedCrew();
		}
		else if (playerDriven)
		{
			crew.PlayVOClip("hero");
		}
	}

	public void OnCloseClick()
	{
        // Clearing the search here means the next Open starts without a text filter.
        if (_searchFieldActive)
        {
            _clearSearch();
            _hideSearchGroup();
        }
		if (_onClose != null)
		{
			_onClose();
		}
		// Stops UpdateCardDecoration until the next Open.
		Entered = false;
	}

	public void ClearSelection()
	{
		// The card is reset before the crew; this requires a card to have been matched as
		// selected.
		ClearSelectedCrewCard();
		ClearSelectedCrew();
	}

	private void ClearSelectedCrewCard()
	{
		_selectedCrewCard.button.interactable = true;
		_selectedCrewCard.selected = false;
		_selectedCrewCard = null;
	}

	private void ClearSelectedCrew()
	{
		_selectedCrew = null;
	}

	private void AddOnDeleteListener()
	{
		var character = Account.Instance.character;
		// Removing before adding keeps only one subscription however often Open runs.
		character.CrewCountChanged -= OnCrewCountChanged;
		character.CrewCountChanged += OnCrewCountChanged;
	}

	private void OnCrewCountChanged()
	{
		// Refilters the list when crew are added or removed, without moving the scroll position.
		RefreshList( true, true, true, false);
	}

	public int Count
	{
		// Includes the deselect row; for example 10 candidates with the row count as 11.
		get { return _candidateCrew.Count + _crewStartIndex; }
	}

	public void SetItem(GameObject view, int index)
	{
		// With a deselect row, index 0 binds a button that selects null, and index 3 shows
		// candidate 2.
		if (index < _crewStartIndex)
		{
			Button b = view.GetComponent<Button>();
			b.onClick.RemoveAllListeners();
			b.onClick.AddListener(delegate
			{
				SelectCrew(null);
			});
		}
		else
		{
			
            Crew crew = _candidateCrew[index - _crewStartIndex];
			CrewCard card = view.GetComponent<CrewCard>();
			UpdateCrewCard(card, crew);
		}
	}

	public GameObject PrefabAt(int index)
	{
		// The deselect prefab is used for the leading row; crew rows return null and leave the
		// prefab choice to the virtual list.
		return (index < _crewStartIndex) ? deselectBtnPrefab.gameObject : null;
	}

	public static Builder Build(SelectCrewPanel panel)
	{
		// Entry point for configuration, for example Build(panel).Title(t).OnSelected(f).Show().
		return new Builder(panel);
	}
}
