/*
 * Shows a fullscreen splash screen for one game event and can swap it for a rewards page inside
 * the same panel. The splash shows the event description, the rewards teaser, the current phase's
 * splash image, the first two featured crew with their rarities and an event store layout. Open
 * passes the event through SetEvent before opening, because OnEnter reads that event without a
 * null check. The EventsPanelHeader on the same GameObject is switched between a splash state and
 * a rewards state, and OnExit undoes what OnEnter and OnRewardsOpen started.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventsIntroPanel : UIPanel
{
    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    #region Publics
    [Header("Splash Screen")]
    public GameObject splashGroup;
    public WebSprite backgroundImage;
    public TextMeshProUGUI narrativeTxt;
    public TextMeshProUGUI taskTxt;

    public Button rulesBtn;
    public Button rewardsBtn;
    public ParticleSystem splashParticle;

    public TextMeshProUGUI topRankRewardName;
    public TextMeshProUGUI topThresholdRewardName;
    public RarityDisplay rankRewardRarityDisplay;
    public RarityDisplay thresholdRarityDisplay;

    public GameObject shuttleEventGroup;
    
    public Button winpreviewBtn;
    public CanvasGroup winInfoPopup;
    public Button winInfoDismiss;

    [Header("Rewards Screen")]
    public EventRewardsPage rewardsPage;

    [Header("Store Element")]
    public GameObject storeRoot;
    public StoreContentPrefab eventPackItem;
    public LayoutInsert storeLayout;
    public Vector2 gridSize;
    public int gutterSize;
    

    #endregion

    private EventsPanelHeader _header;

    private GameEvent gameEvent;

    public string layoutName = "event";

    /// <summary>
    /// UIMgr.EnsurePanel runs the callback on the panel instance, so the event is stored before
    /// Open triggers OnEnter.
    /// </summary>
    public static IPanelFuture Open(GameEvent gameEvent)
    {
        return UIMgr.Instance.EnsurePanel<EventsIntroPanel>(panel =>
        {
            panel.SetEvent(gameEvent);
            panel.Open();
        });
    }

    /// <summary>
    /// Listeners are wired once here; the rewards page is closed so the splash is the starting
    /// view.
    /// </summary>
    void Start()
    {
        _header = GetComponent<EventsPanelHeader>();

        _header.btnClose.onClick.AddListener(Close);
        _header.backBtn.onClick.AddListener(OpenSplash);
        rewardsBtn.onClick.AddListener(OnRewardsOpen);
        rewardsPage.Close();

        winpreviewBtn.onClick.AddListener(() =>
        {
            winInfoPopup.SetVisible(true);
        });
        // The win preview button stays hidden until OnEnter finds a faction winner.
        winpreviewBtn.gameObject.SetActive(false);
        winInfoPopup.SetVisible(false);
        winInfoDismiss.onClick.AddListener(() =>
        {
            winInfoPopup.SetVisible(false);
        });
    }

    public void SetEvent(GameEvent gameEvent)
    {
        _header.Set(gameEvent);
        this.gameEvent = gameEvent;
    }

    protected override void OnEnter()
    {
        _header.OverrideTitle(null);
        splashGroup.SetActive(true);
        _header.ToggleBackButton(false);
        _header.ToggleIcon(true);

        narrativeTxt.text = gameEvent.description;
        splashParticle.Play();
        taskTxt.text = gameEvent.rewards_teaser;
        var currentPhase = gameEvent.CurrentPhase();
        // With no current phase, the background keeps whatever image it last had.
        if (currentPhase != null)
            backgroundImage.ImageRef = currentPhase.splash_image;
        // Entry 0 fills the rank reward and entry 1 the threshold reward; with a single entry only
        // the rank reward texts are updated, and the threshold texts keep their previous values.
        if (gameEvent.featured_crew.Length > 0)
        {
            topRankRewardName.text = gameEvent.featured_crew[0].fullName;
            rankRewardRarityDisplay.SetRarity(gameEvent.featured_crew[0].rarity, gameEvent.featured_crew[0].rarity);
        }

        if (gameEvent.featured_crew.Length > 1)
        {
            topThresholdRewardName.text = gameEvent.featured_crew[1].fullName;
            thresholdRarityDisplay.SetRarity(gameEvent.featured_crew[1].rarity, gameEvent.featured_crew[1].rarity);
        }
 

        // The store layout is set up on every entry and closed again in OnExit.
        storeLayout.Set(layoutName, gridSize, gutterSize);
        storeLayout.Open();

        if (gameEvent.HasFactionWinner())
        {
            winpreviewBtn.gameObject.SetActive(true);
        }
        else
        {
            winpreviewBtn.gameObject.SetActive(false);
        }
        // The popup is reset to hidden on every entry, even if it was left open before the last
        // exit.
        winInfoPopup.SetVisible(false);
    }

    /// <summary>
    /// OnExit stops the splash particles and closes the store layout that OnEnter started, and it
    /// removes the header's per-second timer subscription.
    /// </summary>
    protected override void OnExit()
    {
        rewardsPage.Close();
        rewardsPage.Cleanup();
        splashParticle.Stop();
        storeLayout.Close();
        _header.Cleanup();
    }

    /// <summary>
    /// Both the header title and the splash visibility change here; OpenSplash reverts each step so
    /// the back button and icon states always match the visible page.
    /// </summary>
    private void OnRewardsOpen()
    {
        _header.OverrideTitle("EventRewards");
        rewardsPage.Open(gameEvent);
        splashGroup.SetActive(false);
        _header.ToggleBackButton(true);
        _header.ToggleIcon(false);
    }

    /// <summary>
    /// Only the view state is restored; the splash texts and images set in OnEnter are not
    /// reloaded.
    /// </summary>
    private void OpenSplash()
    {
        rewardsPage.Close();
        _header.OverrideTitle(null);
        splashGroup.SetActive(true);
        _header.ToggleBackButton(false);
        _header.ToggleIcon(true);
    }
}
