/*
 * Popup that lists crew experience training items for one target crew member. Open stores the crew
 * and sets Entered. OnEnter then wires the buttons, subscribes to item count changes and builds
 * the list. OnExit undoes the subscription and removes every button listener, so reopening does
 * not stack duplicate handlers.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TrainingPopUpPanel : UIReactionRoot
{
    public GameObject factionMissionObject;

    public GameObject itemListObject;
    public RectTransform itemsRoot;

    public Button factionMissionBtn;
    public Button honorHallBtn;
    public GameObject honorHallBtnContainer;
    public Button closeBtn;
    public ItemDisplay displayPrefab;
    public IncrementProgressControl circularProgressControl;
    private Crew _targetCrew;

    protected override void OnEnter()
    {
        base.OnEnter();
        closeBtn.interactable = true;
        closeBtn.onClick.AddListener(Close);
        factionMissionBtn.onClick.AddListener(OnFactionMission);
        honorHallBtn.onClick.AddListener(OnHonorHall);

        Character _character = Account.Instance.character;
        // Rebuilds the list whenever the character's item counts change, so a used training item
        // updates at once.
        _character.ItemCountChanged += Populate;

        Populate();

        // Hides the honor hall entry when honor is disabled in the environment. The null check
        // allows layouts without the container.
        if (!Account.Instance.environment.honorEnabled && honorHallBtnContainer != null)
        {
            honorHallBtnContainer.SetActive(false);
        }
    }

    protected override void OnExit()
    {
        base.OnExit();
        Character _character = Account.Instance.character;
        _character.ItemCountChanged -= Populate;

        honorHallBtn.onClick.RemoveAllListeners();
        factionMissionBtn.onClick.RemoveAllListeners();
        closeBtn.onClick.RemoveAllListeners();
        closeBtn.interactable = false;
    }

    /// <summary>
    /// The crew has to be stored before Entered is set, because entering runs Populate, which binds
    /// items to it.
    /// </summary>
    public void Open(Crew targetCrew)
    {
        _targetCrew = targetCrew;
        Entered = true;
    }

    public void Close()
    {
        Entered = false;
    }

    /// <summary>
    /// Builds one display per training archetype in the server config. Owned items are bound to the
    /// target crew, and clicking uses one of them on that crew. Archetypes the player doesn't own
    /// are shown at 0.3 alpha with no action.
    /// </summary>
    void Populate()
    {
        // Clear out any previous content items
        itemsRoot.ClearChildren();

        foreach (EquipmentArchetype trainingArchetype in ConfigFromServer.Instance.crewExperienceTrainings)
        {
            ItemDisplay itemDisplay = Instantiate(displayPrefab);
            itemDisplay.transform.SetParent(itemsRoot, false);

            // Do we have any of these items?
            Item item = Account.Instance.character.FindItemByArchetypeId(trainingArchetype.id);
            if (item != null)
            {
                item.TargetedCrew = _targetCrew;
                itemDisplay.progressControl = circularProgressControl;
                // Each lambda captures the item from its own loop pass, so every display uses its
                // own item.
                itemDisplay.SetForCrewTrainingUse(item, false, () => { item.UseExperienceTraining(_targetCrew, 1); }, 0);
            }
            else
            {
                itemDisplay.Set(trainingArchetype, false, null);
                itemDisplay.itemCanvas.alpha = 0.3f;
            }
        }
    }

    /// <summary>
    /// Closes crew details before toggling the shuttle bay, so the mission screen isn't stacked
    /// over the crew view.
    /// </summary>
    void OnFactionMission()
    {
        UIMgr.Instance.ClosePanel<CrewDetailsPanel>();
        UIMgr.Instance.TogglePanel(typeof(ShuttleBayPanel));

    }

    void OnHonorHall()
    {
        UIMgr.Instance.ClosePanel<CrewDetailsPanel>();
        UIMgr.Instance.TogglePanel(typeof(HonorStorePanel));
    }

}
