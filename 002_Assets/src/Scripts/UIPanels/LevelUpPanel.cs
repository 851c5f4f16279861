/*
 * Shows the captain level-up screen: the new level, the features unlocked at that level and the
 * level's reward loot, with effects and sound. Callers use Builder:
 * Build().LevelRewards(...).OnConfirm(...).Show() asks UIMgr for the panel, then copies in the
 * confirm callback, runs SetupPanel and opens it. The main button closes the panel and then runs
 * the callback. The secondary button appears only when the level unlocks shuttle adventures and
 * leads to ShuttleBayPanel. OnExit stops the effects, clears the spawned entries and sends a
 * level-changed event through Swrve.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class LevelUpPanel : UIPanel
{
    [Header("Objects for Show/Hide")]
    public DisplayObjects displayObjects;

    [Header("Buttons")]
    public Button levelActionBtn;
    public TextMeshProUGUI levelActionTxt;

    public Button levelSecondaryBtn;
    public TextMeshProUGUI levelSecondaryTxt;

    [Header("Success")]
    public TextMeshProUGUI successTxt;

    public ParticleSystem successParticles;
    public GameObject successEffects;
    public Animation successAnimator;

    [Header("Level Up")]
    public CanvasGroup levelUpRewardGroup;

    public LevelRewardItem levelUpFeatureUnlockPrefab;
    public RectTransform levelUpFeatureUnlockRoot;
    public ParticleSystem levelUpParticles;
    public TextMeshProUGUI levelUpNumber;

    public CanvasGroup shuttleUnlockGroup;

    public ItemDisplay rewardItemPrefab;

    [Header("Sounds")]
    public AudioClip successSound;
    public AudioClip failureSound;
    public AudioClip levelUpSound;

    /// <summary>
    /// Groups that SetupPanel hides with HideAll and then shows again; HideAll does not touch
    /// middleGroup.
    /// </summary>
    [System.Serializable]
    public class DisplayObjects
    {
        [Header("Headers")]
        public GameObject successHeader;

        [Header("Rewards")]
        public GameObject middleGroup;
        public GameObject levelUpRewards;

        [Header("Extras")]
        public GameObject buttons;
        public GameObject levelUpInfo;

        public void HideAll()
        {
            levelUpInfo.SetActive(false);
            successHeader.SetActive(false);
            levelUpRewards.SetActive(false);
            buttons.SetActive(false);
        }
    }

    /// <summary>
    /// Rewards from the last SetupPanel call; SortLoot reorders its loot list in place.
    /// </summary>
    private Rewards _levelRewards;
    /// <summary>
    /// Callback for the main button; Builder sets it before SetupPanel and OnExit clears it.
    /// </summary>
    private System.Action _onConfirm;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.HudPanel; } }

    void Start()
    {
        // Effects start off until SetupPanel turns them on through ShowLevelUpHeader.
        ShowLevelUpEffects(false);
        levelActionBtn.onClick.AddListener(() =>
        {
            // Copied before Close because OnExit sets _onConfirm to null, so reading the field
            // after closing could miss the callback.
            System.Action confirmEvent = _onConfirm;
            Close();
            if (confirmEvent != null)
                confirmEvent();
        });
        ShowSuccessEffects(false);
    }

    protected override void OnEnter()
    {
        base.OnEnter();
    }
    protected override void OnExit()
    {
        base.OnExit();
        _onConfirm = null;
        ShowSuccessEffects(false);
        levelUpFeatureUnlockRoot.ClearChildren();

        ShowSuccessEffects(false);
        ShowLevelUpEffects(false);
        if (successParticles != null)
            successParticles.Stop();
        if (successAnimator != null)
            successAnimator.Stop();
        if (levelUpParticles != null)
            levelUpParticles.Stop();
        StopAllCoroutines();
        // Sent on every exit, whichever button closed the panel.
        Swrve.SendCaptainLevelChangedEvent();
    }

    private void ShowSuccessEffects(bool show)
    {
        if (successEffects != null)
            successEffects.SetActive(show);
    }

    /// <summary>
    /// Level-up effects include the success effects object, so hiding them hides that too.
    /// </summary>
    private void ShowLevelUpEffects(bool show)
    {
        ShowSuccessEffects(show);
        if (levelUpParticles != null)
        {
            if (show)
            {
                levelUpParticles.Play();
            }
            else
            {
                levelUpParticles.Stop();
            }
        }
    }

    /// <summary>
    /// Everything is hidden first, then the header, level info and rewards are shown. Feature
    /// unlocks and loot share levelUpFeatureUnlockRoot, so the root is cleared first and unlock
    /// entries come before loot entries.
    /// </summary>
    private void SetupPanel(Rewards levelRewards)
    {
        displayObjects.HideAll();
		
        _levelRewards = levelRewards;

        displayObjects.buttons.SetActive(true);
        UISoundMgr.PlayClip(levelUpSound);

        // Clears the character's pending level-up flag once the screen is built.
        Account.Instance.character.levelUpEventHappened = false;

        ShowLevelUpHeader();
        displayObjects.levelUpInfo.SetActive(true);

        levelUpNumber.text = Account.Instance.character.level.ToString();
        displayObjects.levelUpRewards.SetActive(true);

        levelUpFeatureUnlockRoot.ClearChildren();

        var allFeatures = ConfigFromServer.Instance.featuresUnlockConfig.gameFeatures;
        var keys = new List<string>(allFeatures.Keys);
        foreach (string key in keys)
        {
            var feature = allFeatures[key];
            // Only features whose unlock level equals the current level are listed; features from
            // earlier levels are not.
            if (feature.characterUnlockLevel == Account.Instance.character.level)
            {
                AttachFeatureUnlock(feature);
            }
        }
        if (_levelRewards != null && _levelRewards.loot != null)
        {
            SortLoot();
            for (int j = 0; j < _levelRewards.loot.Count; j++)
            {
                AttachRewards(_levelRewards.loot[j]);
            }
        }

        levelActionBtn.gameObject.SetActive(true);
        SetupSecondaryLevelActionButton();
    }

    /// <summary>
    /// Resets the button every time, hidden and with no listeners, so an earlier level's action
    /// cannot remain. The button and the shuttle unlock group come back only for the
    /// "gf_shuttleadventures" feature at this level.
    /// </summary>
    private void SetupSecondaryLevelActionButton()
    {
        levelSecondaryBtn.gameObject.SetActive(false);
        levelSecondaryBtn.onClick.RemoveAllListeners();

        shuttleUnlockGroup.alpha = 0f;

        var allFeatures = ConfigFromServer.Instance.featuresUnlockConfig.gameFeatures;
        var keys = new List<string>(allFeatures.Keys);
        foreach (string key in keys)
        {
            var feature = allFeatures[key];
            if (feature.characterUnlockLevel == Account.Instance.character.level)
            {
                if(feature.symbol == "gf_shuttleadventures")
                {
                    SecondaryLevelactionButtonShuttles();
                    shuttleUnlockGroup.alpha = 1;
                }
            }
        }
    }

    private void SecondaryLevelactionButtonShuttles()
    {
        levelSecondaryBtn.gameObject.SetActive(true);
        string confirm = LanguageManager.instance.GetValue("RewardsVisitFactionMissions");
        levelSecondaryTxt.text = confirm;
        levelSecondaryBtn.onClick.AddListener(() =>
        {
            Close();
            UIMgr.Instance.TogglePanel(typeof(ShuttleBayPanel));
            shuttleUnlockGroup.alpha = 0f;
        });
    }

    public void PlaySuccessAnimation()
    {
        if (successParticles != null)
            successParticles.Play();

        if (successAnimator != null)
            successAnimator.Play("RewardFlare");
    }

    /// <summary>
    /// Puts currencies first, ordered by their position in CurrencyUtils.StandardSortOrder, then
    /// everything else by falling rarity. A currency missing from that array gets -1 from FindIndex
    /// and so comes before the listed ones. Example: [item rarity 1, currency, item rarity 3]
    /// becomes [currency, item rarity 3, item rarity 1].
    /// </summary>
    private void SortLoot()
    {
        if (_levelRewards.loot != null && _levelRewards.loot.Count > 0)
        {
            var sortedRewards = new List<Reward>(_levelRewards.loot);
            sortedRewards.Sort((r1, r2) => {
                if (r1.type == Reward.Type.currency && r2.type == Reward.Type.currency)
                {
                    var c1 = CurrencyUtils.FromString(r1.symbol);
                    var c2 = CurrencyUtils.FromString(r2.symbol);

                    // generic comparison
                    int ret1 = System.Array.FindIndex(CurrencyUtils.StandardSortOrder, (x) => { return x == c1; });
                    int ret2 = System.Array.FindIndex(CurrencyUtils.StandardSortOrder, (x) => { return x == c2; });
                    return ret1.CompareTo(ret2);
                }

                if (r1.type == Reward.Type.currency)
                    return -1;

                if (r2.type == Reward.Type.currency)
                    return 1;

                return r2.rarity.CompareTo(r1.rarity);
            });
            // The sorted copy is written back element by element, so anything holding the same
            // loot list sees the new order.
            for (int i = 0; i < sortedRewards.Count; i++)
            {
                _levelRewards.loot[i] = sortedRewards[i];
            }
        }
    }

    private void AttachFeatureUnlock(ConfigFromServer.FeaturesUnlockConfig.GameFeature feature)
    {
        LevelRewardItem item = Instantiate(levelUpFeatureUnlockPrefab);
        item.transform.SetParent(levelUpFeatureUnlockRoot);
        item.transform.localScale = Vector3.one;
        if (item != null)
        {
            // The entry stays inactive when no feature is given.
            item.gameObject.SetActive(feature!=null);
            if (item != null)
            {
                item.gameFeature = feature;
            }
        }
    }

    private void AttachRewards(Reward reward)
    {
        // Reward items go under the same root as the feature unlocks, after them.
        ItemDisplay item = Instantiate(rewardItemPrefab);
        item.transform.SetParent(levelUpFeatureUnlockRoot);
        item.transform.localScale = Vector3.one;
        item.Set(reward);
    }

    private void ShowLevelUpHeader()
    {
        displayObjects.successHeader.SetActive(true);
        ShowLevelUpEffects(true);
        successTxt.text = LanguageManager.Get("CaptainLevel");
    }

    public static Builder Build()
    {
        return new Builder();
    }

    public class Builder
    {
        private System.Action _onConfirm;
        private Rewards _levelRewards;

        public Builder LevelRewards(Rewards levelRewards)
        {
            _levelRewards = levelRewards;
            return this;
        }

        public Builder OnConfirm(System.Action onConfirm)
        {
            _onConfirm = onConfirm;
            return this;
        }

        public void Show()
        {
            // Settings stored on the builder are applied in OpenPanel, once UIMgr has the panel
            // ready.
            UIMgr.Instance.EnsurePanel<LevelUpPanel>(OpenPanel);
        }

        private void OpenPanel(LevelUpPanel panel)
        {
            panel._onConfirm = _onConfirm;
            panel.SetupPanel(_levelRewards);
            panel.Open();
        }
    }
}
