/*
 * Popup that shows one event's rules. Open stores the event through SetEvent before opening, and
 * OnEnter copies its rules into rulesTxt; a null event leaves the text as it was.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EventRulesPopup : UIPanel
{
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.PopupInner; } }

    public TextMeshProUGUI rulesTxt;
    public Button closeBtn;

    private GameEvent _gameEvent;
    
    public static void Open(GameEvent gameEvent)
    {
        UIMgr.Instance.EnsurePanel<EventRulesPopup>((EventRulesPopup panel) => {
            panel.SetEvent(gameEvent);

            panel.Open();
        });
    }

    void Start()
    {
        closeBtn.onClick.AddListener(Close);
    }

    void SetEvent(GameEvent gameEvent)
    {
        _gameEvent = gameEvent;
    }

    protected override void OnEnter()
    {
        if (_gameEvent != null)
        {
            rulesTxt.text = _gameEvent.rules;
        }
    }
}
