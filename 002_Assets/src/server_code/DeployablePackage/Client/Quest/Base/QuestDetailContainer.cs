/*
 * Shows where an equipment item can be obtained, for one source record. ChangeDisplayWithQuestData
 * fills the name, status, source-type icon, reward icon, mastery row, cost and action button, then
 * lights drop-chance pips from the source's chance grade. Quest sources get an energy cost and the
 * go button. Any other source gets the buy button with a transmission cost. Both buttons call
 * _goClicked, which runs the callback stored by the last call. Hide swaps the equip view back in.
 */
using UnityEngine;

using UnityEngine.Events;
using TMPro;

public class QuestDetailContainer : MonoBehaviour
{
    public TextMeshProUGUI questNameTxt;
    public TextMeshProUGUI missionStatusTxt;


    public Transform obtainContainer;
    public WebSprite typeImg;
    public TextMeshProUGUI typeTxt;
    public Transform typeContainer;
    public WebSprite rewardType;
    public TextMeshProUGUI rewardTxt;
    public Transform rewardContainer;
    public WebSprite questRewardIcon;
    public WebSprite masteryImg;

	public WebSprite costIcon;
	public TextMeshProUGUI costAmount;
	public Transform costContainer;

    public BuyButton buyButton;
    public UnityEngine.UI.Button goButton;

    public TextMeshProUGUI goButtonText;
    public GameObject equipView;
    /// <summary>
    /// Callback from the most recent ChangeDisplayWithQuestData call, run by _goClicked.
    /// </summary>
    System.Action _action;

    public void ChangeDisplayWithQuestData(EquipmentArchetype item, ItemSource.DisplayRec display, System.Action action, bool locked, string goText, string lockedText)
    {
        masteryLocked.gameObject.SetActive(false);
        missionStatusTxt.text = lockedText;
        _action = action;
        gameObject.SetActive(true);
        goButtonText.text = goText;
        // The equip view stays hidden while this panel shows; Hide turns it back on.
        equipView.SetActive(false);

        if (buyButton)
            buyButton.gameObject.SetActive(false);
        ItemSource.QuestSource questSource = display.source as ItemSource.QuestSource;
        ItemSource source = display.source;
        questNameTxt.text = source.name;

        // Jackpot and token sources hide the drop-chance row.
        possibleContainer.gameObject.SetActive(!(display.source is ItemSource.JackpotSource || display.source is ItemSource.TokenSource));

		// ShipBattle and ShuttleToken sources get their own icon and label; every other source
		// type is labelled as a conflict.
		if(display.source.type == ItemSource.Type.ShipBattle)
		{
			typeImg.ImageRef = new ImageRef("ship_icon", "atlas_stt_icons_info");
			typeTxt.text = LanguageManager.Get("ShipBattle");
		}
		else if (display.source.type == ItemSource.Type.ShuttleToken)
		{
			typeImg.ImageRef = new ImageRef("shuttle_icon", "atlas_stt_icons_info");
			typeTxt.text = LanguageManager.Get("FactionMissionBtn");
		}
		else
		{
			typeImg.ImageRef = new ImageRef("starfleet_icon", "atlas_stt_icons_info");
			typeTxt.text = LanguageManager.Get("Conflict");
		}

        bool masteryIsLocked = false;
        SetRewardIcon(display.source.type, lockedText, locked);

        if (display.source.type == ItemSource.Type.ShuttleToken)
        {
            masteryContainer.gameObject.SetActive(false);
        }
        else
        {
            masteryContainer.gameObject.SetActive(true);
            masteryImg.ImageRef = MasteryUtils.ToIconRef(questSource.mastery);
            masteryTxt.text = MasteryUtils.ToLocalizedName(questSource.mastery);
            // Locked only when quest overview data exists and the mastery level at the source's
            // mastery index is flagged locked.
            masteryIsLocked = display.questOverview != null && display.questOverview.masteryLevels[(int)questSource.mastery].locked;
            masteryLocked.gameObject.SetActive(masteryIsLocked);
        }

		// A source that is not a QuestSource uses the buy button. Listeners are cleared first so
		// repeated calls do not stack handlers.
		if (questSource == null)
        {
            goButton.gameObject.SetActive(false);
            buyButton.gameObject.SetActive(true);
            buyButton.button.onClick.RemoveAllListeners();
            buyButton.button.onClick.AddListener(_goClicked);
            // The token is found by the source id and the faction by the token's faction id. The
            // buy label needs both, while the cost line needs only the faction.
            Token token = ConfigFromServer.Instance.GetTokenInfo(display.source.id);
            Faction faction = token != null ? Account.Instance.character.FindFactionById( token.factionId) : null;

            //cost setting
            if(token != null && faction != null)
            {	
				buyButton.SetManual(LanguageManager.Get("GetFactionMission"), 1, faction.shuttle_token_preview_item.icon, LanguageManager.Get("TransmissionCost"));
            }
			if (faction != null)
				SetTransmissionCost( faction.shuttle_token_preview_item.icon );
        }		
        else
        {
			SetEnergyCost(display);
            goButton.gameObject.SetActive(true);
            buyButton.gameObject.SetActive(false);

            goButton.onClick.RemoveAllListeners();
            // With a callback the button stays clickable: blue when the quest or its mastery is
            // locked, orange otherwise. Without one it is blue and disabled.
            if (action != null)
            {
				if (locked || masteryIsLocked)
				{
					goButton.image.color = UIConfig.UIColor.HighlightBlue;
				}
				else
				{
					goButton.image.color = UIConfig.UIColor.Orange;
				}
				goButton.interactable = true;
                goButton.onClick.AddListener(_goClicked);
            }
            else
            {
				goButton.image.color = UIConfig.UIColor.HighlightBlue;
				goButton.interactable = false;
            }
        }
        ChangePossibleItemsWithNum(source.chance_grade);
        string possible = LanguageManager.Get("Type");
        string awayMission = LanguageManager.Get("AwayMissionKey");

		possible = possible + " " + awayMission;
    }

	/// <summary>
	/// Shows "?" when there is no quest overview. Otherwise it shows the discounted energy cost of
	/// the mastery level matching the source's mastery.
	/// </summary>
	void SetEnergyCost(ItemSource.DisplayRec display)
	{
		costIcon.ImageRef = new ImageRef("energy_icon", "atlas_stt_icons_info");
		
        ItemSource.QuestSource questSource = display.source as ItemSource.QuestSource;
        Timeline.ReplayableQuest questOverview = display.questOverview;
        if (questOverview == null)
        {
            costAmount.text = "?";
            return;
        }
        QuestMastery qm = questOverview.masteryLevels[(int)questSource.mastery];

        costAmount.text = qm.EnergyCostWithDiscount.ToString();
	}

	/// <summary>
	/// The transmission cost is fixed at one, shown with the faction's preview item icon.
	/// </summary>
	void SetTransmissionCost(ImageRef img)
	{
		costAmount.text = 1.ToString() + " " + LanguageManager.Get("TransmissionCost");
		costIcon.ImageRef = img;
	}

    /// <summary>
    /// Picks the rare-reward icon only for ConflictJackpot; every other type gets the standard one.
    /// The text and lock arguments are not read.
    /// </summary>
    public void SetRewardIcon(ItemSource.Type type, string lockedText, bool locked)
    {
        if (type == ItemSource.Type.ConflictJackpot)
        {
            rewardType.ImageRef = new ImageRef("loot_crate_open", "atlas_stt_icons_info");
            rewardTxt.text = LanguageManager.Get("GetMenuRewardRare");
        }
        else
        {
            rewardType.ImageRef = new ImageRef("reward_consumable_icon", "atlas_stt_icons_info");
            rewardTxt.text = LanguageManager.Get("GetMenuRewardStandard");
        }
    }
    void _goClicked()
    {
        if (_action != null)
        {
            _action();
        }
    }

    /// <summary>
    /// Hides the panel and restores the equip view when one is assigned.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
        if (equipView != null)
        {
            equipView.SetActive(true);
        }
    }

    public UnityEngine.UI.Image masteryLocked;
    public TextMeshProUGUI masteryTxt;
    public Transform masteryContainer;

    //possible
    public UnityEngine.UI.Image possibleIcon1;
    public UnityEngine.UI.Image possibleIcon2;
    public UnityEngine.UI.Image possibleIcon3;
    public UnityEngine.UI.Image possibleIcon4;
    public UnityEngine.UI.Image possibleIcon5;
    public Transform possibleIconGroup;
    public Transform possibleContainer;

    /// <summary>
    /// Pips 1 to possibleNum turn orange and the rest grey. For example, 3 lights the first three;
    /// 0 or less leaves all grey, and 5 or more lights all five.
    /// </summary>
    public void ChangePossibleItemsWithNum(int possibleNum)
    {
        possibleIcon1.color = possibleNum >= 1 ? UIConfig.UIColor.Orange : UIConfig.UIColor.Gray;
        possibleIcon2.color = possibleNum >= 2 ? UIConfig.UIColor.Orange : UIConfig.UIColor.Gray;
        possibleIcon3.color = possibleNum >= 3 ? UIConfig.UIColor.Orange : UIConfig.UIColor.Gray;
        possibleIcon4.color = possibleNum >= 4 ? UIConfig.UIColor.Orange : UIConfig.UIColor.Gray;
        possibleIcon5.color = possibleNum >= 5 ? UIConfig.UIColor.Orange : UIConfig.UIColor.Gray;
    }
}
