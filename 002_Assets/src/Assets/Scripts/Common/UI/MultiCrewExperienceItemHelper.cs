/*
 * Turns a press on an item slot into either an ordinary button click or a held-press bulk use. A
 * pointer-down records the time and starts a coroutine that fills a circular progress bar across
 * the valid-click window. If the press is still held after that window, a counter ticks up at a
 * shrinking interval until release or until it reaches the item quantity. A confirmation popup
 * then offers to pass the count to the delegate. OnEnable must cache the RectTransform and
 * Initialize must supply the item, button, delegate and progress control before any press.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class MultiCrewExperienceItemHelper : MonoBehaviour, IPointerClickHandler, IPointerDownHandler,
    IPointerUpHandler {
    /// <summary>
    /// Held time after which the circular progress group becomes visible; with the defaults it
    /// appears halfway through the one-second window.
    /// </summary>
    public float timeInSecondsTillProgressBarShown = .5f;
    public float defaultIncrementIntervalInSeconds = .35f;
    public float minIncrementIntervalInSeconds = .03f;
    /// <summary>
    /// Subtracted from the current interval after each counter tick so counting speeds up; with
    /// defaults 0.35 becomes 0.325, 0.30 and so on, and it reaches the 0.03 floor after about 13
    /// ticks.
    /// </summary>
    public float incrementIntervalIncreaseRate = .025f;
    public float currentIncrementIntervalInSeconds;

    bool isPressedDown;
    bool isInitialized = false;

    /// <summary>
    /// Used twice: as the longest press that OnPointerClick forwards as a click, and as the hold
    /// needed before bulk counting starts.
    /// </summary>
    float windowInSecondsForValidClick = 1f;
    Item crewXpItem;
    Button crewXpItemButton;
    IncrementProgressControl progressControl;
    ConsumeMultipleCrewItems OnUseMultipleCrewItems;
    float timePointerEntered;
    float timePointerHeld;
    int currentNumberOfItemConsumptions;
    public RectTransform RectTransform;

    public void OnEnable() {
        RectTransform = GetComponent<RectTransform>();
    }

    public void Initialize(Item item, Button button, ConsumeMultipleCrewItems onConsumeMultipleItemDelegate,
        IncrementProgressControl newProgressControl) {
        this.crewXpItem = item;
        crewXpItemButton = button;
        progressControl = newProgressControl;
        // Relies on RectTransform having been cached in OnEnable; places the shared progress
        // control over this slot and resets it to hidden and empty.
        progressControl.RectTransform.position = RectTransform.position;
        progressControl.Set(0);
        progressControl.amountTxt.text = string.Empty;
        progressControl.circularProgressHolderGroup.alpha = 0;
        progressControl.incrementHolderGroup.alpha = 0;
        this.OnUseMultipleCrewItems = onConsumeMultipleItemDelegate;

        isInitialized = true;
    }

    public void OnPointerClick(PointerEventData eventData) {
        //Click down and click up should be within this duration to register valid click
        float clickTime = Time.time - timePointerEntered;
        // A press held past the window, which starts bulk counting, is not also forwarded as a
        // button click.
        if (clickTime <= windowInSecondsForValidClick) {
            crewXpItemButton.onClick.Invoke();
        }
    }

    public void OnPointerDown(PointerEventData eventData) {
        if (!isInitialized) {
            // Thrown because the coroutine dereferences crewXpItem and progressControl, which only
            // Initialize sets.
            throw new Exception("Please call Initialize method to set the item for the MultiConsumableItemHelper");
        }

        timePointerEntered = Time.time;
        timePointerHeld = 0f;
        // The coroutine runs synchronously up to its first yield, so it marks the press as held
        // before any OnPointerUp can clear it.
        StartCoroutine(StartMultiItemConsumptionTimer());
    }

    IEnumerator StartMultiItemConsumptionTimer() {
        // With nothing to consume, no progress or popup appears, though a short press can still
        // count as a click.
        if (crewXpItem.Quantity == 0) {
            yield break;
        }

        currentIncrementIntervalInSeconds = defaultIncrementIntervalInSeconds;
        currentNumberOfItemConsumptions = 0;
        isPressedDown = false;

        if (!isPressedDown) {
            isPressedDown = true;
            //Pressed to indicate start of multi item consumption
            while (timePointerHeld <= windowInSecondsForValidClick && isPressedDown) {
                // Advances by the fixed timestep once per WaitForFixedUpdate; with a 0.02 s step
                // the loop runs about 50 times before passing one second.
                timePointerHeld += Time.fixedDeltaTime;

                if (timePointerHeld > timeInSecondsTillProgressBarShown) {
                    if (progressControl.circularProgressHolderGroup.alpha == 0) {
                        progressControl.circularProgressHolderGroup.alpha = 1;
                    }
                }
                // Progress runs from 0 to 1 across the window.
                progressControl.Set((float) timePointerHeld / windowInSecondsForValidClick);
                yield return new WaitForFixedUpdate();
            }

            //Should be still holding after windowTime has elapsed to do the multi item consumption
            if (timePointerHeld <= windowInSecondsForValidClick) {
                yield break;
            }

            currentNumberOfItemConsumptions = 1;
            progressControl.circularProgressHolderGroup.alpha = 0;
            progressControl.incrementHolderGroup.alpha = 1;
            progressControl.amountTxt.text = currentNumberOfItemConsumptions.ToString();
            while (isPressedDown) {
                currentNumberOfItemConsumptions++;
                progressControl.amountTxt.text = currentNumberOfItemConsumptions.ToString();
                yield return new WaitForSeconds(currentIncrementIntervalInSeconds);
                currentIncrementIntervalInSeconds =
                    Mathf.Clamp(currentIncrementIntervalInSeconds - incrementIntervalIncreaseRate,
                        minIncrementIntervalInSeconds, defaultIncrementIntervalInSeconds);
                // Caps the count at the item quantity and ends the hold; with Quantity 3 the count
                // goes 2, then 3, is capped at 3 and stops even if still held.
                if (currentNumberOfItemConsumptions >= crewXpItem.Quantity) {
                    currentNumberOfItemConsumptions = crewXpItem.Quantity;
                    isPressedDown = false;
                }
            }
        }

        // Only a completed hold arrives here with a positive count; the count fills the first
        // placeholder of the localized message.
        if (currentNumberOfItemConsumptions > 0) {
            progressControl.Set(0);
            progressControl.amountTxt.text = string.Empty;
            progressControl.incrementHolderGroup.alpha = 0;
            ConfirmationPopupPanel.Build()
                .TTitle("CrewExperienceTraining")
                .Message(string.Format(LanguageManager.Get("TrainMultipleMsg"), currentNumberOfItemConsumptions))
                .CancelText("Cancel")
                .ConfirmText("Continue")
                .OnConfirm(() => { ConsumeMultipleItems(); })
                .Show();
        }
    }

    /// <summary>
    /// Reads currentNumberOfItemConsumptions when the popup is confirmed, not when the popup was
    /// built.
    /// </summary>
    public void ConsumeMultipleItems() {
        if (!ReferenceEquals(OnUseMultipleCrewItems, null)) {
            OnUseMultipleCrewItems.Invoke(crewXpItem.TargetedCrew, currentNumberOfItemConsumptions);
        }
    }

    /// <summary>
    /// Clearing the flag ends whichever coroutine loop is running at its next check.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData) { isPressedDown = false; }
}
