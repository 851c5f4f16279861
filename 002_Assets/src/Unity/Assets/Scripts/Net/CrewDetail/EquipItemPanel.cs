/*
 * Drives the panel for one crew equipment slot and decides whether the player can equip, build,
 * get or replicate the slot's item. Open hides the crafting and item-get sub-panels of
 * CrewDetailsPanel, stores the slot context and calls PopulateEquipItems. That method looks up the
 * slot's archetype through a callback, counts owned copies and calls SetItem to set texts and
 * button listeners. Each populate first removes all button listeners, so repeated calls don't
 * stack handlers. Closing clears the context and raises OnClose with the equipped slot index, or
 * -1 when nothing was equipped.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TalreRia.Net;

public class EquipItemPanel : UIReactionRoot
{
    public Button btnBack;
    public ItemDisplay itemDisplay;
    public TMPro.TextMeshProUGUI statusTxt;
    public CanvasGroup lockStatusGroup;
    public Button actionBtn;
    public TMPro.TextMeshProUGUI actionTxt;

    public Button equipBtn;
    public TMPro.TextMeshProUGUI equipTxt;

    public Button replicateButton;
    public TMPro.TextMeshProUGUI replicateTxt;

    /// <summary>
    /// Receives the slot index that was just equipped, or -1 when the panel closes without
    /// equipping.
    /// </summary>
    public event Action<int> OnClose;

    /// <summary>
    /// Null after Cleanup. DoEquip checks it before reporting back, because the panel can be closed
    /// while its request is pending.
    /// </summary>
    EquipPanelContext _context;
    EquipmentArchetype _archetype;
    Character _character;
    /// <summary>
    /// Number of copies of the archetype the character owns, set in PopulateEquipItems.
    /// </summary>
    int _count;

    public void Open(EquipPanelContext context)
    {
        // The sibling crafting and item-get panels are marked not entered and hidden, so only this
        // panel is active.
        var detailPanel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
        detailPanel.craftingPanel.Entered = false;
        detailPanel.itemGetPanel.Entered = false;
        detailPanel.itemGetPanel.gameObject.SetActive(false);
        detailPanel.itemGetPanel.HideDetailPanel();
        detailPanel.craftingPanel.gameObject.SetActive(false);

        _context = context;
        Entered = true;

        PopulateEquipItems();
    }

    void Start()
    {
        btnBack.onClick.AddListener(this.OnBack);
    }

    public void OnBack()
    {
        // -1 tells OnClose listeners that nothing was equipped.
        OnBackWithEquippedSlot(-1);
    }

    public void OnBackWithEquippedSlot(int equippedSlot)
    {
        // Cleanup runs before OnClose, so listeners see a panel with no context and no button
        // handlers.
        Cleanup();
        Entered = false;
        if (OnClose != null)
        {
            OnClose(equippedSlot);
        }
    }

    public void Cleanup()
    {
        _context = null;
        equipBtn.onClick.RemoveAllListeners();
        actionBtn.onClick.RemoveAllListeners();
        replicateButton.onClick.RemoveAllListeners();
    }

    public void DimAndDisable(bool value = true)
    {
        // true dims the panel to 0.8 alpha and blocks input; false restores full alpha and
        // interactivity.
        GetComponent<CanvasGroup>().alpha = value ? 0.8f : 1.0f;
        GetComponent<CanvasGroup>().interactable = !value;
    }

    public void PopulateEquipItems()
    {
        equipBtn.onClick.RemoveAllListeners();
        actionBtn.onClick.RemoveAllListeners();
        replicateButton.onClick.RemoveAllListeners();

        _character = Account.Instance.character;
        // _archetype and _count are set only inside this callback, so SetItem runs only once the
        // archetype is known.
        ItemArchetypeCache.Instance.WithArchetype(_context.slot.archetypeId, archetype =>
        {
            _archetype = archetype;
            _count = _character.GetItemCount(_archetype.id);

            SetItem();
        });
    }

    void DoEquip()
    {
        // The button is disabled while the request is pending and re-enabled on either outcome.
        equipBtn.interactable = false;
        // Equips from the smallest stack of this archetype.
        var item = _character.FindSmallestStack(_archetype.id);
        ItemMessages.Equip(_context.crew.id, item.id, _context.index, delegate (NetMsg.Response request)
        {
            equipBtn.interactable = true;
            if (_context != null)
            {
                // On success the panel closes and reports the equipped slot index.
                OnBackWithEquippedSlot(_context.index);
            }
        }, delegate (NetMsg.Response response)
        {
            equipBtn.interactable = true;
            ErrorPanel.DoStandardError(response);
        });
    }


    void DoGet()
    {
        // The action and replicate buttons hide while the item-get sub-panel is open; the crafting
        // sub-panel is marked not entered and hidden.
        actionBtn.gameObject.SetActive(false);
        replicateButton.gameObject.SetActive(false);

        var detailPanel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
        detailPanel.craftingPanel.Entered = false;
        detailPanel.itemGetPanel.gameObject.SetActive(true);
        detailPanel.craftingPanel.gameObject.SetActive(false);
        detailPanel.itemGetPanel.HideDetailPanel();
        detailPanel.itemGetPanel.Open(_context, _archetype);
    }

    void DoReplicate()
    {
        // The check receives a callback that closes CrewDetailsPanel; ReplicatorPanel opens only
        // when the check returns true.
        if (ReplicatorPanel.CheckIfReplicationAllowed(() => UIMgr.Instance.ClosePanel<CrewDetailsPanel>()))
        {
            ReplicatorPanel.Open(_archetype, _context);
        }
    }

    void DoCraft()
    {
        DoCraftWithContext(_context.CreateCraftPanelContext(_archetype));
    }

    /// <summary>
    /// Takes a ready CraftPanelContext; DoCraft builds one from the slot context and archetype. It
    /// shows the crafting sub-panel and hides the item-get one.
    /// </summary>
    public void DoCraftWithContext(CraftPanelContext context)
    {
        actionBtn.gameObject.SetActive(false);
        replicateButton.gameObject.SetActive(false);

        var detailPanel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
        detailPanel.itemGetPanel.Entered = false;
        detailPanel.itemGetPanel.gameObject.SetActive(false);
        detailPanel.craftingPanel.gameObject.SetActive(true);
        detailPanel.itemGetPanel.HideDetailPanel();
        detailPanel.craftingPanel.Open(context);
    }


    /// <summary>
    /// Picks one of three layouts. An equipped slot gets an Understood button that closes the
    /// panel. A slot whose level is met, with the item owned, gets an Equip button. Anything else
    /// gets Build or Get plus Replicate. Listeners are added here without removal, so this relies
    /// on PopulateEquipItems having cleared them.
    /// </summary>
    public void SetItem()
    {
        statusTxt.color = UIConfig.UIColor.White;
        string text = null;
        Color color = UIConfig.UIColor.RedIncomplete;

        // The level text turns red and the lock group shows only when the slot level is above the
        // crew level, e.g. slot 20 on a level-15 crew.
        if (_context.slot.level > _context.crew.level)
        {
            statusTxt.text = LanguageManager.Get("RequiresLvl") + _context.slot.level.ToString();
            statusTxt.color = UIConfig.UIColor.RedIncomplete;
            lockStatusGroup.alpha = 1;
        }
        else
        {
            statusTxt.text = LanguageManager.Get("RequiresLvl") + _context.slot.level.ToString();
            statusTxt.color = UIConfig.UIColor.White;
            lockStatusGroup.alpha = 0;
        }

        // Have item
        if (_count > 0)
        {
            color = UIConfig.UIColor.White;
        }
        else
        {
            text = "0";
        }


        // Is equipped!
        if (_context.equippedArchetype != 0)
        {
            statusTxt.text = LanguageManager.Get("Equipped");
            replicateButton.gameObject.SetActive(false);

            actionBtn.gameObject.SetActive(false);

            equipBtn.gameObject.SetActive(true);
            equipTxt.text = LanguageManager.Get("Understood");
            equipBtn.onClick.AddListener(this.OnBack);
            text = null;
        }
        // Level requirement is met and item is owned...
        else if (_context.slot.level <= _context.crew.level && _count > 0)
        {
            equipBtn.gameObject.SetActive(true);
            actionBtn.gameObject.SetActive(false);
            replicateButton.gameObject.SetActive(false);

            equipBtn.onClick.AddListener(this.DoEquip);
            equipTxt.text = LanguageManager.Get("EquipItem");
        }
        // Level requirement is not met or item is missing...
        else
        {
            actionBtn.gameObject.SetActive(true);
            replicateButton.gameObject.SetActive(true);
            replicateTxt.text = LanguageManager.Get("ReplicateAction");
            replicateButton.onClick.AddListener(this.DoReplicate);

            // Can craft...
            if (_archetype.IsCraftable())
            {
                equipBtn.gameObject.SetActive(false);
                actionTxt.text = LanguageManager.Get("Build");
                actionBtn.onClick.AddListener(this.DoCraft);

                if (_archetype.CanCraft())
                {
                    actionBtn.GetComponent<Image>().color = UIConfig.UIColor.DefaultOrange;
                }
                else
                {
                    actionBtn.GetComponent<Image>().color = UIConfig.UIColor.DefaultBlue;
                }
            }

            // Can't craft, get...
            else
            {
                equipBtn.gameObject.SetActive(false);
                actionTxt.text = LanguageManager.Get("Get");
                actionBtn.onClick.AddListener(this.DoGet);
                actionBtn.GetComponent<Image>().color = UIConfig.UIColor.DefaultBlue;
            }

        }


        itemDisplay.Set(_archetype, _count, color, text);

        // Sends a ui_event / equip_item custom event tagged with the archetype id each time the
        // item is set up.
        new TalreRia.CustomEvent(SingletonMonoBehaviour<GameInit, DontCreateOnRequest>.instance, _archetype.id.ToString()).Category("ui_event").Subcategory("equip_item").Send();
    }

    /// <summary>
    /// Shows the equip prompt only when a stack is owned and the crew meets the slot level;
    /// otherwise it does nothing.
    /// </summary>
    public void DisplayEquipConfirm()
    {
        Item item = _character.FindSmallestStack(_archetype.id);
        if (item != null && _context.slot.level <= _context.crew.level)
        {
            ConfirmationPopupPanel.Build()
                .ConfirmText(LanguageManager.Get("EquipItem"))
                .CancelText(LanguageManager.Get("NotNow"))
                .TTitle("ItemBuilt")
                .TMessage("ItemBuiltMessageFull", _archetype.name)
                .OnConfirm(() => OnEquipConfirm(item))
                .Show();
        }
    }

    void OnEquipConfirm(Item item)
    {
        // The UI stays locked until the equip reply. On success the context is marked equipped
        // with this archetype and the panel is repopulated, which switches SetItem to its equipped
        // layout.
        UIMgr.Instance.IsUILocked = true;
        ItemMessages.Equip(_context.crew.id, item.id, _context.index, delegate (NetMsg.Response _)
		{
			UIMgr.Instance.IsUILocked = false;
            _context.equippedArchetype = _archetype.id;
			PopulateEquipItems();
		}, new NetMsg.CallbackDelegate(ErrorPanel.DoStandardErrorUnlockUI));
    }
}
