/*
 * Shows a fullscreen panel for an event expedition: its rules, narrator, total stars and the
 * player's vote, and lets the player start an attempt that costs one event ticket. Open stores the
 * event, the expedition and the phase before opening; OnEnter reads them and OnExit clears the
 * texts and nulls the references. An attempt runs from the engage button through the purchase
 * popup, then StartAttempt locks the UI and sends the start request, and OnStartSuccess unlocks it
 * and opens the dispute for the expedition's mission.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExpeditionPanel : UIPanel
{
    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    #region Publics
    [Header("General")]
    public TextMeshProUGUI challengeHelpTxt;
    public TextMeshProUGUI starTotalTxt;
    public TextMeshProUGUI votedTxt;
    public BuyButton engageBtn;
    public CanvasGroup votedGroup;

    [Header("Narrator")]
    public TextMeshProUGUI narratorName;
    public TextMeshProUGUI narratorDesc;
    public WebSprite narratorImg;

    [Header("Attempts")]
    public CanvasGroup challengeGrp;
    public TextMeshProUGUI challengePromptTxt;
    #endregion Publics

    private EventsPanelHeader _header;

    private GameEvent _gameEvent;
    private GameEvent.ExpeditionContent _expedition;
    private int _phase;

    public static void Open(GameEvent.ExpeditionContent expedition, GameEvent gameEvent)
    {
        UIMgr.Instance.EnsurePanel<ExpeditionPanel>(panel =>
        {
            panel._gameEvent = gameEvent;
            panel._expedition = expedition;
            // The phase is taken from opened_phase when the panel opens and is the value sent with
            // the start request.
            panel._phase = gameEvent.opened_phase;

            panel.Open();
        });
    }

    void Start()
    {
        engageBtn.button.onClick.AddListener(OnEngageClick);
        // The button shows the same cost that OnEngageClick charges, so the two must change
        // together.
        engageBtn.Set(LanguageManager.Get("Engage"), new Cost(1, Currency.EventTickets));

        _header = GetComponent<EventsPanelHeader>();
        _header.btnClose.onClick.AddListener(Close);
        _header.backBtn.onClick.AddListener(OnBack);
    }

    protected override void OnEnter()
    {
        _header.Set(_gameEvent);

        challengePromptTxt.text = _expedition.rules;
        narratorDesc.text = _expedition.description;
        narratorName.text = _expedition.speaker;
        narratorImg.ImageRef = _expedition.portrait;
        starTotalTxt.text = _expedition.totalStars.ToString();
        // With no vote, the voted group is hidden.
        if (_expedition.vote != null)
        {
            votedGroup.SetVisible(true);
            votedTxt.text = _expedition.vote;
        }
        else
        {
            votedGroup.SetVisible(false);
        }
    }

    protected override void OnExit()
    {
        challengePromptTxt.text = null;
        narratorDesc.text = null;
        narratorName.text = null;
        narratorImg.ImageRef = null;

        _header.Cleanup();
        // The references are nulled on exit, so reopening needs a fresh Open call that supplies
        // them again.
        _expedition = null;
        _gameEvent = null;
    }

    private void OnBack()
    {
        // Back reopens the main events panel for the same event.
        EventsPanel.Open(_gameEvent);
    }

    private void OnEngageClick()
    {
        PurchasePopupPanel.Build()
            .Cost(new Cost(1, Currency.EventTickets))
            .OnCompletion(StartAttempt)
            .Show();
    }

    private void StartAttempt()
    {
        // The UI stays locked until either the success handler or the standard error handler
        // unlocks it.
        UIMgr.Instance.IsUILocked = true;
        EventMessages.StartExpedition(_gameEvent.instance_id, _phase, OnStartSuccess, ErrorPanel.DoStandardErrorUnlockUI);
    }
    private void OnStartSuccess(NetMsg.Response response)
    {
        UIMgr.Instance.IsUILocked = false;

        var character = Account.Instance.character;
        // The mission is found on the local character by the expedition's mission id and opened
        // with 0 and standard mastery.
        var mission = character.GetMissionById(_expedition.missionId);

        DisputePanel.Open(mission, 0, Quest.MasteryLevel.Standard);
    }

}
