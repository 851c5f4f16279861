/*
 * Fills one row of a quest list from a mission and switches it among three modes. SetInfo shows
 * the current quest with an action button. SetResolve and SetScan hide that button group and show
 * fixed text, and SetScan also shows the scan panel. The action button is wired in SetInfo, so
 * SetInfo must run before any click. A click closes the dispute panel and calls TravelAndResume on
 * the current quest.
 */
using System;
using DG.Tweening;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestListItem : MonoBehaviour {

	public Image questIcon;

    public TextMeshProUGUI txtQuestName;

    public TextMeshProUGUI txtQuestTask;

    public TextMeshProUGUI txtQuestAction;

    public Button btnAction;

    public QuestSprites questSprites;

    public Button btnScan;

    public CanvasGroup btnGroup;

    public ScanButtonPanel scanBtn;

    public CanvasGroup rewardsGroup;

    public Mission mission;

    private void Start() {
        if (rewardsGroup != null) {
            rewardsGroup.SetVisible(false);
        }
    }

    private void OnActionClick() {
       UIMgr.Instance.ClosePanel<DisputePanel>();
		mission.current_quest.TravelAndResume();
    }

    public void SetInfo(Mission mission) {

        this.mission = mission;

		btnGroup.SetVisible(true);
		scanBtn.gameObject.SetActive(false);
		
        txtQuestName.text = mission.current_quest.name;
        txtQuestTask.text = GetTaskString(mission.current_quest);
		
		
		// The label shows the quest's own action text, or the localized "Go" when that is null, if
		// the quest can open anywhere or the character is already at its place; otherwise it shows
		// the localized travel prompt filled with the target place's display name.
		if(txtQuestAction != null) {
			if(mission.current_quest.AllowOpenAnywhere() || 
				Account.Instance.character.location.place == mission.current_quest.placeSymbol) {
				txtQuestAction.text = mission.current_quest.action ?? LanguageManager.Get("Go");
			} else {
				txtQuestAction.text = String.Format(LanguageManager.Get("TravelTo"), mission.current_quest.FindPlace().displayName);
			}
		}

		if (mission.current_quest.type == Quest.QuestType.NarrativeQuest) {
			questIcon.sprite = questSprites.narrative;
		} else {
            questIcon.sprite = questSprites.conflict;
		}

		// Clearing listeners first keeps a reused row from calling OnActionClick once for every
		// earlier SetInfo call.
		btnAction.onClick.RemoveAllListeners();
		btnAction.onClick.AddListener(OnActionClick);
    }

    public void SetResolve() {
		btnGroup.SetVisible(false);
		scanBtn.gameObject.SetActive(false);

        // Unlike SetInfo, this mode and SetScan assume txtQuestAction is assigned.
        txtQuestTask.text = "Resolution available";
        txtQuestName.text = string.Empty;
		txtQuestAction.text = "Begin a resolution or keep working to unlock more!";
    }

    public void SetScan() {
		btnGroup.SetVisible(false);
		scanBtn.gameObject.SetActive(true);
		scanBtn.UpdateScanVideoButton();
        txtQuestTask.text = "Strange Interlude";
        txtQuestName.text = string.Empty;
		txtQuestAction.text = "You have completed all missions for this dispute. Scan for shuttle transmissions to increase a faction’s lead!";
    }
	
    /// <summary>
    /// Picks the task heading from the quest type; any type without its own case gets the generic
    /// heading.
    /// </summary>
    private string GetTaskString(Quest q) {
        switch (q.type) {
            case Quest.QuestType.ConflictQuest: {
                    return "Complete Away Mission:";
                }
            case Quest.QuestType.NarrativeQuest: {
                    return "Attain Intelligence:";
                }
            case Quest.QuestType.ShipBattleQuest: {
                    return "Engage Battle:";
                }
            default: {
                    return "Complete Mission:";
                }
        }
    }

    [Serializable]
    public class QuestSprites {
        public Sprite narrative;
        public Sprite conflict;
    }
    
}
