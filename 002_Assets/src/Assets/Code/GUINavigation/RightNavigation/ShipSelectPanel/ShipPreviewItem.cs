/*
 * Displays one ship schematic entry in the ship select list and turns its action button into the
 * right call back to ShipSelectPanel. Set is the entry point: it stores the entry, panel and
 * optional skirmish event config in fields, fills name, stats, traits and battle actions through
 * UpdateShipInfo, and writes the level through UpdateShipLevelInfo. It then shows whether the ship
 * is current, owned or unowned and draws schematic progress. Next it chooses a ShipPreviewAction,
 * which CorrectActionForEvent remaps during an event, and a SetAction method restyles and wires
 * the button. CleanUp empties the texts, images and listeners again, and ShipPreviewModel carries
 * the bound data and works out whether the ship is the current one.
 */
using System.Linq;
using System.Text;

using UnityEngine;
using TelveVia;
using UnityEngine.UI;
using VirtualList;
using TMPro;
using MaterialUI;

public class ShipPreviewItem : MonoBehaviour, IViewFor<ShipPreviewModel>
{
    public TextMeshProUGUI nameTxt;
    public TextMeshProUGUI descriptionTxt;
    public TextMeshProUGUI countTxt;
    public TextMeshProUGUI labelTxt;
    public TextMeshProUGUI levelLabelTxt;
    public TextMeshProUGUI maxLevelTxt;
    public TextMeshProUGUI levelValueTxt;
    public TextMeshProUGUI actionBtnText;
    
    public Image sliderFill;
    public Slider slider;
    public WebSprite schematic;
    public WebSprite shipIcon;

    public Button infoBtn;
    public Button actionBtn;

    public Image shipclassIcon;
    public TextMeshProUGUI shipclassText;

    public CanvasGroup schematicGroup;
    public CanvasGroup currentShipGroup;
    public CanvasGroup ownedShipGroup;
    public CanvasGroup unownedSchematicOverlay;

    public BattleStat shieldStat;
    public BattleStat hullStat;
    public BattleStat attackStat;
    public BattleStat accuracyStat;
    public BattleStat evasionStat;
    public TextMeshProUGUI antimatterStatTxt;
    public TextMeshProUGUI traitTxt;
    public TextMeshProUGUI advancedStats;

    public RarityDisplay rarityDisplay;    
    public ShipBattleActionDisplay[] actions;
    public GameObject eventBonus;
    public TextMeshProUGUI eventBonusTxt;


    /// <summary>
    /// Cached by Set so the button callbacks (OnBuildShip, OnSelectShip, OnAssignEventShip) act on
    /// the entry bound most recently.
    /// </summary>
    ShipSchematicInfo schematicInfo;
    Ship characterShip;
    ShipSelectPanel _panel;
    public ShipSchematicManager.ShipPreviewEntry shipPreviewEntry;

    /// <summary>
    /// Set treats a non-null value as event mode, and CleanUp resets it to null.
    /// </summary>
    GameEvent.SkirmishEventContent.SkirmishEventConfig _eventConfig;

    public void Set(ShipPreviewModel previewModel)
    {
        // Event mode depends only on whether the model carries a skirmish config, not on the
        // account's current event.
        _eventConfig = previewModel.SkirmishEventConfig;
        bool isEvent = _eventConfig != null;
        // The bonus badge is hidden on every bind, and only SetEventCosmetics turns it back on, so
        // a badge from an earlier bind does not carry over.
        if (eventBonus != null)
        {
            eventBonus.SetActive(false);
        }

        shipPreviewEntry = previewModel.ShipPreviewEntry;
        _panel = previewModel.ShipSelectPanel;
        ShipSchematicInfo info = shipPreviewEntry.info;
        int count = shipPreviewEntry.count;
        Ship ship = shipPreviewEntry.characterShip;
        ShipSchematicManager.ShipPreviewAction action = shipPreviewEntry.currentAction;
        
        
        // With no schematic info nothing is drawn or wired. The entry, panel and event config are
        // already stored, but characterShip and schematicInfo keep their earlier values.
        if (info==null)
            return;


        this.characterShip = ship;
        this.schematicInfo = info;

        bool isCurrentShip = previewModel.IsCurrentShip;

        // The cost is the number of schematics needed. For example, cost 10 with 7 held gives
        // canAfford false, a gray "7/10" and a slider at 7 of 10, while 10 or more held turns them
        // orange.
        int maxCount = info.cost;
        bool canAfford = maxCount <= count;
        Color schematicColor = canAfford ? UIConfig.UIColor.Orange : UIConfig.UIColor.Gray;
        // The name stays light gray until the character owns a ship of this schematic.
        Color shipNameColor = ship == null ? UIConfig.UIColor.LightGray : UIConfig.UIColor.Orange;

        UpdateShipInfo(info.ship);
        UpdateShipLevelInfo();
        
        if (schematic != null)
        {
            schematic.ImageRef = info.icon;
        }

        bool currentIsVisible = false;
        bool ownedIsVisible = false;

        // Exactly one of the three groups shows: the current ship, another owned ship, or the
        // unowned overlay when neither applies.
        currentIsVisible = isCurrentShip;
        ownedIsVisible = !isCurrentShip && ship != null;

        if (currentShipGroup != null)
        {
            currentShipGroup.SetVisible(currentIsVisible);
        }

        if (ownedShipGroup != null)
        {
            ownedShipGroup.SetVisible(ownedIsVisible);
        }

        if (unownedSchematicOverlay != null)
        {
            unownedSchematicOverlay.SetVisible(!(currentIsVisible || ownedIsVisible));
        }


        // A schematic with zero cost shows no schematic progress group.
        if (schematicGroup != null && info.cost > 0)
        {
            schematicGroup.SetVisible(true);
        }
        else
        {
            schematicGroup.SetVisible(false);
        }

        if (countTxt != null)
        {
            countTxt.color = schematicColor;
            countTxt.text = count + "/" + maxCount;
        }

        if (labelTxt != null)
        {
            labelTxt.color = schematicColor;
        }

        if (nameTxt != null)
        {
            nameTxt.color = shipNameColor;
        }

        if (sliderFill != null)
        {
            sliderFill.color = UIConfig.UIColor.Orange;
        }

        if (slider != null)
        {
            slider.minValue = 0f;
            slider.maxValue = maxCount;
            slider.value = count;
        }
        if (infoBtn != null)
        {
            // CleanUp removes this listener. The lambda captures previewModel, so details open for
            // the model of this bind.
            infoBtn.onClick.AddListener(() => { _panel.OnShowDetails(previewModel); });
        }
        // The listeners are cleared before the branch below, so only the listener added by the
        // chosen SetAction method stays on the button.
        actionBtn.onClick.RemoveAllListeners();

        if (actionBtn == null || actionBtnText == null)
            return;

        // During an event, the bonus badge shows only if the account's live event is in its
        // skirmish phase and lists this ship as a bonus ship. The action is then remapped for
        // event assignment.
        if (isEvent)
        {
            bool hasBonus = false;
            
            GameEvent currentEvent = Account.Instance.character.GetCurrentEvent();
            if (currentEvent != null && currentEvent.IsSkirmishPhase)
            {
                hasBonus = currentEvent.SkirmishContent.HasBonus(info.ship);
            }
            SetEventCosmetics(hasBonus);
            action = CorrectActionForEvent(isCurrentShip, action);
        }
        switch (action)
        {
            case ShipSchematicManager.ShipPreviewAction.BUILD:
                {
                    SetActionBuildShip();
                    break;
                }
            case ShipSchematicManager.ShipPreviewAction.GET_SCHEMATIC:
                {
                    SetActionGetSchematics();
                    break;
                }
            case ShipSchematicManager.ShipPreviewAction.NONE:
                {
                    SetActionDeactivate();
                    break;
                }
            case ShipSchematicManager.ShipPreviewAction.SWITCH_TO:
                {
                    SetActionSwitchToShip(isEvent);
                    break;
                }
            case ShipSchematicManager.ShipPreviewAction.UPGRADE:
                {
                    SetActionUpgradeShip();
                    break;
                }
        }

        // Long-press popups are registered on the battle action displays after UpdateShipInfo has
        // filled them with the ship's actions.
        RegisterActionPressListeners();
    }

    /// <summary>
    /// In event mode the current event ship can only be upgraded, and rows with no action are
    /// offered as SWITCH_TO. For example, current with BUILD becomes NONE, current with UPGRADE
    /// stays UPGRADE, and a non-current ship with NONE becomes SWITCH_TO.
    /// </summary>
    ShipSchematicManager.ShipPreviewAction CorrectActionForEvent(bool isCurrentShip, ShipSchematicManager.ShipPreviewAction defaultAction)
    {
        if (isCurrentShip && defaultAction != ShipSchematicManager.ShipPreviewAction.UPGRADE)
        {
            defaultAction = ShipSchematicManager.ShipPreviewAction.NONE;
        }
        else if (defaultAction == ShipSchematicManager.ShipPreviewAction.NONE || defaultAction == ShipSchematicManager.ShipPreviewAction.GET_SCHEMATIC && characterShip != null)
        {
            defaultAction = ShipSchematicManager.ShipPreviewAction.SWITCH_TO;
        }


        return defaultAction;
    }

    /// <summary>
    /// Levels are stored from zero and shown from one. An owned ship at level 2 with maxLevel 4
    /// reads "3/5", and an unowned schematic with maxLevel 4 reads "0/5". The max-level marker
    /// shows only when level equals maxLevel.
    /// </summary>
    void UpdateShipLevelInfo()
    {
        string shipLevelText = string.Empty;
        bool isMaxLevel = false;

        if (shipPreviewEntry.characterShip != null)
        {
            if (shipPreviewEntry.characterShip.level == shipPreviewEntry.characterShip.maxLevel)
            {
                isMaxLevel = true;
            }

            shipLevelText = ((shipPreviewEntry.characterShip.level + 1).ToString() + "/" + (shipPreviewEntry.characterShip.maxLevel + 1).ToString());
        }
        else
            shipLevelText = "0/" + (shipPreviewEntry.info.ship.maxLevel + 1).ToString();

        if (maxLevelTxt != null)
        {
            maxLevelTxt.enabled = isMaxLevel;
        }

        if (levelValueTxt != null)
        {
            levelValueTxt.text = shipLevelText;
        }
    }

    /// <summary>
    /// Build and upgrade share the primary button style, and both call the panel's OnBuildShip with
    /// the stored schematicInfo. Only the label differs.
    /// </summary>
    void SetActionBuildShip()
    {
        if (actionBtn == null || actionBtnText == null)
            return;

        ColorBlock colors = actionBtn.colors;
        colors = UIConfig.UIColor.SetColorBlockToPrimaryButton(colors);
        
        actionBtn.colors = colors;
        actionBtn.interactable = true;
        actionBtnText.text = LanguageManager.Get("BuildShip");
        actionBtn.onClick.AddListener(() => { _panel.OnBuildShip(schematicInfo); });
    }
    void SetActionUpgradeShip()
    {
        if (actionBtn == null || actionBtnText == null)
            return;

        ColorBlock colors = actionBtn.colors;
        colors = UIConfig.UIColor.SetColorBlockToPrimaryButton(colors);
        actionBtn.colors = colors;
        actionBtn.interactable = true;
        actionBtnText.text = LanguageManager.Get("UpgradeShip");
        actionBtn.onClick.AddListener(() => { _panel.OnBuildShip(schematicInfo); });
    }
    void SetActionGetSchematics()
    {
        if (actionBtn == null || actionBtnText == null)
            return;

        ColorBlock colors = actionBtn.colors;
        colors = UIConfig.UIColor.SetColorBlockToSecondaryButton(colors);
        actionBtn.colors = colors;
        actionBtn.interactable = true;
        actionBtnText.text = LanguageManager.Get("GetSchematics");
        actionBtn.onClick.AddListener(() => { _panel.OnGetSchematics(); });
    }
    /// <summary>
    /// In event mode the button assigns characterShip to the event instead of changing the
    /// character's current ship.
    /// </summary>
    void SetActionSwitchToShip(bool isEvent)
    {
        if (actionBtn == null || actionBtnText == null)
            return;

        ColorBlock colors = actionBtn.colors;
        colors = UIConfig.UIColor.SetColorBlockToSecondaryButton(colors);
        actionBtn.colors = colors;
        actionBtn.interactable = true;
        actionBtnText.text = LanguageManager.Get("ShipSelect");

        if (isEvent)
        {
            actionBtn.onClick.AddListener(OnAssignEventShip);
        }
        else
        {
            actionBtn.onClick.AddListener(OnSelectShip);
        }
    }
    /// <summary>
    /// This state is used for the current ship: the button is disabled, labelled as current and
    /// stripped of listeners.
    /// </summary>
    void SetActionDeactivate()
    {
        if (actionBtn == null || actionBtnText == null)
            return;

        ColorBlock colors = actionBtn.colors;
        colors = UIConfig.UIColor.SetColorBlockToSecondaryButton(colors);
        actionBtn.colors = colors;
        actionBtn.interactable = false;
        actionBtnText.text = LanguageManager.Get("ShipCurrent");
        actionBtn.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// This runs only in event mode. It hides the antimatter stat after UpdateShipInfo has shown
    /// it, so event rows never show antimatter.
    /// </summary>
    void SetEventCosmetics(bool hasBonus)
    {
        if (eventBonus != null && hasBonus)
        {
            eventBonus.SetActive(true);
            eventBonusTxt.text = LanguageManager.Get("SkirmishShipBonus");
        }
        antimatterStatTxt.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears what Set filled: texts, sprite refs, action displays, both buttons' listeners and the
    /// event config. Colours, the slider and group visibility are left for the next Set to
    /// overwrite.
    /// </summary>
    public void CleanUp()
    {
        if (nameTxt != null)
        {
            nameTxt.text = null;
        }
        if (descriptionTxt != null)
        {
            descriptionTxt.text = null;
        }
        if (shipIcon != null)
        {
            shipIcon.ImageRef = null;
        }
        if (countTxt != null)
        {
            countTxt.text = null;
        }
        if (schematic != null)
        {
            schematic.ImageRef = null;
        }
        if (advancedStats != null)
        {
            advancedStats.text = null;
        }

        for (int i = 0; i < actions.Length; i++)
        {
            actions[i].Set(null);
        }
        if (actionBtn != null)
        {
            actionBtn.onClick.RemoveAllListeners();
        }

        if (infoBtn != null)
        {
            infoBtn.onClick.RemoveAllListeners();
        }
        _eventConfig = null;

    }

    /// <summary>
    /// Draws the static ShipInfo data. Antimatter is the one exception: an owned ship's own value
    /// replaces the schematic's value.
    /// </summary>
    void UpdateShipInfo(ShipInfo ship)
    {
        if (nameTxt != null)
        {
            nameTxt.text = ship.name;
        }
        if (descriptionTxt != null)
        {
            descriptionTxt.text = ship.flavor;
        }
        if (rarityDisplay != null)
        {
            rarityDisplay.SetRarity(ship.rarity, ship.rarity);
        }
        if (shipIcon != null)
        {
            shipIcon.ImageRef = ship.icon;
        }

        if (shieldStat != null)
        {
            shieldStat.Set(BattleStat.StatType.Shields, ship.shields, false, false);
        }
        if (hullStat != null)
        {
            hullStat.Set(BattleStat.StatType.Hull, ship.hull, false, false);
        }
        if (attackStat != null)
        {
            attackStat.Set(BattleStat.StatType.Attack, ship.attack, true, true);
        }
        if (accuracyStat != null)
        {
            accuracyStat.Set(BattleStat.StatType.Accuracy, ship.accuracy, true, true);
        }
        if (evasionStat != null)
        {
            evasionStat.Set(BattleStat.StatType.Evasion, ship.evasion, true, true);
        }
        // The antimatter row is switched on at every bind because SetEventCosmetics may have
        // hidden it during an earlier event bind.
        antimatterStatTxt.transform.parent.gameObject.SetActive(true);
        if (antimatterStatTxt != null)
        {
            // this is a bit odd, but for now at least, ships at a level have a certain *Additional* antimatter
            // I could add this to the background data, but it really doesn't make sense in the context
            // of the data model as it stand - antimatter is per-ship-class, so you can't
            // ascribe it to a Ship above the overall ShipInfo (the schematics).
            // In future, perhaps all ships should get some antimatter, that something a designer wants
            // to factor into balance. 
            if (characterShip != null)
            {
                antimatterStatTxt.text = characterShip.antimatter.ToString();
            }
            else
            {
                antimatterStatTxt.text =ship.antimatter.ToString();
            }
        }

        if (traitTxt != null)
        {
            // Trait ids are turned into display names and joined with ", ", so three traits give
            // "A, B, C" with no trailing separator, and a ship with no traits gives an empty
            // string.
            StringBuilder traitStr = new StringBuilder();
            for (int i = 0; i < ship.traits.Count; i++)
            {
                var trait = ship.traits[i];
                var traitName = ConfigFromServer.Instance.NameForShipTrait(trait);
                traitStr.Append(traitName);
                if (i < ship.traits.Count - 1)
                {
                    traitStr.Append(", ");
                }
            }
            traitTxt.text = traitStr.ToString();
        }

        if (advancedStats != null)
        {
            advancedStats.text = ship.GetAdvancedStatString();
        }

        // The actions array is a fixed set of display slots. With 3 slots and a ship that has 2
        // actions, slots 0 and 1 show those actions and slot 2 is cleared and hidden.
        for (int i = 0; i < actions.Length; i++)
        {
            if (ship.actions.Length > i)
            {
                actions[i].gameObject.SetActive(true);
                actions[i].Set(ship.actions[i]);
            }
            else
            {
                actions[i].Set(null);
                actions[i].gameObject.SetActive(false);
            }            
        }
    }


    void RegisterActionPressListeners()
    {
        for (int i = 0; i < actions.Length; i++)
        {
            actions[i].RegisterPopupOnLongPress();
        }
    }

    /// <summary>
    /// Outside an event, the panel changes the character's current ship to this owned ship.
    /// </summary>
    void OnSelectShip()
    {
        _panel.OnChangeShips(characterShip);
    }
    void OnAssignEventShip()
    {
        _panel.OnAssignEventShip(characterShip);
    }
}

public class ShipPreviewModel
{
    /// <summary>
    /// A null event config means the list is not shown for a skirmish event.
    /// </summary>
    public ShipPreviewModel(ShipSchematicManager.ShipPreviewEntry shipPreviewEntry, ShipSelectPanel shipSelectPanel, GameEvent.SkirmishEventContent.SkirmishEventConfig skirmishEventConfig)
    {
        ShipPreviewEntry = shipPreviewEntry;
        ShipSelectPanel = shipSelectPanel;
        SkirmishEventConfig = skirmishEventConfig;
    }

    public ShipSchematicManager.ShipPreviewEntry ShipPreviewEntry { get; private set; }
    public ShipSelectPanel ShipSelectPanel { get; private set; }
    public GameEvent.SkirmishEventContent.SkirmishEventConfig SkirmishEventConfig { get; private set; }
    /// <summary>
    /// In an event, the ship is current when its id matches the event config's current_ship_id.
    /// Otherwise it is compared with the character's currentShipId. A row with no owned ship is
    /// never current.
    /// </summary>
    public bool IsCurrentShip
    {
        get
        {
            bool isCurrentShip = false;
            Ship s = ShipPreviewEntry.characterShip;
            if (s != null)
            {
                if (SkirmishEventConfig != null)
                {
                    isCurrentShip = SkirmishEventConfig.current_ship_id == s.id;
                }
                else
                {
                    isCurrentShip = s.id == Account.Instance.character.currentShipId;
                }
            }
            return isCurrentShip;
        }
    }
    public bool IsNotificationAction
    {
        get
        {
            return ShipPreviewEntry.IsNotificationAction();
        }
    }
    public bool IsOwned
    {
        get
        {
            return ShipPreviewEntry.IsOwned();
        }
    }
    public int PercentComplete
    {
        get
        {
            return ShipPreviewEntry.PercentComplete();
        }
    }
}
