/*
 * Shows the account's VIP level, its progress toward the next level, and one benefits item for
 * each configured level above zero. OnEnter draws the display, subscribes to level changes and
 * rebuilds the items. OnExit unsubscribes and clears the items, so the two calls must pair. Start
 * wires the close button and either hooks up or hides the store button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VipPanel : UIPanel
{
    public Button closeBtn;
    public TextMeshProUGUI vipLevelText;
    public Slider vipProgressSlider;
    public TextMeshProUGUI pointsTxt;
    public CanvasGroup levelProgressGroup;
    public CanvasGroup levelZeroGroup;
    public RectTransform itemRoot;
    public Button storeBtn;
    public VipBenefitsItemLg vipLevelItem;
    
    public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Panel;

    protected override void OnEnter()
    {
        base.OnEnter();
        UpdateLevelDisplay();
        // OnExit removes this handler; without that, level changes would keep updating the panel
        // after it exits.
        Account.Instance.OnVipLevelChange += UpdateLevelDisplay;
        itemRoot.ClearChildren();
        var vipConfig = ConfigFromServer.Instance.vip;
        // Index 0 is level zero, so it gets no item; a table of length 5 yields items for levels 1
        // to 4.
        for (var i = 1; i < vipConfig.pointsForLevel.Length; ++i)
        {
            var item = Instantiate(vipLevelItem);
            item.transform.SetParent(itemRoot, false);
            item.Set(i);
        }
    }

    protected override void OnExit()
    {
        base.OnExit();
        Account.Instance.OnVipLevelChange -= UpdateLevelDisplay;
        itemRoot.ClearChildren();
    }

    private void UpdateLevelDisplay()
    {
        var vipLevel = Account.Instance.vipLevel;
        vipLevelText.text = LanguageManager.Get("VIPLevelLabel", vipLevel);
        if (vipLevel == 0)
        {
            levelProgressGroup.SetVisible(false);
            
            levelZeroGroup.SetVisible(true);
        }
        else
        {   
            levelProgressGroup.SetVisible(true);
            levelZeroGroup.SetVisible(false);
            
            var vipConfig = ConfigFromServer.Instance.vip;
            var points = Account.Instance.vipPoints;
            var maxIndex = vipConfig.pointsForLevel.Length - 1;
            // With thresholds [0,100,300,600], level 1 and 150 points, the text shows 150 and 300,
            // and the slider spans 100 to 300 with its value at 150.
            if (vipLevel < maxIndex)
            {
                var upgradePoints = vipConfig.pointsForLevel[vipLevel + 1];
                pointsTxt.text = string.Format(LanguageManager.Get("OutOfAmount"), points, upgradePoints);
                vipProgressSlider.maxValue = upgradePoints;
                vipProgressSlider.minValue = vipConfig.pointsForLevel[vipLevel];
                vipProgressSlider.value = points;
            }
            else
            {
                // At or above the last index there is no next threshold, so only the raw points
                // show and the slider is pinned full.
                pointsTxt.text = points.ToString();
                vipProgressSlider.minValue = 0;
                vipProgressSlider.maxValue = 1;
                vipProgressSlider.value = 1;                
            }
        }
    }

    private void Start()
    {
        closeBtn.onClick.AddListener(Close);
        // This is checked only once, in Start, not on each OnEnter.
        if (Account.Instance.RmtEnabled())
        {
            storeBtn.onClick.AddListener(() =>
            {
                CurrencyStorePanel.OpenCurrency();
                Close();
            });
        }
        else
        {
            storeBtn.gameObject.SetActive(false);
        }
    }
}
