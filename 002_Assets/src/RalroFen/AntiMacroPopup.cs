/*
 * Runs an answer-the-question check. On entry it wires each answer button to its index, loads the
 * question text and one image per answer from the character, and locks answers for one second. A
 * chosen answer is sent through AntiMacroMessages. A correct result closes the panel once the
 * success overlay finishes; an incorrect one plays the failure overlay and reloads the question. A
 * dropped request unlocks the buttons, and OnExit removes the listeners.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AntiMacroPopup : UIPanel {
    public TextMeshProUGUI questionText;
    public WebSprite[] answerSprites;
    public Button[] answerButtons;
    public UIReaction[] answerReactions;
    public SuccessFailureOverlay resultOverlayController;

    /// <summary>
    /// Gates ChooseOption so that only one answer is sent at a time. It stays set from a pick until
    /// the request drops or a new question unlocks.
    /// </summary>
    private bool isAnswerButtonLocked;


    public override UIMgr.LayerNames Layer {
        get { return UIMgr.LayerNames.Confirmations; }
    }

    protected override void OnEnter() {
        base.OnEnter();

        this.isAnswerButtonLocked = true;

        for (int i = 0; i < this.answerButtons.Length; i++) {
            Button button = this.answerButtons[i];
            // A copy of i is captured so each button's lambda keeps its own index.
            int optionIndex = i;

            button.onClick.AddListener( () => this.ChooseOption(optionIndex) );
        }

        StartCoroutine(UpdateQuestion());
    }

    protected override void OnExit() {
        base.OnExit();

        this.ResetAnswers();

        foreach(Button button in this.answerButtons) {
            button.onClick.RemoveAllListeners();
        }
    }

    IEnumerator UpdateQuestion() {
        this.isAnswerButtonLocked = true;

        AntiMacroQuestion question = Account.Instance.character.antiMacroQuestion;
        this.questionText.text = question.text;

        for(int i = 0; i < this.answerSprites.Length; i++) {
            // Assumes imageSymbols has at least as many entries as answerSprites.
            string imageSymbol = question.imageSymbols[i];
            WebSprite sprite = this.answerSprites[i];
            sprite.ImageRef = new ImageRef("crew_full_body/" + imageSymbol);
        }

        yield return new WaitForSeconds(1.0f);
        this.isAnswerButtonLocked = false;
    }

    void ChooseOption(int optionIndex) {
        if(!this.isAnswerButtonLocked) {
            this.isAnswerButtonLocked = true;

            AntiMacroMessages.Answer(optionIndex, this.OnAnswerReceived, this.OnAnswerDropped);
        }
    }

    /// <summary>
    /// A force_logout result or any unlisted result leaves the buttons locked.
    /// </summary>
    void OnAnswerReceived(NetMsg.Response response) {
        string result = (string)response.GetObjectByKey("result");
        if(result == "correct") {
            this.resultOverlayController.PlaySuccess();
            StartCoroutine(SuccessAnimationCheck());
        }
        else if(result == "incorrect") {
            this.resultOverlayController.PlayFailure();
            this.ResetAnswers();
            StartCoroutine(FailAnimationCheck());
        }
        else if(result == "force_logout") {
            GameNotificationChat.Notification.ShowForceLogoutMessage("AntiMacroLogoutHeader", "AntiMacroLogoutBody");
        }
    }

    void OnAnswerDropped(NetMsg.Response response) {
        this.isAnswerButtonLocked = false;
        ErrorPanel.DoStandardErrorUnlockUI(response);
    }

    IEnumerator SuccessAnimationCheck() {
        while(!this.resultOverlayController._successAnimComplete) {
            yield return Yielders.EndOfFrame;
        }

        UIMgr.Instance.ClosePanel<AntiMacroPopup>();
    }

    IEnumerator FailAnimationCheck() {
        while(!this.resultOverlayController._failAnimComplete) {
            yield return Yielders.EndOfFrame;
        }

        StartCoroutine(UpdateQuestion());
        this.answerReactions[0].DoReaction(UIReaction.UIEventType.Enter);
    }

    void ResetAnswers() {
        for(int i = 0; i < this.answerReactions.Length; i++) {
            this.answerReactions[i].DoReaction(UIReaction.UIEventType.Exit);
        }
    }
}
