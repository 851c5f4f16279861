/*
 * Runs the voyage setup screen in two stages. On entry it locks the UI and asks the server to
 * describe the current voyage, and the reply builds a ship flipper and one crew display per crew
 * slot under root. Clicking a slot opens the shared SelectCrewPanel. Each pick fills selectedCrew
 * at that slot's index and refreshes the skill totals, antimatter estimate and Next button. Next
 * switches to the name stage, which plays a timed reveal and then commissions the voyage with the
 * chosen ship, crew and typed name. keepCurrentState lets a trip to the info panel skip both
 * teardown and rebuild.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

public class VoyageSelectPanel : UIPanel {

	public GameObject selectGrp;

	public WebSprite selectBg;
	public SelectCrewPanel selectCrewPanel;
	public Button closeBtn;
	public Button nextBtn;
	public Button infoBtn;

	public TextMeshProUGUI totalAntimatterTxt;

	public SkillDisplay primarySkill;
	public SkillDisplay secondarySkill;

	public SkillDisplay cmdSkill;
	public SkillDisplay dipSkill;
	public SkillDisplay engSkill;
	public SkillDisplay secSkill;
	public SkillDisplay medSkill;
	public SkillDisplay sciSkill;

	public VoyageSelectionShip shipSelectPrefab;
	public VoyageSelectionCrew crewSelectPrefab;
	public GameObject tipObj;
	/// <summary>
	/// Holds one entry per crew slot, in the same order as crewSelections and the voyage
	/// description's crewSlots; an entry stays null until its slot is filled.
	/// </summary>
	private Crew[] selectedCrew;

	/// <summary>
	/// These hold the slot and display most recently clicked; DecorateCard, ValidateCrew and
	/// OnCrewSelect all read them.
	/// </summary>
	private VoyageCrewSlot lastClickedCrewSlot;
	private VoyageSelectionCrew lastClickedCrewDisplay;

	/// <summary>
	/// Index into the character's ships; it stays null until the flipper first reports a ship
	/// through OnShipChange.
	/// </summary>
	private int? lastShipIndex;

	private List<VoyageSelectionCrew> crewSelections = new List<VoyageSelectionCrew>();

	private VoyageSelectionShip shipSlot;

	public GameObject root;

	[Header("Name Group")]

	public GameObject nameGrp;

	public InputField nameInput;
	public Button startVoyageBtn;

	public WebSprite shipSprite;
	public WebSprite captainSprite;
	public GridLayoutGroup crewGridlayout;
	/// <summary>
	/// An empty GameObject that PlayNameState clones once for each crew icon.
	/// </summary>
	private GameObject _crewObj;

	public GameObject moverMain;
	public GameObject moverCaptain;
	public GameObject moverCrew;
	public GameObject moverInfo;

	public ParticleSystem nameGrpParticle;

	public TextMeshProUGUI errorTxt;
	/// <summary>
	/// Transform of the clicked crew slot; CenterCrewSlot measures from it to slotTo.
	/// </summary>
	Transform slotFrom;
	public Transform slotTo;
	public GameObject slotHighlight;

	/// <summary>
	/// Set just before opening the info panel, so the OnExit and OnEnter around that visit skip
	/// teardown and rebuild.
	/// </summary>
	bool keepCurrentState = false;

	public override UIMgr.LayerNames Layer {
		get {
			return UIMgr.LayerNames.Fullscreen;
		}
	}

	protected override void OnEnter() {
		base.OnEnter();

		Debug.Log("ENTERING VOYAGE");
		if(!keepCurrentState) {
			selectGrp.SetActive(true);
			nameGrp.SetActive(false);

			moverCaptain.SetActive(false);
			moverCrew.SetActive(false);
			moverMain.SetActive(false);
			moverInfo.SetActive(false);
			slotHighlight.SetActive(false);

			_crewObj = new GameObject();

			closeBtn.onClick.AddListener(ClosePanel);

			infoBtn.onClick.AddListener(() => {
				keepCurrentState = true;
				UIMgr.Instance.GotoPanel(typeof(VoyageInfoPanel));
			});

			selectBg.ImageRef = new ImageRef("voyages/voyage_bg");

			nextBtn.onClick.AddListener(GoToNameState);

			VoyageDescription voyageDescription = VoyageService.Instance.GetVoyageDescription();

			// The UI stays locked until Describe answers. Success and failure both go to
			// UnlockUIAndSetVoyageOrders, so the slots are built and the lock is released in
			// either case.
			UIMgr.Instance.IsUILocked = true;
			VoyageMessages.Describe(voyageDescription.symbol,
				UnlockUIAndSetVoyageOrders,
				UnlockUIAndSetVoyageOrders
			);

		}

		// Cleared here so that any later entry, after an exit other than the info panel, does a
		// full rebuild.
		keepCurrentState = false;

		// let the tutorial system know we've entered voyage select
		TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string>() { { "event", "enter_voyage_select" } });
	}
	private void UnlockUIAndSetVoyageOrders(NetMsg.Response response) {
		UIMgr.Instance.IsUILocked = false;
		SetVoyageOrders();
	}
	public void SetVoyageOrders() {

		// Discards displays from an earlier build before adding the ship slot and the crew
		// displays.
		root.transform.ClearChildren();
		VoyageDescription voyageDesc = VoyageService.Instance.GetVoyageDescription();
		
		shipSlot = Instantiate(shipSelectPrefab);
		shipSlot.Setup(root.transform);
		totalAntimatterTxt.text = "0";

		// Fill in Ship Data
		List<Ship> ships = Account.Instance.character.ships;
		// These are parallel arrays in account order, so an index from the flipper maps straight
		// back to Account.Instance.character.ships.
		int sLen = ships.Count;
		string[] shipNames = new string[sLen];
		ImageRef[] shipSprites = new ImageRef[sLen];
		string[] shipDescriptions = new string[sLen];

		for(int sCount = 0; sCount < sLen; sCount++) {
			shipNames[sCount] = ships[sCount].name;
			shipSprites[sCount] = ships[sCount].icon;
			shipDescriptions[sCount] = ships[sCount].flavor;
		}

		// Fill in Crew
		foreach(VoyageCrewSlot crewSlot in voyageDesc.crewSlots) {

			VoyageSelectionCrew crewSlotDisp = Instantiate(crewSelectPrefab);
			crewSlotDisp.Setup(root.transform, crewSlot);

			// append listener method function for the skill about to be selected, used persistently
			VoyageCrewSlot crewSlotSelected = crewSlot;
			VoyageSelectionCrew crewSlotDisplay = crewSlotDisp;
			crewSlotDisp.GetComponent<Button>().onClick.AddListener(() => ShowSelectionPanel(crewSlotSelected, crewSlotDisplay));

			crewSelections.Add(crewSlotDisp);
		}

		// Sized after the loop, so selectedCrew[i] lines up with crewSelections[i] and
		// crewSlots[i].
		selectedCrew = new Crew[crewSelections.Count];

		UpdateSkillValues();

		GenericListLeftRightFlipper flipper = shipSlot.GetComponent<GenericListLeftRightFlipper>();
		flipper.SetData(shipNames, shipSprites, shipDescriptions, OnShipChange);

		// Each of the six skill displays is flagged as featured when its skill is the voyage's
		// primary or secondary order skill.
		Skill primarySkill = voyageDesc.orderSkills.primarySkill;
		Skill secondarySkill = voyageDesc.orderSkills.secondarySkill;

		cmdSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.command_skill, secondarySkill == Skill.command_skill);
		dipSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.diplomacy_skill, secondarySkill == Skill.diplomacy_skill);
		engSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.engineering_skill, secondarySkill == Skill.engineering_skill);
		secSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.security_skill, secondarySkill == Skill.security_skill);
		medSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.medicine_skill, secondarySkill == Skill.medicine_skill);
		sciSkill.GetComponent<SelectionFeaturedIcon>().Set(primarySkill == Skill.science_skill, secondarySkill == Skill.science_skill);
	}

	/// <summary>
	/// Remembers the clicked slot, moves the highlight onto it, slides root so the slot is centred,
	/// then configures and shows the crew picker for that slot's skill.
	/// </summary>
	public void ShowSelectionPanel(VoyageCrewSlot crewSlot, VoyageSelectionCrew crewSlotSelected) {
		// set the currently selected skill for listener method to match
		lastClickedCrewSlot = crewSlot;
		lastClickedCrewDisplay = crewSlotSelected;

		slotFrom = crewSlotSelected.gameObject.transform;

		// The highlight is reparented under the clicked slot and placed first so it draws behind
		// the slot's own children; its x is zeroed to centre it while y and z are kept.
		slotHighlight.transform.SetParent(crewSlotSelected.gameObject.transform);
		slotHighlight.transform.SetAsFirstSibling();

		slotHighlight.transform.localPosition = new Vector3(0, slotHighlight.transform.localPosition.y, slotHighlight.transform.localPosition.z);
		slotHighlight.SetActive(true);

		CenterCrewSlot();

		// The picker is made opaque and slid into place. The builder then limits the list to
		// ValidateCrew, ranks crew by EvaluateSkillAverage on the slot's skill, decorates cards
		// with DecorateCard and sends the pick to OnCrewSelect(Crew).
		selectCrewPanel.canvasGroup.alpha = 1f;
		selectCrewPanel.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0f, 0f), 0.5f);

		SelectCrewPanel.Build(selectCrewPanel)
			.Title(Title(crewSlot.skill))
			.CrewFilter(ValidateCrew)
			.CurrentCrew(null)
			.CurrentCrewIsSelected()
			.CrewSkillEvaluator(EvaluateSkillAverage)
			.CardDecorator(DecorateCard)
			.DefaultSkillToggle(crewSlot.skill)
			.ForceSortByToggle()
			.OnSelected(OnCrewSelect)
			.ShowActiveStatus()
			.ShowCloseButton()
			.Show();
	}

	/// <summary>
	/// DOLocalMoveX sets root's local x to the difference rather than adding it: with slotTo at x 0
	/// and the clicked slot at x 300, root tweens to x -300 over 0.2 seconds.
	/// </summary>
	public void CenterCrewSlot()
	{
		float xOffset = slotTo.localPosition.x - slotFrom.localPosition.x;
		root.transform.DOLocalMoveX(xOffset, 0.2f);
    }

	/// <summary>
	/// Adds core to the midpoint of the skill's range. The fields are integers, because
	/// UpdateSkillValue stores the same sum in an int, so the halving truncates: core 100 with
	/// range 20 to 45 gives 100 + 65 / 2 = 132.
	/// </summary>
	public static float EvaluateSkillAverage(Crew crew, Skill skill) {
		SkillValue value = crew.GetSkill(skill);
		// always use the Round to the nearest whole number, to match what the player sees on the card
		return Mathf.Round(value.core + (value.range_min + value.range_max) / 2);
	}

	/// <summary>
	/// Casts that whole-number result to int; DecorateCard hands this method to each card as its
	/// skill modifier.
	/// </summary>
	public static int ModifiedSkillValue(Crew crew, Skill skill) {
		return (int) EvaluateSkillAverage(crew, skill);
	}

	/// <summary>
	/// Maps a skill to its localized picker title; any other value falls back to the generic
	/// "CrewSelect" key.
	/// </summary>
	private static string Title(Skill skill) {
		switch (skill) {
			case Skill.command_skill: return LanguageManager.Get("CrewSelectCommand");
			case Skill.diplomacy_skill: return LanguageManager.Get("CrewSelectDiplomacy");
			case Skill.security_skill: return LanguageManager.Get("CrewSelectSecurity");
			case Skill.engineering_skill: return LanguageManager.Get("CrewSelectEngineering");
			case Skill.medicine_skill: return LanguageManager.Get("CrewSelectMedicine");
			case Skill.science_skill: return LanguageManager.Get("CrewSelectScience");
			default: return LanguageManager.Get("CrewSelect");
		}
	}

	/// <summary>
	/// Reads lastClickedCrewSlot, which ShowSelectionPanel sets before building the picker. A card
	/// whose crew has the slot's trait shows the trait name and bonus group; any other card has
	/// both cleared.
	/// </summary>
	private void DecorateCard(CrewCard card) {
		if (card.crew.HasTrait(lastClickedCrewSlot.trait)) {
			card.traitTxt.text = ConfigFromServer.Instance.NameForTrait(lastClickedCrewSlot.trait);
			UIExtensions.SetVisible(card.gameObject.GetComponent<VoyageCrewDisplay>().bonusCanvasGrp, true);
		}
		else {
			UIExtensions.SetVisible(card.gameObject.GetComponent<VoyageCrewDisplay>().bonusCanvasGrp, false);
			card.traitTxt.text = string.Empty;
		}

		card.SetSkillModifier(ModifiedSkillValue);
	}

	/// <summary>
	/// A crew is offered only when it is Idle or PendingOnVoyage and has the clicked slot's skill.
	/// </summary>
	public bool ValidateCrew(Crew crew) {
		// Check if any of the main members of the crew have the skill, if so, return true
		// Else return false
		if(crew.activeLocation.status != CrewActiveStatus.PendingOnVoyage && crew.activeLocation.status != CrewActiveStatus.Idle) {
			return false;
		}

		if(crew.HasSkill(lastClickedCrewSlot.skill)) {
			return true;
		}

		return false;
	}

	// This is the one the skill check selection calls
	public void OnCrewSelect(Crew crew) {
		// The slot index comes from the display's position in crewSelections, which follows
		// crewSlots order.
		int index = crewSelections.IndexOf(lastClickedCrewDisplay);
		OnCrewSelect(crew, index);
	}

	/// <summary>
	/// Places a crew in slot index, closes the picker and refreshes everything derived from the
	/// selection. rootIndex is used only when no slot has been clicked.
	/// </summary>
	public void OnCrewSelect(Crew crew, int index, int rootIndex = 0) {
		// A PendingOnVoyage crew passes ValidateCrew and shows in the picker, but this check
		// returns before placing it.
		if (crew.ActiveStatus != CrewActiveStatus.Idle) return; // either on a Voyage or already pending;
		
		selectedCrew[index] = crew;
		selectCrewPanel.OnCloseClick();

		// Without an earlier slot click, the display is taken from root's child at rootIndex and
		// the slot from crewSlots[index].
		if (lastClickedCrewDisplay == null) {
			lastClickedCrewDisplay = root.transform.GetChild(rootIndex).GetComponent<VoyageSelectionCrew>();
			lastClickedCrewSlot = VoyageService.Instance.GetVoyageDescription().crewSlots[index];
		}

		// The crew previously shown in this slot goes back to Idle before the new one is set.
		if(lastClickedCrewDisplay.crewCard.crew != null) {
			lastClickedCrewDisplay.crewCard.crew.activeLocation.status = CrewActiveStatus.Idle;
		}

		lastClickedCrewDisplay.SetCrew(lastClickedCrewSlot, crew);

		UpdateSkillValues();
		UpdateAntimatterTotal();
		UpdateCommissionable();
	}

	/// <summary>
	/// Callback from the ship flipper. It records the index, shows that ship in the slot and
	/// refreshes the antimatter estimate and Next button.
	/// </summary>
	public void OnShipChange(int index) {
		lastShipIndex = index;
		shipSlot.SetShip(Account.Instance.character.ships[lastShipIndex.Value]);
		UpdateAntimatterTotal();
		UpdateCommissionable();
	}

	/// <summary>
	/// Estimates antimatter as the ship's own value, plus the ship-trait bonus and one crew-trait
	/// bonus per matching slot. For example, a 2500 ship with a matching trait, a bonus of 150 and
	/// two matching crew at 25 each gives 2700.
	/// </summary>
	public void UpdateAntimatterTotal() {
		int total = 0;
		VoyageDescription voyageDescription = VoyageService.Instance.GetVoyageDescription();

		// Reads lastShipIndex.Value, so OnShipChange must have reported a ship first.
		Ship ship = Account.Instance.character.ships[lastShipIndex.Value];

		//Check for Traits
		total += ship.antimatter;
		if (ship.HasTrait(voyageDescription.shipTrait)) {
			total += ConfigFromServer.Instance.voyages_matched_ship_trait_bonus;
		}

		// Traits are matched per slot, selectedCrew[i] against crewSlots[i].trait, which depends
		// on the two arrays sharing order.
		for(int i = 0; i < selectedCrew.Length; i++) {
			if(selectedCrew[i] != null && selectedCrew[i].HasTrait(voyageDescription.crewSlots[i].trait)) {
				total += ConfigFromServer.Instance.voyages_matched_crew_trait_bonus;
			}
		}

		totalAntimatterTxt.text = total.ToString();
	}

	/// <summary>
	/// Enables Next only when a ship is chosen and every slot holds crew; with zero slots nothing
	/// counts as missing. While no ship is chosen, the button is left unchanged.
	/// </summary>
	public void UpdateCommissionable() {
		if (lastShipIndex == null) return; // do nothing

		bool hasAllCrew = true;
		for(int i = 0; i < selectedCrew.Length; i++) {
			if (selectedCrew[i] == null) {
				hasAllCrew = false;
				break;
			}
		}

		if(hasAllCrew) {
			nextBtn.interactable = true;
		}
		else {
			nextBtn.interactable = false;
		}
	}

	/// <summary>
	/// Rebuilds the summed totals once, then pushes each of the six skills to its display.
	/// </summary>
	public void UpdateSkillValues()
	{
		RecalculateSkillTotals();
		UpdateSkillValue(cmdSkill, Skill.command_skill, skillTotals);
		UpdateSkillValue(dipSkill, Skill.diplomacy_skill, skillTotals);
		UpdateSkillValue(secSkill, Skill.security_skill, skillTotals);
		UpdateSkillValue(engSkill, Skill.engineering_skill, skillTotals);
		UpdateSkillValue(sciSkill, Skill.science_skill, skillTotals);
		UpdateSkillValue(medSkill, Skill.medicine_skill, skillTotals);
	}

	/// <summary>
	/// Per-skill sums across the selected crew, keyed by the skill's string form.
	/// </summary>
	private Dictionary<string, SkillValue> skillTotals = new Dictionary<string, SkillValue>();

	/// <summary>
	/// Clears the totals and re-adds core, range_min and range_max from every non-null selected
	/// crew, so removed or replaced crew never linger.
	/// </summary>
	private void RecalculateSkillTotals() {
		skillTotals.Clear();

		foreach (var crew in selectedCrew) {
			if (crew != null) {
				foreach (var kvpair in crew.GetSkillValues()) {
					if (skillTotals.ContainsKey(kvpair.Key)) {
						skillTotals[kvpair.Key].core += kvpair.Value.core;
						skillTotals[kvpair.Key].range_max += kvpair.Value.range_max;
						skillTotals[kvpair.Key].range_min += kvpair.Value.range_min;
					}
					else {
						// A fresh SkillValue takes the first crew's numbers, so the += updates
						// above change only the totals object and never one returned by
						// GetSkillValues.
						SkillValue skillValue = new SkillValue();
						skillValue.core = kvpair.Value.core;
						skillValue.range_max = kvpair.Value.range_max;
						skillValue.range_min = kvpair.Value.range_min;

						skillTotals.Add(kvpair.Key, skillValue);
					}
				}
			}
		}
	}

	/// <summary>
	/// Looks up the total under the skill's string key and shows core plus half the summed range.
	/// </summary>
	private void UpdateSkillValue(SkillDisplay display, Skill skill, Dictionary<string, SkillValue> skillTotals) {
		string key = SkillUtil.ToString(skill);
		if (skillTotals.ContainsKey(key)) {
			// Uses integer arithmetic: core 300 with range 40 to 95 gives 300 + 135 / 2 = 367.
			int originalValue = skillTotals[key].core + (skillTotals[key].range_min + skillTotals[key].range_max) / 2;
			int currentDisplayValue = display.Value;

			display.Set(skill, originalValue);

			// Punches the display only when the total rises above the value it showed before this
			// Set.
			if(originalValue > currentDisplayValue) {
				display.GetComponent<RectTransform>().DOPunchScale(new Vector3(1.1f, 1.1f, 1f), 0.75f);
			}
		}
		else {
			// A skill that no selected crew has shows 0.
			display.Set(skill, 0);
		}
	}

	/// <summary>
	/// A full exit moves the highlight off the slot displays, releases slot crew still marked
	/// PendingOnVoyage, and drops every listener the entry added. A trip to the info panel skips
	/// all of this.
	/// </summary>
	protected override void OnExit() {
		base.OnExit();
		if(!keepCurrentState) {
			// Moves the highlight back beside root so it no longer hangs under a crew display.
			slotHighlight.transform.SetParent(root.transform.parent);
			slotHighlight.SetActive(false);
			infoBtn.onClick.RemoveAllListeners();

			foreach (VoyageSelectionCrew crewSlot in crewSelections) {
				crewSlot.GetComponent<Button>().onClick.RemoveAllListeners();

				if (crewSlot.crewCard.crew != null && crewSlot.crewCard.crew.activeLocation.status == CrewActiveStatus.PendingOnVoyage) {
					crewSlot.crewCard.crew.activeLocation.status = CrewActiveStatus.Idle;
				}
			}
			crewSelections.Clear();

			closeBtn.onClick.RemoveAllListeners();
			nextBtn.onClick.RemoveAllListeners();
			startVoyageBtn.onClick.RemoveAllListeners();
		}
	}

	/// <summary>
	/// Hides the selection group and info button, fills the captain, ship and name placeholder,
	/// wires the start button and begins the reveal.
	/// </summary>
	public void GoToNameState() {
		selectGrp.SetActive(false);
		nameGrp.SetActive(true);
		errorTxt.enabled = false;
		infoBtn.gameObject.SetActive(false);

		// A character without a crew avatar gets the empty full-body image.
		if(Account.Instance.character.crewAvatar == null) {
			captainSprite.ImageRef = new ImageRef("crew_full_body/cm_empty_full");
		}
		else {
			captainSprite.ImageRef = Account.Instance.character.crewAvatar.fullBody;
		}

		Ship currentShip = Account.Instance.character.ships[lastShipIndex.Value];
		shipSprite.ImageRef = currentShip.icon;

		// The ship's name appears only as the placeholder; CommissionVoyage sends nameInput.text
		// exactly as typed.
		nameInput.placeholder.gameObject.GetComponent<Text>().text = currentShip.name;
        // This listener is added on each call and removed in OnExit.
        startVoyageBtn.onClick.AddListener(CommissionVoyage);

		StartCoroutine(PlayNameState());

		// StartCoroutine runs PlayNameState only up to its first wait, so this clear happens
		// before any crew icons are added.
		crewGridlayout.GetComponent<RectTransform>().ClearChildren();
	}
	
	/// <summary>
	/// Reveals the name stage step by step: particles, then main after 2 s, captain and crew groups
	/// 0.5 s apart, one crew icon every 0.15 s, then info. Five crew finish after 3.75 s.
	/// </summary>
	public IEnumerator PlayNameState() {
		nameGrpParticle.Play();

		yield return new WaitForSeconds(2); 
		moverMain.SetActive(true);

		yield return new WaitForSeconds(0.5f);
		moverCaptain.SetActive(true);

		yield return new WaitForSeconds(0.5f);
		moverCrew.SetActive(true);
	
		// Every entry is dereferenced; UpdateCommissionable enables the Next button that leads
		// here only when all slots are filled.
		foreach (Crew crew in selectedCrew)
		{
			GameObject _crew = Instantiate(_crewObj) as GameObject;
			_crew.AddComponent<WebSprite>();
			_crew.GetComponent<WebSprite>().ImageRef = crew.icon;

			_crew.transform.SetParent(crewGridlayout.transform);
			_crew.transform.Reset();
			_crew.GetComponent<RectTransform>().DOPunchScale(new Vector3(1.15f, 1.15f, 1), 0.5f, 0);

			yield return new WaitForSeconds(0.15f);
		}

		moverInfo.SetActive(true);
	}
	
	/// <summary>
	/// Round voyage trigger
	/// </summary>
	public void CommissionVoyage() {		
		// Hides any earlier error and locks the UI, then sends the voyage symbol, ship id, a copy
		// of selectedCrew and the typed name. The reply unlocks the UI and opens
		// VoyageDetailsPanel or reveals errorTxt.
		errorTxt.enabled = false;

		UIMgr.Instance.IsUILocked = true;

		// The ship is resolved from lastShipIndex at the moment of sending.
		Ship ship = Account.Instance.character.ships[lastShipIndex.Value];

		// launch a voyage
		VoyageService.Instance.Begin(
			VoyageService.Instance.GetVoyageDescription().symbol,
			ship.id,
			new List<Crew>(selectedCrew),
			nameInput.text,
			(bool voyageReady, string errorMessage) => {
				UIMgr.Instance.IsUILocked = false;

				if (voyageReady) {
					UIMgr.Instance.GotoPanel(typeof(VoyageDetailsPanel));
				}
				else {
					errorTxt.enabled = true;
				}
			});
	}



	/// <summary>
	/// Closes this panel and has the sector map refresh its voyage button.
	/// </summary>
	public void ClosePanel() {
		UIMgr.Instance.ClosePanel<VoyageSelectPanel>();
		UIMgr.Instance.FindPanel<SectorMapUIPanel>().SetVoyageButton();
	}
}
