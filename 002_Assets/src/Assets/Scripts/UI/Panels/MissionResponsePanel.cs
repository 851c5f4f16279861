/*
 * Shows a popup that either walks the player through a branching narrative quest, one screen at a
 * time, or asks a single confirmation with optional rewards. ShowNarrative and ShowConfirm store
 * their input and open the panel. OnEnter picks the mode, and ToUI rebuilds the visible elements
 * from the current screen or confirm context. Clicks go through OnButtonClick, which sends a quest
 * choice, queues it while an earlier request is pending, or runs the confirm callback. Progress is
 * kept as a comma-separated path that ProcessNextScreen matches against the quest's compiled
 * paths, closing the panel when none continue it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MissionResponsePanel : UIPanel
{
    [Serializable]
    public class UIElements
    {
        public TextMeshProUGUI narrativeTxt;

        [Header("Speaker Info")]
        public TextMeshProUGUI speakerNameTxt;
        public WebSprite speakerPortrait;

        [Header("Rewards")]
        public GameObject rewardGroup;
        public RewardScrollView rewardScroller;

        [Header("Dispute")]
        public CanvasGroup disputePointsGroup;
        public DisputeFactionItem disputePoints;

        [Header("Continue Option")]
        public GameObject continueGroup;
        public Button panelBtn;

        [Header("Confirm Option")]
        public GameObject confirmBtnGroup;
        public Button confirmBtn;
        public Button cancelBtn;
        public TextMeshProUGUI confirmTxt;
        public TextMeshProUGUI cancelTxt;

        [Header("Narrative Options")]
        public NarrativeOptionButton[] optionButtons;
        public GameObject optionBtnGroup;

        [Header("Social Result")]
        public TextMeshProUGUI socialResultTxt;
        public Slider socialResultSlider;

        public Button backgroundButton;
    }

    public MissionResponsePanel.UIElements UI;

    private string voiceOverBundle;
    private Quest.NarrativeQuest quest;
    private Action onComplete;

    /// <summary>
    /// Id of the quest screen being shown. It is set from the quest or by ProcessNextScreen, and
    /// ToUI, SendQuestChoice, NextScreen and RevealFullText read it.
    /// </summary>
    private string screenId = string.Empty;
    /// <summary>
    /// True while the quest's start or a sent choice is still outstanding; clicks made during that
    /// time are held in queuedResponseId.
    /// </summary>
    private bool waitingForNarrativeResponse;
    /// <summary>
    /// Path walked so far: screen id, ",r", button index, then "," before the next screen, e.g.
    /// "s1,r0,s2,r1". It is compared as a prefix against quest.compiled_paths.
    /// </summary>
    private StringBuilder ComparePath = new StringBuilder();
    /// <summary>
    /// Button index held back while waitingForNarrativeResponse is set; -1 means nothing is queued.
    /// </summary>
    private int queuedResponseId = -1;
    /// <summary>
    /// Index of the response whose full text replaced its paraphrase, or -1. While it is set, the
    /// next click only advances with NextScreen and sends no other choice.
    /// </summary>
    private int showingParaphraseFullTextIndex = -1;

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Popup; }
    }

    private MissionResponsePanel.ConfirmContext _confirmContext;

    public class ConfirmContext
    {
        public ImageRef speakerImage;
        public string speakerName;
        public string text;
        public string confirmText;
        public Action onConfirm;
        public Reward[] rewards;
        public string voiceOverBundle;
    }

    /// <summary>
    /// Opens in confirm mode; OnEnter only takes this branch when no quest is set.
    /// </summary>
    public static void ShowConfirm(MissionResponsePanel.ConfirmContext context)
    {
        UIMgr.Instance.EnsurePanel(delegate (MissionResponsePanel panel)
        {
            panel._confirmContext = context;
            panel.Open();
        });
    }

    /// <summary>
    /// Opens in narrative mode; onComplete runs after the last screen, once the panel has closed.
    /// </summary>
    public static void ShowNarrative(Quest.NarrativeQuest quest, Action onComplete = null)
    {
        UIMgr.Instance.EnsurePanel(delegate (MissionResponsePanel panel)
        {
            panel.quest = quest;
            panel.onComplete = onComplete;
            panel.Open();
        });
    }

    /// <summary>
    /// Voice-over is kept only when a speaker name is given, so an unnamed narrator plays no audio
    /// and StopVoiceOver does nothing for it.
    /// </summary>
    private void SetNarrator(string narrativeTxt, string speakerName, ImageRef speakerImg, string speakerVoiceOverBundle)
    {
        this.UI.narrativeTxt.text = narrativeTxt;

        if (!string.IsNullOrEmpty(speakerName))
        {
            this.UI.speakerNameTxt.gameObject.SetActive(true);
            this.UI.speakerNameTxt.text = speakerName;
            voiceOverBundle = speakerVoiceOverBundle;
        }
        else
        {
            this.UI.speakerNameTxt.gameObject.SetActive(false);
            this.UI.speakerNameTxt.text = string.Empty;
            voiceOverBundle = null;
        }

        this.UI.speakerPortrait.ImageRef = speakerImg;
    }

    /// <summary>
    /// The reward group is shown only for a non-empty array; PrepareUI hides it beforehand so
    /// rewards from an earlier screen don't stay visible.
    /// </summary>
    private void SetConfirm(string confirmTxt, Reward[] rewards, string cancelTxt = "Not Now")
    {
        UI.confirmBtnGroup.SetActive(true);

        UI.confirmTxt.text = confirmTxt;

        if (rewards != null && rewards.Length > 0)
        {
            UI.rewardGroup.SetActive(true);
            UI.rewardScroller.Set(rewards, false, true);
        }
    }

    private void ShowContinue(bool useContinue = true)
    {
        UI.continueGroup.SetActive(true);
        UI.panelBtn.interactable = true;
    }

    /// <summary>
    /// Hides every optional element and resets the option buttons, so each ToUI or RevealFullText
    /// call starts from a blank layout.
    /// </summary>
    private void PrepareUI()
    {
        UI.rewardGroup.SetActive(false);
        UI.continueGroup.SetActive(false);
        UI.confirmBtnGroup.SetActive(false);
        UI.optionBtnGroup.SetActive(false);
        UI.panelBtn.interactable = false;

        UI.disputePointsGroup.SetVisible(false);

        UI.socialResultSlider.gameObject.SetActive(false);
        UI.socialResultTxt.gameObject.SetActive(false);

        for (int i = 0; i < this.UI.optionButtons.Length; i++)
        {
            this.UI.optionButtons[i].Reset();
        }
    }

    private void ToUI()
    {
        this.PrepareUI();

        if (quest != null)
        {
            Quest.NarrativeText text = quest.GetQuestScreenById(screenId);

            if (text != null)
            {
                SetNarrator(text.text, text.speaker_name, text.speaker_image, text.voice_over_bundle);

                List<int> responseIds = quest.GetScreenResponseIds(screenId);

                // Several responses get one button each, in the order of responseIds. Buttons past
                // the count are made transparent and can't be clicked: with 2 responses and 4
                // buttons, buttons 2 and 3 get alpha 0.
                if (responseIds.Count > 1)
                {
                    this.UI.optionBtnGroup.SetActive(true);

                    for (int i = 0; i < this.UI.optionButtons.Length; i++)
                    {
                        UI.optionButtons[i].Button.interactable = responseIds.Count > i;

                        if (responseIds.Count > i)
                        {
                            Quest.NarrativeResponse response = text.responses[responseIds[i]];
                            this.UI.optionButtons[i].Group.alpha = 1f;
                            // A paraphrased response shows its paraphrase and dispute points now;
                            // choosing it later goes through RevealFullText to show the full text.
                            this.UI.optionButtons[i].showingParaphrase = (response.paraphrase != null);
                            this.UI.optionButtons[i].Title.text = response.paraphrase != null ? response.paraphrase : response.text;

                            if (this.UI.optionButtons[i].rewardsView != null)
                            {
                                this.UI.optionButtons[i].rewardsView.gameObject.SetActive(UI.optionButtons[i].showingParaphrase);
                            }

                            if (response.rewards != null)
                            {
                                if (this.UI.optionButtons[i].showingParaphrase)
                                {
                                    this.UI.optionButtons[i].ShowDisputePoints(quest.mission.GetDispute(), response.rewards);
                                }
                                else if (this.UI.optionButtons[i].rewardsView != null)
                                {
                                    this.UI.optionButtons[i].rewardsView.Set(response.rewards.ToArray(), false, true);
                                }
                            }
                        }
                        else
                        {
                            this.UI.optionButtons[i].Group.alpha = 0f;
                        }
                    }
                }
                else if (responseIds.Count == 1)
                {
                    // A single response is offered through the confirm or continue button, and
                    // both click as index 0. The paraphrase flag set on button 0 makes that click
                    // reveal the full text.
                    Quest.NarrativeResponse response = text.responses[responseIds[0]];
                    string confirmTxt = response.text;

                    if (response.paraphrase != null)
                    {
                        confirmTxt = response.paraphrase;
                        this.UI.optionButtons[0].showingParaphrase = true;
                    }

                    if (response.rewards != null && response.rewards.Count > 0)
                    {
                        SetConfirm(confirmTxt, response.rewards.ToArray(), "Not Now");
                    }
                    else
                    {
                        ShowContinue();
                    }
                }
                else
                {
                    // With no responses there is a plain continue, which still sends choice 0.
                    ShowContinue();
                }

                this.UI.socialResultSlider.gameObject.SetActive(false);
                this.UI.socialResultTxt.gameObject.SetActive(false);
            }
        }
        else if (_confirmContext != null)
        {
            // Confirm mode fills the narrator and the confirm button straight from the stored
            // context.
            SetNarrator(this._confirmContext.text, this._confirmContext.speakerName, this._confirmContext.speakerImage, this._confirmContext.voiceOverBundle);
            SetConfirm(_confirmContext.confirmText, _confirmContext.rewards);
        }

        // Plays whatever bundle SetNarrator kept, or nothing when it was cleared.
        PlayVoiceOver();
    }

    private void PlayVoiceOver()
    {
        if (this.voiceOverBundle != null)
        {
            UISoundMgr.PlayExclusive(voiceOverBundle, UISoundMgr.ExclusiveChannel.VoiceOver);
        }
    }

    private void StopVoiceOver()
    {
        if (this.voiceOverBundle != null)
        {
            UISoundMgr.StopExclusive(UISoundMgr.ExclusiveChannel.VoiceOver);
        }
    }

    protected override void OnEnter()
    {
        if (quest != null)
        {
            // Each opening starts from an empty path.
            this.ComparePath.Length = 0;

            // A quest still marked NotStarted holds clicks in the queue until QuestsChanged
            // reports a different status.
            if (quest.status == Quest.NarrativeQuest.Status.NotStarted)
            {
                this.waitingForNarrativeResponse = true;
                Account.Instance.character.QuestsChanged += OnQuestChanged;
            }

            // A saved path containing a comma means the quest is already under way, so the walk
            // resumes from it and skips the first screen. For "s1,r0", ProcessNextScreen finds a
            // compiled path that extends it and shows its next screen.
            if (this.quest.current_quest_path != null && this.quest.current_quest_path.IndexOf(',') > -1)
            {
                this.ComparePath.Append(this.quest.current_quest_path);
                ProcessNextScreen(this.quest);
            }
            else
            {
                screenId = this.quest.GetCurrentQuestScreenId();
                ToUI();
            }
        }
        else if (_confirmContext != null)
        {
            TriggerEnterAnimation();
            ToUI();
        }
    }

    protected override void OnExit()
    {
        // remove the delegate when panel exit. (should always be removed at this point)
        Account.Instance.character.QuestsChanged -= OnQuestChanged;

        // Clearing these fields keeps a reused panel from carrying content into its next opening.
        this.UI.speakerPortrait.ImageRef = null;
        quest = null;
        onComplete = null;
        _confirmContext = null;
    }

    /// <summary>
    /// Runs on every quest change while subscribed, but acts only on the first change away from
    /// NotStarted, taking the quest's current screen id at that point.
    /// </summary>
    public void OnQuestChanged()
    {
        if (this.quest.status != Quest.NarrativeQuest.Status.NotStarted)
        {
            screenId = this.quest.GetCurrentQuestScreenId();
            // just remove the delegate right away, we really only want to fire one response from it.
            Account.Instance.character.QuestsChanged -= OnQuestChanged;
            OnNarrativeResponseReceived();
        }
    }

    private void Start()
    {
        // Each button is wired once. The confirm and continue buttons act as a click on option 0,
        // and cancel only closes.
        for (int i = 0; i < UI.optionButtons.Length; i++)
        {
            AttachButtonListener(i);
        }

        if (UI.confirmBtn != null)
        {
            UI.confirmBtn.onClick.AddListener(OnDefaultButtonClick);
        }

        if (UI.panelBtn != null)
        {
            UI.panelBtn.onClick.AddListener(OnDefaultButtonClick);
        }

        if (UI.cancelBtn != null)
        {
            UI.cancelBtn.onClick.AddListener(Close);
        }

        if (UI.backgroundButton != null && UI.panelBtn != null)
        {
            // The background forwards a click only when the continue button would accept one
            // itself.
            UI.backgroundButton.onClick.AddListener(() =>
            {
                if (UI.panelBtn.interactable)
                {
                    UI.panelBtn.onClick.Invoke();
                }
            });
        }
    }

    /// <summary>
    /// The index arrives as a parameter, so each closure keeps its own value instead of sharing the
    /// loop variable.
    /// </summary>
    private void AttachButtonListener(int index)
    {
        UI.optionButtons[index].Button.onClick.AddListener(() =>
        {
            OnButtonClick(index);
        });
    }

    private void OnDefaultButtonClick()
    {
        OnButtonClick(0);
    }

    private void OnButtonClick(int index)
    {
        StopVoiceOver();

        // Every button is disabled first so a choice can't be made twice; ToUI and ShowContinue
        // re-enable what the next screen needs.
        for (int i = 0; i < UI.optionButtons.Length; i++)
        {
            UI.optionButtons[i].Button.interactable = false;
        }
        UI.panelBtn.interactable = false;

        // After a revealed full text the choice was already sent, so this click only advances.
        if (showingParaphraseFullTextIndex != -1)
        {
            int actualIndex = showingParaphraseFullTextIndex;
            showingParaphraseFullTextIndex = -1;

            NextScreen(actualIndex);
        }
        else if (quest != null)
        {
            if (waitingForNarrativeResponse)
            {
                // Only one click can wait; a further one throws instead of being dropped.
                if (this.queuedResponseId != -1)
                {
                    throw new Exception("Narrative response queueing exceeded limit.");
                }

                this.queuedResponseId = index;
            }
            else
            {
                SendQuestChoice(index);
            }
        }
        else if (_confirmContext != null)
        {
            // The context is kept in a local so onConfirm can still run after Close, since OnExit
            // clears the field.
            var context = _confirmContext;
            Close();

            if (context.onConfirm != null)
            {
                context.onConfirm();
            }
        }
    }

    /// <summary>
    /// The UI moves on without waiting for the reply. Both success and failure clear the waiting
    /// flag and send any queued click, and failure also shows the standard error.
    /// </summary>
    private void SendQuestChoice(int index)
    {
        waitingForNarrativeResponse = true;

        quest.ChooseResponse(screenId, index, delegate (NetMsg.Response response)
        {
            OnNarrativeResponseReceived();
        },
        delegate (NetMsg.Response response)
        {
            OnNarrativeResponseReceived();
            ErrorPanel.DoStandardError(response);
        }
        );

        if (UI.optionButtons[index].showingParaphrase)
        {
            RevealFullText(index);
        }
        else
        {
            NextScreen(index);
        }
    }

    private void OnNarrativeResponseReceived()
    {
        if (this.waitingForNarrativeResponse)
        {
            this.waitingForNarrativeResponse = false;

            if (this.queuedResponseId != -1)
            {
                int resId = this.queuedResponseId;
                this.queuedResponseId = -1;

                SendQuestChoice(resId);
            }
        }
    }

    /// <summary>
    /// Adds the current screen and the clicked button index to the path: screen "s2" with index 1
    /// turns "s1,r0," into "s1,r0,s2,r1".
    /// </summary>
    private void NextScreen(int responseId)
    {
        this.ComparePath.Append(screenId);
        this.ComparePath.Append(",r");
        this.ComparePath.Append(responseId);

        this.ProcessNextScreen(this.quest);
    }

    public void TriggerEnterAnimation()
    {
        UIReaction reaction = this.GetComponent<UIReaction>();

        reaction.ResetToState(UIReaction.UIEventType.Hide, false);
        reaction.DoReaction(UIReaction.UIEventType.Show, 0f);
    }

    /// <summary>
    /// Counts every compiled path that strictly extends ComparePath and takes the screen id that
    /// follows it; if several match, the last one's id is kept. For ComparePath "s1,r0" and path
    /// "s1,r0,s2,r1,s3", the remainder is "s2,r1,s3" and the screen is "s2".
    /// </summary>
    private void ProcessNextScreen(Quest.NarrativeQuest quest)
    {
        int numMatchingPaths = 0;
        for (int i = 0; i < quest.compiled_paths.Count; i++)
        {
            string path = quest.compiled_paths[i];

            if (this.ComparePath.Length < path.Length && this.ComparePath.ToString() == path.Substring(0, this.ComparePath.Length))
            {
                numMatchingPaths++;

                if (path.Length > this.ComparePath.Length)
                {
                    string result = path.Substring(this.ComparePath.Length + 1);
                    screenId = result.Substring(0, result.IndexOf(','));
                }
            }
        }

        TriggerEnterAnimation();

        // No path continues, so the quest ends here. The path is cleared, a quest with a mission
        // is continued, and onComplete runs after the panel closes.
        if (numMatchingPaths == 0)
        {
            this.ComparePath.Length = 0;

            if (quest.mission != null)
            {
                quest.Continue();
            }

            var action = this.onComplete;
            Close();

            if (action != null)
            {
                action();
            }
        }
        else
        {
            ToUI();

            // The trailing comma separates this screen from the next screen id that NextScreen
            // appends.
            this.ComparePath.Append(",");
        }
    }

    /// <summary>
    /// Replaces the option list with the chosen response's full text, shown as the player's own
    /// line with a fixed portrait, and animates its dispute points. It then waits for a continue
    /// click, which OnButtonClick turns into NextScreen for this index.
    /// </summary>
    private void RevealFullText(int index)
    {
        this.UI.disputePoints.SetFrom(this.UI.optionButtons[index].disputeFactionItem);

        this.PrepareUI();

        Quest.NarrativeText text = quest.GetQuestScreenById(screenId);

        SetNarrator(text.responses[quest.GetScreenResponseIds(screenId)[index]].text, text.speaker_name, text.speaker_image, text.voice_over_bundle);

        this.showingParaphraseFullTextIndex = index;
        this.UI.speakerNameTxt.text = LanguageManager.Get("YourResponse");
        this.UI.speakerPortrait.ImageRef = new ImageRef("/crew_full_body/cm_federation_council_full.png");
        ShowContinue();

        UI.disputePointsGroup.SetVisible(true);
        UI.disputePoints.AnimateAcquisition();

        // The flags are cleared so no button still counts as paraphrased once the full text is
        // shown.
        for (int i = 0; i < this.UI.optionButtons.Length; i++)
        {
            this.UI.optionButtons[i].showingParaphrase = false;
        }
    }
}
