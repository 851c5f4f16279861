/*
 * Each time the panel opens it hooks its buttons, and the character's name, level, XP and avatar
 * events, to their handlers, and builds one reputation row per discovered faction; on close it
 * unhooks the same handlers and destroys the rows. The name editor opens at once while the captain
 * still has the default name. A name change locks the UI until the server answers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// The captain's own page: name (editable), level, experience, VIP level and standing with the factions met.
public class CharacterPanel : UIPanel
{
	public Button closePanelButton;
	public TextMeshProUGUI captainName;
	public TextMeshProUGUI levelTxt;
	public TextMeshProUGUI xpTxt;
	public Slider xpSlider;
	public TextMeshProUGUI vipLevelTxt;
	public WebSprite avatarImg;

	[Header("Name")]
	public Button editNameBtn;
	public CanvasGroup editNameGroup;
	public InputField characterNameInput;
	public Button nameSubmitBtn;

	[Header("Factions")]
	public RectTransform factionsRoot;
	public FactionReputationDisplay factionPrefab;

	readonly List<FactionReputationDisplay> _factionDisplays = new List<FactionReputationDisplay>();

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Panel; }
	}

	protected override void OnEnter()
	{
		base.OnEnter();

		// Each listener added here is removed in OnExit, so reopening the panel does not add it
		// twice.
		closePanelButton.onClick.AddListener(Close);
		editNameBtn.onClick.AddListener(OnEditName);
		nameSubmitBtn.onClick.AddListener(OnSubmitName);

		Character character = Account.Instance.character;
		character.DisplayNameChanged += Refresh;
		character.LevelChanged += Refresh;
		character.XpChanged += Refresh;
		character.CrewAvatarChanged += Refresh;

		ShowNameEditor(character.usingDefaultName);
		Refresh();
		PopulateFactions();
	}

	protected override void OnExit()
	{
		base.OnExit();

		closePanelButton.onClick.RemoveListener(Close);
		editNameBtn.onClick.RemoveListener(OnEditName);
		nameSubmitBtn.onClick.RemoveListener(OnSubmitName);

		Character character = Account.Instance.character;
		character.DisplayNameChanged -= Refresh;
		character.LevelChanged -= Refresh;
		character.XpChanged -= Refresh;
		character.CrewAvatarChanged -= Refresh;

		ClearFactions();
	}

	void Refresh()
	{
		Character character = Account.Instance.character;
		captainName.text = character.display_name;
		levelTxt.text = character.level.ToString();
		xpTxt.text = string.Format("{0}/{1}", character.xp, character.xp_for_next_level);
		int span = character.xp_for_next_level - character.xp_for_current_level;
		// The bar shows progress within the current level: at 150 XP with levels at 100 and 200 it
		// is 0.5; a zero or negative span shows it full.
		xpSlider.value = span > 0 ? Mathf.Clamp01((float)(character.xp - character.xp_for_current_level) / span) : 1f;
		vipLevelTxt.text = Account.Instance.vipLevel.ToString();
		if (character.crewAvatar != null)
		{
			avatarImg.ImageRef = character.crewAvatar.portrait;
		}
	}

	void ShowNameEditor(bool show)
	{
		editNameGroup.SetVisible(show);
		editNameBtn.gameObject.SetActive(!show);
		if (show)
		{
			// A default name opens an empty field rather than prefilling it.
			characterNameInput.text = Account.Instance.character.usingDefaultName ? string.Empty : Account.Instance.character.display_name;
		}
	}

	void OnEditName()
	{
		ShowNameEditor(true);
	}

	void OnSubmitName()
	{
		string newName = characterNameInput.text == null ? string.Empty : characterNameInput.text.Trim();
		// An empty or unchanged name closes the editor without contacting the server.
		if (newName.Length == 0 || newName == Account.Instance.character.display_name)
		{
			ShowNameEditor(false);
			return;
		}

		UIMgr.Instance.IsUILocked = true;
		// On success the UI unlocks, the editor closes and the panel redraws.
		CharacterMessages.UpdateName(newName, response =>
		{
			UIMgr.Instance.IsUILocked = false;
			ShowNameEditor(false);
			Refresh();
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}

	void PopulateFactions()
	{
		// Clearing first means repeated calls leave one row per faction.
		ClearFactions();
		List<Faction> factions = Account.Instance.character.factions;
		if (factions == null)
		{
			return;
		}
		foreach (Faction faction in factions)
		{
			if (faction == null || !faction.discovered)
			{
				continue;
			}
			// Each row is tracked so ClearFactions can destroy it.
			FactionReputationDisplay display = Instantiate(factionPrefab);
			display.transform.SetParent(factionsRoot, false);
			display.gameObject.SetActive(true);
			display.Set(faction);
			_factionDisplays.Add(display);
		}
	}

	void ClearFactions()
	{
		foreach (FactionReputationDisplay display in _factionDisplays)
		{
			if (display != null)
			{
				Destroy(display.gameObject);
			}
		}
		_factionDisplays.Clear();
	}
}
