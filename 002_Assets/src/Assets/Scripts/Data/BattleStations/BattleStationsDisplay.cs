/*
 * Manages the row of battle-station slot widgets for the current character's ship and lets the
 * player assign crew to them through a crew selection panel. Init reads the ship and roster from
 * the account, fills the slots and subscribes to roster changes. Cleanup unsubscribes and clears
 * that state, so the two calls must be paired. Clicking a slot marks it as current and opens the
 * panel, filtered and sorted for that slot's skill. A chosen crew member is changed in the roster
 * first and then sent to the server, and the change is undone if the request fails. Closing the
 * panel clears the selection and sends a full roster sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BattleStationsDisplay : MonoBehaviour {
    /// <summary>
    /// Defaults to five widgets. InitSlots hides any widgets beyond the ship's station count.
    /// </summary>
    public BattleStationSlotDisplay[] actionSlots = new BattleStationSlotDisplay[5];
    public TextMeshProUGUI battleStationsCount;
    public SelectCrewPanel crewPanel;
    public UnityEvent onRosterChanged;

    /// <summary>
    /// -1 means no slot is selected.
    /// </summary>
    int _currSlot = -1;
    BattleStations.Roster _roster;
    Ship _ship;

    public BattleStations.Roster Roster {
        get {
            return _roster;
        }
    }

    void Start() {
        for(int i = 0; i < actionSlots.Length; i++) {
            // The for-loop variable is shared across iterations, so each listener captures its own
            // copy to get its own index rather than the final one.
            var j = i;
            var slot = actionSlots[i];
            slot.button.onClick.AddListener(() => {
                OnSlotClick(j);
            });
        }
    }

    public void Init() {
        var ch = Account.Instance.character;
        _ship = ch.CurrentShip;
        _roster = ch.battleStations;
        crewPanel.Entered = false;
        crewPanel.Cleanup(false);
        _currSlot = -1;
        InitSlots();
        UpdateSlots();
        // Init adds this handler, and it is removed only in Cleanup. Calling Init twice without
        // Cleanup would subscribe it twice.
        _roster.Changed += OnRosterChanged;
    }

    public void Cleanup() {
        _roster.Changed -= OnRosterChanged;
        _ship = null;
        _roster = null;
        _currSlot = -1;
        CloseCrewSelect();
        crewPanel.Cleanup(false);
        for(int i = 0; i < actionSlots.Length; i++) {
            var slot = actionSlots[i];
            slot.Cleanup();
        }
    }

    public void CloseCrewSelect() {
        crewPanel.Entered = false;
        UIMgr.Instance.ClosePanel<ActionPreviewPopup>();
    }
    
    void InitSlots() {
        var slots = _ship.battleStations;
        // Example: with 5 widgets and a ship with 3 stations, widgets 0–2 are bound and 3–4 are
        // hidden.
        var count = Mathf.Min(actionSlots.Length, slots.Length);
        for(int i = 0; i < count; i++) {
            var slot = actionSlots[i];
            slot.gameObject.SetActive(true);
            slot.SetSlot(slots[i]);
        }
        for(int i = count; i < actionSlots.Length; i++) {
            var slot = actionSlots[i];
            slot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Loops over every widget, hidden ones included. The counter reads assigned crew over station
    /// count, for example "2/3".
    /// </summary>
    void UpdateSlots() {
        for(int i = 0; i < actionSlots.Length; i++) {
            var crew = _roster.GetCrew(i);
            actionSlots[i].Set(crew !=  null ? crew.action : null, _ship);
        }
        var slots = _ship.battleStations;
        battleStationsCount.text = $"{_roster.CrewCount}/{slots.Length}";
    }

    void OnRosterChanged() {
        UpdateSlots();
        UpdateSelectedAction();
        onRosterChanged.Invoke();
    }

    /// <summary>
    /// Reopens the action preview for the selected slot's crew, or closes the preview when that
    /// slot has no crew.
    /// </summary>
    void UpdateSelectedAction() {
        var currCrew = _roster.GetCrew(_currSlot);
        if(currCrew != null) {
            actionSlots[_currSlot].ShowInfo();
        } else {
            UIMgr.Instance.ClosePanel<ActionPreviewPopup>();
        }
    }

    void ToggleSlotSelection(int index) {
        for(int i = 0; i < actionSlots.Length; i++) {
            actionSlots[i].SetSelection(i == index);
        }
    }

    void OnSlotClick(int index) {
        // Clicking the already selected slot again does nothing, so the panel is not rebuilt.
        if(_currSlot == index)
            return;
        _currSlot = index;
        ToggleSlotSelection(index);
        UpdateSelectedAction();

        var skill = _ship.battleStations[index].skill;
        var skillArr = new Skill[] { skill };
        var currCrew = _roster.GetCrew(_currSlot);
        SelectCrewPanel.Build(crewPanel).
            CrewFilter(ValidateCrew).
            CurrentCrew(currCrew).
            CurrentCrewIsSelected().
            CrewSorter((c1, c2) => c2.GetSkillValue(skill, true).CompareTo(c1.GetSkillValue(skill, true))).
            OnSelected(OnCrewSelected).
            ShowCloseButton().
            OnClose(OnCrewSelectClosed).
            UseDeselect().
            ForceSkillDisplay(skillArr).
            Show();
        crewPanel.UpdateCardDecoration();
    }

    static bool ValidateCrew(Crew crew) {
        // Crew who are idle or already in a battle station can be picked, so crew can move between
        // stations. Any other passive status excludes them.
        if(crew.PassiveStatus != CrewPassiveStatus.None && crew.PassiveStatus != CrewPassiveStatus.InBattleStation) {
            return false;
        }
        return true;
    }

    void OnCrewSelectClosed() {
        _currSlot = -1;
        ToggleSlotSelection(_currSlot);
        UpdateSelectedAction();
        BattleStationsMessages.ForceSync(_roster.IdStringFromRoster(), delegate (NetMsg.Response response) {
        }, ErrorPanel.DoStandardError);
    }

    void OnCrewSelected(Crew crew) {
        // A null choice comes from the deselect option and empties the current slot.
        if(crew == null) {
            OnRemoveClick(_currSlot);
            return;
        }            

        var previousIndex = -1;
        // Crew moving from another station are taken out of their old slot first so they don't
        // hold two slots. previousIndex is kept so a failed request can put them back.
        if (crew.PassiveStatus == CrewPassiveStatus.InBattleStation) {
            previousIndex = crew.passiveLocation.index;
            _roster.RemoveCrew(crew, previousIndex);
            actionSlots[_currSlot].Set(crew.action, _ship);
            crewPanel.UpdateCardDecoration();
        }

        _roster.AddCrew(crew, _currSlot);
        BattleStationsMessages.AddCrew(crew.id, _currSlot, delegate (NetMsg.Response response) {
            crewPanel.UpdateCardDecoration();
            TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string>() { {"event", "BattleStationChanged"}, {"slot", _currSlot.ToString() }, { "id", crew.id.ToString() } });
        }, delegate (NetMsg.Response response) {
            _roster.RemoveCrew(crew, _currSlot);
            if(previousIndex >= 0) {
                _roster.AddCrew(crew, previousIndex);
            }
            ErrorPanel.DoStandardError(response);
        });
    }

    /// <summary>
    /// Empties the slot in the roster first and adds the crew back if the server rejects it. The
    /// tutorial event reads _currSlot only when the response arrives.
    /// </summary>
    void OnRemoveClick(int index) {
        var crewInSlot = _roster.GetCrew(index);
        _roster.RemoveCrew(crewInSlot, index);
        BattleStationsMessages.RemoveCrew(crewInSlot.id, delegate(NetMsg.Response response) {
            TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string>() { { "event", "BattleStationChanged" }, { "slot", _currSlot.ToString() } });
            crewPanel.UpdateCardDecoration();
        },  delegate(NetMsg.Response response) {
            _roster.AddCrew(crewInSlot, index);
            ErrorPanel.DoStandardError(response);
        });
    }
}
