/*
 * Lists a ship's battle actions as clickable slots and shows the clicked action in a preview
 * container, which its own button hides again. Set tears down any previous slots and builds one
 * per entry in the ship's actions. It must follow Start, which creates the slot list that CleanUp
 * walks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkirmishShipActionDisplay : MonoBehaviour
{
    [SerializeField] private GameObject _actionSlotPrefab;
    [SerializeField] private GameObject _abilityContianer;
    [SerializeField] private Button _abilityContainerButton;
    [SerializeField] private ShipActionPreviewPrefab _shipActionPreviewPrefab;

    private List<ShipBattleActionDisplay> ActionSlots { get; set; }

    public void Start()
    {
        ActionSlots = new List<ShipBattleActionDisplay>();

        TransformExtensions.ClearChildren(transform);

        _abilityContainerButton.onClick.AddListener(() =>
        {
            _abilityContianer.SetActive(false);
        });

        _abilityContianer.SetActive(false);
    }

    private void OnDestroy()
    {
        _abilityContainerButton.onClick.RemoveAllListeners();
    }

    public void CleanUp()
    {
        for (int i = 0; i < ActionSlots.Count; i++)
        {
            ActionSlots[i].button.onClick.RemoveAllListeners();
        }
        ActionSlots.Clear();

        TransformExtensions.ClearChildren(transform);
    }

    public void Set(ShipInfo ship)
    {
        CleanUp();
        CreateActionSlotsForShip(ship);
    }

    private void CreateActionSlotsForShip(ShipInfo ship)
    {
        for (int i = 0; i < ship.actions.Length; i++)
        {
            // Copy of the loop counter for the click closure; capturing i itself would give every
            // slot the final count.
            int index = i;
            GameObject actionSlotObj = Instantiate(_actionSlotPrefab);
            actionSlotObj.transform.SetParent(transform, false);
            ShipBattleActionDisplay actionSlot = actionSlotObj.GetComponent<ShipBattleActionDisplay>();
            actionSlot.Set(ship.actions[i], true, ship);

            actionSlot.button.onClick.AddListener(() =>
            {
                OnSlotClick(index);
            });

            ActionSlots.Add(actionSlot);
        }
    }

    private void OnSlotClick(int index)
    {
        ShipBattleActionDisplay slot = ActionSlots[index];
        _shipActionPreviewPrefab.Set(slot.Action, slot.Color, Skill.none);
        _abilityContianer.SetActive(true);
    }
}
