/*
 * Shows one crew member on a card: name, level, full-body image, rarity, immortal mark, tired
 * background, skills and busy status. Setting crew subscribes UpdateCrewUI to that crew's Changed
 * event, so the card redraws whenever a load changes the crew. The event is detached when the card
 * is given another crew or destroyed. UpdateMutableCrewUI redraws only the parts that a skill
 * modifier, a forced skill or tiredness can change.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CrewCard : MonoBehaviour
{
	public Button button;
	public TextMeshProUGUI crewName;
	public TextMeshProUGUI level;
	public TextMeshProUGUI traitTxt;
	public TextMeshProUGUI statusTxt;
	public WebSprite fullBody;
	public RarityDisplay rarityDisplay;
	public SkillDisplay[] skillDisplays = new SkillDisplay[0];
	public Image cardBackground;
	public Image immortalImg;
	public Image tiredBG;
	public GameObject selectedGroup;
	public GameObject equippedGroup;
	public bool showActiveStatus;

	public event Action OnCrewSet;

	private Crew _crew;
	private bool _selected;
	private bool _equipped;
	private Func<Crew, Skill, int> _skillModifier;
	/// <summary>
	/// Maps a display index to a skill that replaces the sorted skill at that position; entries
	/// stay until the card is destroyed.
	/// </summary>
	private readonly Dictionary<int, Skill> _forcedSkills = new Dictionary<int, Skill>();

	public Crew crew
	{
		get { return _crew; }
		set
		{
			// Detaching from the old crew keeps its later changes from redrawing this card.
			if (_crew != null)
			{
				_crew.Changed -= UpdateCrewUI;
			}
			_crew = value;
			if (_crew != null)
			{
				_crew.Changed += UpdateCrewUI;
			}
			if (traitTxt != null)
			{
				traitTxt.text = string.Empty;
			}
			UpdateCrewUI();
			if (OnCrewSet != null)
			{
				OnCrewSet();
			}
		}
	}

	private void OnDestroy()
	{
		if (_crew != null)
		{
			_crew.Changed -= UpdateCrewUI;
		}
	}

	public bool selected
	{
		get { return _selected; }
		set
		{
			_selected = value;
			if (selectedGroup != null)
			{
				selectedGroup.SetActive(value);
			}
		}
	}

	public bool equipped
	{
		get { return _equipped; }
		set
		{
			_equipped = value;
			if (equippedGroup != null)
			{
				equippedGroup.SetActive(value);
			}
		}
	}

	// a modifier shows the crew's skills as a context changes them; null shows them as they are
	public void SetSkillModifier(Func<Crew, Skill, int> modifier)
	{
		_skillModifier = modifier;
		UpdateMutableCrewUI();
	}

	public void ShowSkillAtIndex(Skill skill, int index)
	{
		_forcedSkills[index] = skill;
		UpdateMutableCrewUI();
	}

	public void SetStatus(string status)
	{
		if (statusTxt != null)
		{
			statusTxt.gameObject.SetActive(!string.IsNullOrEmpty(status));
			statusTxt.text = status;
		}
	}

	public void SetCardColor(Color color)
	{
		if (cardBackground != null)
		{
			cardBackground.color = color;
		}
	}

	// lists the crew's traits with the given ones marked
	public void HighlightTraits(List<string> highlighted)
	{
		if (traitTxt == null || _crew == null)
		{
			return;
		}
		var text = new StringBuilder();
		for (int i = 0; i < _crew.traits.Count; i++)
		{
			string trait = _crew.traits[i];
			string traitName = ConfigFromServer.Instance.NameForTrait(trait);
			if (text.Length > 0)
			{
				text.Append(", ");
			}
			// Highlighted traits are wrapped in bold rich-text tags.
			text.Append(highlighted != null && highlighted.Contains(trait) ? "<b>" + traitName + "</b>" : traitName);
		}
		traitTxt.text = text.ToString();
	}

	public void UpdateMutableCrewUI()
	{
		if (tiredBG != null)
		{
			tiredBG.gameObject.SetActive(_crew != null && _crew.Tired);
		}
		UpdateSkills();
		UpdateActiveStatus();
	}

	private void UpdateCrewUI()
	{
		if (crewName != null)
		{
			// shortName is preferred; the full name is used when it is null.
			crewName.text = _crew == null ? string.Empty : (_crew.shortName ?? _crew.name);
		}
		if (level != null)
		{
			level.text = _crew == null ? string.Empty : _crew.level.ToString();
		}
		if (fullBody != null)
		{
			fullBody.ImageRef = _crew == null ? null : _crew.full_body;
		}
		if (rarityDisplay != null && _crew != null)
		{
			rarityDisplay.SetRarity(_crew.rarity, _crew.maxRarity);
		}
		if (immortalImg != null)
		{
			immortalImg.gameObject.SetActive(_crew != null && _crew.IsImmortal());
		}
		UpdateMutableCrewUI();
	}

	private void UpdateSkills()
	{
		SkillEntry[] entries = _crew == null ? new SkillEntry[0] : _crew.GetSkillEntries(true);
		for (int i = 0; i < skillDisplays.Length; i++)
		{
			SkillDisplay display = skillDisplays[i];
			if (display == null)
			{
				continue;
			}
			Skill skill;
			if (!_forcedSkills.TryGetValue(i, out skill))
			{
				// Without a forced skill, display i shows the i-th skill in sorted order; displays
				// past the crew's skill count are hidden.
				skill = i < entries.Length ? entries[i].skill : Skill.none;
			}
			bool shown = _crew != null && skill != Skill.none;
			display.gameObject.SetActive(shown);
			if (shown)
			{
				// The modifier's value replaces the shown value, which otherwise is the core plus
				// mid-range, rounded down.
				int value = _skillModifier != null ? _skillModifier(_crew, skill) : (int)_crew.GetSkillValue(skill, true);
				display.Set(skill, value);
			}
		}
	}

	private void UpdateActiveStatus()
	{
		if (!showActiveStatus || _crew == null)
		{
			return;
		}
		// Shuttle or voyage status takes precedence over a battle-station assignment.
		if (!_crew.ActiveIdle)
		{
			SetStatus(LanguageManager.Get(_crew.ActiveStatus == CrewActiveStatus.OnVoyage ? "CrewOnVoyage" : "CrewOnShuttle"));
		}
		else if (!_crew.PassiveIdle)
		{
			SetStatus(LanguageManager.Get("CrewInBattleStation"));
		}
		else
		{
			SetStatus(null);
		}
	}
}
