/*
 * Lets the player assign crew to a ship's battle stations for the current skirmish event, keeping
 * the slot views in step with a BattleStations.Roster. Set rebuilds everything: it cleans up the
 * previous roster and slots, creates a roster and one slot per station, subscribes OnRosterChanged
 * and seeds the roster from the server's station list. Clicking a slot opens the shared
 * SelectCrewPanel. Choosing or deselecting a crew changes the roster at once, then sends the
 * change to the server and undoes it if the request fails. Each change first checks
 * HasPhaseChanged and closes the surrounding panel with an error when edits no longer apply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TalreRia;

public class SkirmishBattleStationsDisplay : MonoBehaviour
{
    [SerializeField] private GameObject _actionSlotPrefab;
    [SerializeField] private SelectCrewPanel _selectCrewPanel;
    [SerializeField] private GameObject _abilityContianer;
    [SerializeField] private Button _abilityContainerButton;
    [SerializeField] private ShipActionPreviewPrefab _shipActionPreviewPrefab;

    private Ship CurrentShip { get; set; }
    private List<BattleStationSlotDisplay> ActionSlots { get; set; }
    public BattleStations.Roster Roster { get; set; }
    /// <summary>
    /// -1 means no slot is selected; the value indexes both Roster and ActionSlots.
    /// </summary>
    private int SelectedSlotIndex { get; set; }

    /// <summary>
    /// Read anew from the account on every access, so it reflects the current event rather than the
    /// one present when Set ran.
    /// </summary>
    private GameEvent.SkirmishEventContent Skirmish => Account.Instance.character.GetCurrentEvent().SkirmishContent;

    public void Start()
    {
        ActionSlots = new List<BattleStationSlotDisplay>();
        Roster = new BattleStations.Roster();

        TransformExtensions.ClearChildren(transform);

        _abilityContainerButton.onClick.AddListener(() => {
            _abilityContianer.SetActive(false);
        });

        _abilityContianer.SetActive(false);
    }

    private void OnDestroy()
    {
        _abilityContainerButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Unsubscribing before dropping the roster keeps the old roster from calling into this
    /// display. Button listeners are removed before the slot objects are cleared with the children.
    /// </summary>
    public void CleanUp()
    {
        if (Roster != null)
        {
            Roster.Changed -= OnRosterChanged;
        }

        Roster = null;

        for (int i = 0; i < ActionSlots.Count; i++)
        {
            ActionSlots[i].button.onClick.RemoveAllListeners();
        }
        ActionSlots.Clear();

        TransformExtensions.ClearChildren(transform);
        _selectCrewPanel.Cleanup(false);
    }

    private void CreateActionSlotsForShip(Ship ship)
    {
        for (int i = 0; i < ship.battleStations.Length; i++)
        {
            // Copies the loop counter because a C# for-loop variable is shared across iterations;
            // capturing i directly would make every button report the final count.
            int index = i;
            BattleStations.Slot slot = ship.battleStations[i];

            GameObject actionSlotObj = Instantiate(_actionSlotPrefab);
            actionSlotObj.transform.SetParent(transform, false);
            BattleStationSlotDisplay actionSlot = actionSlotObj.GetComponent<BattleStationSlotDisplay>();
            actionSlot.SetSlot(slot);

            actionSlot.button.onClick.AddListener(() =>
            {
                OnSlotClick(index);
            });

            ActionSlots.Add(actionSlot);
        }
    }

    public void Set(Ship ship, GameEvent.SkirmishEventContent.SkirmishEventBattleStation[] skirmishStations)
    {
        // Set calls CleanUp, which uses the ActionSlots list created in Start, so Set has to come
        // after Start has run.
        SelectedSlotIndex = -1;

        CurrentShip = ship;

        CleanUp();
        // The roster is sized to the ship's station count and subscribed before the seeding loop,
        // so any Changed raised while the saved crew are added reaches the slot views.
        Roster = new BattleStations.Roster(CurrentShip.battleStations.Length);
        Roster.Changed += OnRosterChanged;
        CreateActionSlotsForShip(CurrentShip);

        for (int i = 0; i < skirmishStations.Length; i++)
        {
            var station = skirmishStations[i];
            var crew = Account.Instance.character.FindCrew(station.crewID);
            Roster.AddCrew(crew, station.shipSlot);
        }
    }

    /// <summary>
    /// If the selected slot holds crew, shows that slot's action preview in the ability container;
    /// if it is empty, closes any ActionPreviewPopup instead.
    /// </summary>
    private void UpdateSelectedAction()
    {
        Crew crew = Roster.GetCrew(SelectedSlotIndex);

        if (crew != null)
        {
            BattleStationSlotDisplay slot = ActionSlots[SelectedSlotIndex];
            _shipActionPreviewPrefab.Set(slot.Action, slot.actionDisplay.Color, Skill.none);
            _abilityContianer.SetActive(true);
        }
        else
        {
            UIMgr.Instance.ClosePanel<ActionPreviewPopup>();
        }
    }

    private void ToggleSlotSelection(int index)
    {
        for (int i = 0; i < ActionSlots.Count; i++)
        {
            ActionSlots[i].SetSelection(i == index);
        }
    }

    private void UpdateSlots()
    {
        for (int i = 0; i < ActionSlots.Count; i++)
        {
            var crew = Roster.GetCrew(i);
            if (crew == null)
            {
                ActionSlots[i].Set(null, CurrentShip, false);
            }
            else
            {
                ActionSlots[i].Set(crew.action, CurrentShip, Skirmish.CrewHasBonus(crew));
            }
        }
    }

    private void OnRosterChanged()
    {
        UpdateSlots();
        UpdateSelectedAction();
    }

    void OnSlotClick(int index)
    {
        // Clicking the slot that is already selected while the crew panel is open acts as a toggle
        // and closes the panel.
        if (SelectedSlotIndex == index && _selectCrewPanel.gameObject.activeSelf)
        {
            _selectCrewPanel.OnCloseClick();
            return;
        }

        SelectedSlotIndex = index;
        ToggleSlotSelection(index);
        UpdateSelectedAction();

        // Only the station's own skill is forced onto the cards and used for sorting.
        Skill skill = CurrentShip.battleStations[index].skill;
        Skill[] skills = new Skill[] { skill };

        Crew crew = Roster.GetCrew(SelectedSlotIndex);

        // Offers crew with no passive status or already in a battle station, sorted highest skill
        // first because c2 is compared to c1; with values 50 and 80, the crew with 80 is listed
        // first. The current occupant is preselected, and OnCrewSelected treats a null choice as
        // clearing the slot.
        SelectCrewPanel.Build(_selectCrewPanel)
            .CrewFilter(c => (c.PassiveStatus == CrewPassiveStatus.None || c.PassiveStatus == CrewPassiveStatus.InBattleStation))
            .CurrentCrew(crew)
            .CurrentCrewIsSelected()
            .CrewSorter((c1, c2) => c2.GetSkillValue(skill, true).CompareTo(c1.GetSkillValue(skill, true)))
            .OnSelected(OnCrewSelected)
            .ShowCloseButton()
            .OnClose(OnCrewSelectClosed)
            .UseDeselect()
            .ForceSkillDisplay(skills)
            .CardDecorator(this.ShowSkirmishBonus)
            .Show();

        _selectCrewPanel.UpdateCardDecoration();
    }

    /// <summary>
    /// Card decorator: marks each offered crew card with whether that crew earns the skirmish
    /// bonus.
    /// </summary>
    void ShowSkirmishBonus(CrewCard crewCard)
    {
        var cardBattlestationParts = crewCard.GetComponent<CrewCardBattleStations>();
        var crewHasBonus = Skirmish.CrewHasBonus(crewCard.crew);

        cardBattlestationParts.ShowBonus(crewHasBonus);
    }

    void OnCrewSelectClosed()
    {
        // Resetting to -1 clears every slot highlight, since no index matches it.
        SelectedSlotIndex = -1;
        ToggleSlotSelection(SelectedSlotIndex);
        UpdateSelectedAction();

        _abilityContianer.SetActive(false);
    }

    void OnCrewSelected(Crew crew)
    {
        if (HasPhaseChanged())
        {
            var phaseChangedtelemEvent = 
                new TalreRia.CustomEvent("skirmishbattlestations_panel_error")
                .Category("skirmish")
                .Subcategory("phase_change_error")
                .Value("crew_selected");
            phaseChangedtelemEvent.Send();

            string title = LanguageManager.instance.GetValue("EventPhaseComplete");
            string message = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
            CloseParentPanel();
            ErrorPanel.DoStandardError(title, message);
                return;
        }

        if (crew == null)
        {
            OnRemoveClick(SelectedSlotIndex);
            return;
        }

        // Remembers where the crew sat before, so a failed request can put it back; -1 means it
        // was not on the roster.
        int previousIndex = -1;
        // A crew already assigned elsewhere is moved: it leaves its old slot before joining the
        // selected one, so it does not hold two stations at once.
        if (Roster.Contains(crew))
        {
            previousIndex = Roster.IndexOfCrew(crew);

            if (previousIndex >= 0)
            {
                Roster.RemoveCrew(crew, previousIndex);
            }

            ActionSlots[SelectedSlotIndex].Set(crew.action, CurrentShip, Skirmish.CrewHasBonus(crew));
            _selectCrewPanel.UpdateCardDecoration();
        }

        // Optimistic update: the roster changes before the server answers.
        Roster.AddCrew(crew, SelectedSlotIndex);

        BattleStationsMessages.AddCrewForEvent(crew.id, SelectedSlotIndex,
            response =>
            {
                _selectCrewPanel.UpdateCardDecoration();
            }, response =>
            {
                // Rollback on failure removes the crew from the new slot and, if it moved,
                // restores it to the slot it left. It then reports the failure as a phase change
                // and closes the panel.
                Roster.RemoveCrew(crew, SelectedSlotIndex);
                if (previousIndex >= 0)
                {
                    Roster.AddCrew(crew, previousIndex);
                }

                var phaseChangedtelemEvent = 
                    new TalreRia.CustomEvent("skirmishbattlestations_panel_error")
                    .Category("skirmish")
                    .Subcategory("phase_change_error")
                    .Value("crew_selected2");
                phaseChangedtelemEvent.Send();

                string title = LanguageManager.instance.GetValue("EventPhaseComplete");
                string message = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
                CloseParentPanel();
                ErrorPanel.DoStandardError(title, message);
            });
    }

    /// <summary>
    /// Called only from OnCrewSelected for a null choice, so index is the selected slot and the
    /// removed crew is its current occupant.
    /// </summary>
    void OnRemoveClick(int index)
    {
        if (HasPhaseChanged())
        {
            var phaseChangedtelemEvent = 
                new TalreRia.CustomEvent("skirmishbattlestations_panel_error")
                .Category("skirmish")
                .Subcategory("phase_change_error")
                .Value("crew_remove");
            phaseChangedtelemEvent.Send();

            string title = LanguageManager.instance.GetValue("EventPhaseComplete");
            string message = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
            CloseParentPanel();
            ErrorPanel.DoStandardError(title, message);
            return;
        }

        var crewInSlot = Roster.GetCrew(index);
        // Removed locally first; the failure callback re-adds the same crew at the same index.
        Roster.RemoveCrew(crewInSlot, index);

        BattleStationsMessages.RemoveCrewForEvent(crewInSlot.id,
            response =>
            {
                _selectCrewPanel.UpdateCardDecoration();
            }, response =>
            {
                Roster.AddCrew(crewInSlot, index);

                var phaseChangedtelemEvent = 
                    new TalreRia.CustomEvent("skirmishbattlestations_panel_error")
                    .Category("skirmish")
                    .Subcategory("phase_change_error")
                    .Value("crew_remove2");
                phaseChangedtelemEvent.Send();

                string title = LanguageManager.instance.GetValue("EventPhaseComplete");
                string message = LanguageManager.instance.GetValue("EventPhaseCompleteMessage");
                CloseParentPanel();
                ErrorPanel.DoStandardError(title, message);
            });
    }

    /// <summary>
    /// Check whether the skirmish phase has changed from when the player initially saw it
    /// </summary>
    public static bool HasPhaseChanged()
    {
        // Returns true when the current event is missing, has ended, is not in its skirmish phase,
        // is at "available" progress, or has no ship. Any of these means station edits no longer
        // apply. The method is static and reads only global account state.
        var currentEvent = Account.Instance.character.GetCurrentEvent();
        if(currentEvent == null ||
            currentEvent.HasEnded() ||
            !currentEvent.IsSkirmishPhase)
        {
            return true;
        }

        var skirmishEventContent = (GameEvent.SkirmishEventContent)currentEvent.content;
        if(skirmishEventContent.currentProgress == "available" || skirmishEventContent.Ship ==null)
        {
            return true;
        }

        return false;
    }

    public void CloseParentPanel()
    {
        // Does nothing when the start panel is not found; otherwise the crew panel is closed
        // before its parent.
        var startBattlePanel = UIMgr.Instance.FindPanel<SkirmishBattleStartPanel>();
        if(startBattlePanel != null)
        {
            if (_selectCrewPanel.gameObject.activeSelf)
                _selectCrewPanel.OnCloseClick();

            startBattlePanel.Close();
        }
    }
}
