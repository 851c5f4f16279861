/*
 * Shows a quest's notifier icon on a button. A click sends a custom event tagged with the quest
 * symbol, then travels to the quest and resumes it.
 */
using UnityEngine;
using TalreRia;

public class QuestNotifier : MonoBehaviour
{
    public UnityEngine.UI.Button btn;
    public WebSprite characterImg;
    public Sprite defaultSprite;
    public UIPulse highlight;
    Quest _quest;

    void Start()
    {
        btn.onClick.AddListener(OpenQuest);
    }

    public void SetQuest(Quest quest)
    {
        // A null quest is ignored and the previously set quest stays in place.
        if (quest == null)
            return;
        
        _quest = quest;
        if (_quest.notifier_icon != null)
        {
            characterImg.ImageRef = _quest.notifier_icon;
        }
        else
        {
            // Sets both sprite and overrideSprite so the default image replaces any web image
            // already shown.
            characterImg.ImageCom.sprite = defaultSprite;
            characterImg.ImageCom.overrideSprite = defaultSprite;
        }
    }


    void OpenQuest()
    {
        if (_quest == null)
        {
            Debug.LogError("Cannot open quest because the quest doesn't exist");
            return;
        }
        new TalreRia.CustomEvent(GameInit.instance, _quest.symbol).Category("ui_event").Subcategory("notifier").Send();
        _quest.TravelAndResume(null);
    }

    public Quest GetQuest()
    {
        return _quest;
    }

}
