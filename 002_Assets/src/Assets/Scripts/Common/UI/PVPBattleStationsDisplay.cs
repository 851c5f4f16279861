/*
 * Editor for a ship's PvP battle-station roster. Ship action slots are read-only, while each crew
 * action slot holds one crew chosen through the shared SelectCrewPanel. Init copies the ship and
 * roster from the setup, fills the slots, selects crew slot 0 and opens crew selection. Clicking a
 * slot changes the selection, and crew choices edit the roster and refresh slots, the info panel
 * and card decorations. _slotIndex together with _wasShipAction identifies the selection and is
 * read by sorting, decoration and skill lookup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPBattleStationsDisplay : MonoBehaviour {
    /// <summary>
    /// Array sizes are defaults; InitSlots activates only as many slots as the ship has actions or
    /// battle stations.
    /// </summary>
    public ShipBattleActionDisplay[] shipSlots = new ShipBattleActionDisplay[3];
    public ShipBattleActionDisplay[] actionSlots = new ShipBattleActionDisplay[4];

    public SelectCrewPanel crewPanel;
    public BattleActionInfo actionInfo;
    public ScrollRect actionInfoScrollRect;

    Pvp.Division _division;
    BattleStations.Roster _roster;
    int _slotIndex;
    bool _wasShipAction;
    Ship _ship;
    int _shipActionCount;
    int _crewActionCount;

    void Start() {
        for (int i = 0; i < shipSlots.Length; i++) {
            // Copied per iteration so each listener captures its own index instead of the shared
            // loop variable.
            int index = i;
            var slot = shipSlots[i];
            slot.button.onClick.AddListener(() => OnSlotClick(index, true));
        }

        for (int i = 0; i < actionSlots.Length; i++) {
            int index = i;
            var slot = actionSlots[i];
            slot.button.onClick.AddListener(() => OnSlotClick(index, false));
        }
    }

    public void Init(Pvp.Division division, Pvp.InflatedShipSetup setup) {
        _division = division;
        _ship = setup.ship;
        _roster = setup.roster;

        // InitSlots must come first because it sets _crewActionCount, which bounds the loop in
        // UpdateSlots.
        InitSlots();
        UpdateSlots();

        // Selection resets to the first crew slot, and crew selection opens for it.
        _slotIndex = 0;
        _wasShipAction = false;
        UpdateSelectedSlots();
        UpdateSelectedAction();

        OpenCrewSelect();
    }

    public void Cleanup() {
        _ship = null;
        _division = null;
        _roster = null;
        _slotIndex = 0;
        _wasShipAction = false;
        CloseCrewSelect();
        crewPanel.Cleanup(false);

        for (int i = 0; i < actionSlots.Length; i++) {
            var slot = actionSlots[i];
            slot.SetEmpty();
        }
    }

    public void CloseCrewSelect() {
        crewPanel.Entered = false;
        UIMgr.Instance.ClosePanel<ActionPreviewPopup>();
    }

    void InitSlots() {
        var ship = _ship;
        var shipActions = ship.actions;
        // Capped at the slot count; a ship with 5 actions fills all 3 ship slots, while one with 2
        // leaves the third hidden.
        _shipActionCount = Mathf.Min(shipActions.Length, shipSlots.Length);
        for (int i = 0; i < _shipActionCount; i++) {
            var slot = shipSlots[i];
            slot.gameObject.SetActive(true);
            slot.Set(shipActions[i], true, ship);
            slot.SetSkill(Skill.none);
        }

        for (int i = _shipActionCount; i < shipSlots.Length; i++) {
            var slot = shipSlots[i];
            slot.gameObject.SetActive(false);
        }

        var slots = ship.battleStations;
        _crewActionCount = Mathf.Min(slots.Length, actionSlots.Length);
        for (int i = 0; i < _crewActionCount; i++) {
            var slot = actionSlots[i];
            var battleStation = slots[i];
            // GetCrew can return null for an empty station, giving the slot a null action.
            var crew = _roster.GetCrew(i);
            slot.gameObject.SetActive(true);
            slot.Set(crew?.action, true, ship);
            slot.SetSkill(battleStation.skill);
        }

        for (int i = _crewActionCount; i < actionSlots.Length; i++) {
            var slot = actionSlots[i];
            slot.gameObject.SetActive(false);
        }
    }

    void UpdateSlots() {
        var slots = _ship.battleStations;
        for (int i = 0; i < _crewActionCount; i++) {
            var slot = actionSlots[i];
            var crew = _roster.GetCrew(i);
            var skill = slots[i].skill;
            slot.gameObject.SetActive(true);
            slot.Set(crew?.action, true, _ship);
            // The skill icon turns orange only when the seated crew has the station's skill and a
            // ship bonus; empty stations stay white.
            bool active = crew != null && crew.HasSkill(skill) && crew.HasShipBonus();
            slot.skillDisplayActive.skillImg.color = active ? UIConfig.UIColor.Orange : UIConfig.UIColor.White;
        }
    }

    void OnRosterChanged() {
        UpdateSlots();
        UpdateSelectedAction();
        crewPanel.UpdateCardDecoration();
    }

    void UpdateSelectedAction() {
        if (actionInfoScrollRect != null) {
            // Scrolls the info text back to the top for each newly shown action.
            actionInfoScrollRect.verticalNormalizedPosition = 1f;
        }

        if (_wasShipAction) {
            shipSlots[_slotIndex].DisplayInfo(actionInfo);
        }
        else {
            actionSlots[_slotIndex].DisplayInfo(actionInfo, _ship.battleStations[_slotIndex].skill);
        }
    }

    void UpdateSelectedSlots() {
        for (int i = 0; i < _shipActionCount; i++) {
            shipSlots[i].SetSelection(_wasShipAction && i == _slotIndex);
        }

        for (int i = 0; i < _crewActionCount; i++) {
            actionSlots[i].SetSelection(!_wasShipAction && i == _slotIndex);
        }
    }

    void OnSlotClick(int actionIndex, bool isShipAction) {
        // Re-clicking the selected slot does nothing, so the crew panel is not rebuilt.
        if (_wasShipAction == isShipAction && actionIndex == _slotIndex) {
            return;
        }

        _wasShipAction = isShipAction;
        _slotIndex = actionIndex;
        UpdateSelectedSlots();
        // Crew picking is disabled while a ship action is selected; OnCrewSelected and
        // OnRemoveClick also ignore input then.
        crewPanel.canvasGroup.interactable = !isShipAction;
        if (!isShipAction) {
            OpenCrewSelect();
        }

        UpdateSelectedAction();
    }

    void OpenCrewSelect() {
        var curCrew = _roster.GetCrew(_slotIndex);

        // Filter, sorter and decorator are callbacks the panel invokes later, so they read
        // _slotIndex at that time.
        SelectCrewPanel.Build(crewPanel)
            .CrewFilter(ValidateCrew)
            .CurrentCrew(curCrew)
            .CurrentCrewIsSelected()
            .CrewSorter(CompareCrew)
            .OnSelected(OnCrewSelected)
            .UseDeselect()
            .CardDecorator(DecorateCard)
            .Show();
    }

    /// <summary>
    /// Sorts by skill value for the selected station, highest first, then by symbol descending;
    /// values 40 and 55 put the 55 crew first.
    /// </summary>
    int CompareCrew(Crew crew1, Crew crew2) {
        var skill = SkillForCurrentSlot();
        float val1 = crew1.GetSkillValue(skill, true);
        float val2 = crew2.GetSkillValue(skill, true);
        int cmp = val2.CompareTo(val1);
        if (cmp != 0) return cmp;
        return crew2.symbol.CompareTo(crew1.symbol);
    }

    bool ValidateCrew(Crew crew) {
        // Crew with any passive status other than these two are excluded, so crew already seated
        // in a station remain choosable.
        if ((crew.PassiveStatus != CrewPassiveStatus.Normal) &&
            (crew.PassiveStatus != CrewPassiveStatus.InBattleStation)) {
            return false;
        }

        if (!_division.CanUseCrew(crew)) {
            return false;
        }

        return true;
    }

    void OnCrewSelected(Crew crew) {
        if (_wasShipAction) {
            return;
        }

        // A null selection comes from the panel's deselect option and empties the current station.
        if (crew == null) {
            OnRemoveClick(_slotIndex);
            return;
        }

        // Calls RemoveCrew before AddCrew at the selected slot, then refreshes every view through
        // OnRosterChanged.
        _roster.RemoveCrew(crew);
        _roster.AddCrew(crew, _slotIndex);
        OnRosterChanged();
    }

    void OnRemoveClick(int crewSlot) {
        if (_wasShipAction) {
            return;
        }

        var crew = _roster.GetCrew(crewSlot);
        _roster.RemoveCrew(crew, crewSlot);
        OnRosterChanged();
    }

    Skill SkillForCurrentSlot() {
        // With a ship action selected there is no matching station, so station 0's skill is used.
        var slot = _ship.battleStations[_wasShipAction ? 0 : _slotIndex];
        return slot.skill;
    }

    void DecorateCard(CrewCard card) {
        var crew = card.crew;
        // Marks cards for crew already in the roster; the bonus shown is for the selected
        // station's skill.
        card.equipped = _roster.Contains(crew);
        var cardBattleStation = card.GetComponent<CrewCardBattleStations>();
        if (cardBattleStation != null) {
            cardBattleStation.SetBonus(SkillForCurrentSlot());
        }
    }
}
