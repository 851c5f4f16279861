/*
 * Renders one demanded item of a gather adventure: the item icon, how many the character holds
 * against the count required, and a status color and sprite. Clicking the item routes the player
 * by case. It shows a notice when the demand is already met, opens the specialist crafting panel
 * for craftable items, makes an admin give-item call or shows notices for golden octopus
 * adventures, and otherwise opens the item-get panel. Counts are drawn once per Set, so the owner
 * calls Set again to refresh them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Events = UnityEngine.Events;

public class GatherQuestSlot : MonoBehaviour {

    [Header("Sprites")]
    public Sprite addSprite;
    public Sprite getSprite;

    [Header("Item")]
    public ItemDisplay itemDisplay;

    [Header("Items")]
    public Image statusImg;
    public CanvasGroup statusGroup;

    [Header("Goal")]
    public TextMeshProUGUI inventoryAmount;
    public TextMeshProUGUI goalAmount;

    public enum EquipState { EQUIPPED, EQUIP, BUILD, GET };

    private Demands.Demand _demand;

    public void Set(SpecialistCraftPanelContext context, EquipmentArchetype archetype) {
        // The slot index picks the demand this slot represents; it must be within the adventure's
        // demands.
        _demand = context.adventure.demands[context.slotIndex];

        itemDisplay.Set(archetype, false, delegate {
            // Counted at click time, not taken from the value drawn in Set, so a stale display
            // still routes correctly.
            int itemCount = Account.Instance.character.GetItemCount(_demand.archetypeId);
            if (itemCount >= _demand.count) {
                ConfirmationPopupPanel.Build()
                    .TTitle("ObtainDemandsFullTitle")
                    .TMessage("ObtainDemandsFullMessage")
                    .UseBigConfirm(true)
                    .Show();
                return; // Already supplied
            }

            if (archetype.IsCraftable()) {
                OpenCraftPanel(context);
            } else if (context.adventure.golden_octopus == true) {
                var godMode = Account.Instance.character.itemGodMode;
                if (godMode == 1) { // GodMode: 1, Confirm first
                    ConfirmationPopupPanel.Build()
                        .Title("Golden Octopus!!")
                        .Message("Cheat yourself the Golden Octopus?")
                        .UseBigConfirm(true)
                        .ConfirmText("Cheat?")
                        .OnConfirm(() => { GiveItemCheat(archetype); })
                        .Show();
                } else if (godMode == 2) { // GodMode: 2, Don't Confirm
                    GiveItemCheat(archetype);
                } else { // Just show error (or nothing if cheats are off)
                    ConfirmationPopupPanel.Build()
                        .TMessage("ObtainRareCraftItem")
                        .TTitle("Obtain")
                        .UseBigConfirm(true)
                        .Show();
                }
            } else {
                OpenGetPanel(archetype);
            }
        });

        SetInventoryDependents();
    }

    private void GiveItemCheat(EquipmentArchetype archetype) {
        AdminMessages.GiveItemById(archetype.id, null, ErrorPanel.DoStandardError);
    }

    private void OpenCraftPanel(SpecialistCraftPanelContext context) {
        GatherQuestPanel.OpenSpecialistCrafting(context);
    }

    private void OpenGetPanel(EquipmentArchetype archetype) {
        GatherQuestPanel.OpenItemGet(archetype);
    }

    /// <summary>
    /// Colors both counters green when the demand is met, orange when the shortfall can be crafted
    /// and red otherwise, while the status sprite shows add for craftable and get otherwise.
    /// </summary>
    private void SetInventoryDependents() {
        var character = Account.Instance.character;
        int count = character.GetItemCount(_demand.archetypeId);

        inventoryAmount.text = count.ToString();
        goalAmount.text = string.Format(" / {0}", _demand.count);

        Color32 finalColor = UIConfig.UIColor.RedIncomplete;
        if (count >= _demand.count) {
            finalColor = UIConfig.UIColor.Green;
            statusGroup.SetVisible(false);
        } else {
            statusGroup.SetVisible(true);

            // Checks only the missing amount: with 5 required and 2 held it asks about crafting 3,
            // and the Max keeps the request at zero or above.
            if (ConfigFromServer.RecipeTree.CanCraftIndirectly(_demand.archetypeId, null, Mathf.Max(0, _demand.count - count))) {
                finalColor = UIConfig.UIColor.Orange;
                statusImg.sprite = addSprite;
                statusImg.color = UIConfig.UIColor.Orange;
            } else {
                statusImg.sprite = getSprite;
                statusImg.color = UIConfig.UIColor.RarityColors[2];
            }
        }

        inventoryAmount.color = finalColor;
        goalAmount.color = finalColor;
    }
}
