using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Used to animate the UI for Voyage Dilemmas during talon tutorial
/// </summary>
public class DilemmaPanelAnimation : MonoBehaviour
{
    public GameObject button1;
    public GameObject button2;
    public GameObject button3;
    public GameObject resolvedParticles;

    private GameObject alert;
    private AlertAnimation alertAnimation;

    /// <summary>
    /// Animation Timming in an IEnumerator
    /// </summary>
    public IEnumerator DilemmaAnimTimming(GameObject alertPanel, GameObject dilemmaPanel, GameObject character1)
    {
        // AlertAnimation must sit on this same GameObject. CancelAnimation uses this cached
        // reference, so it needs this coroutine to have started first.
        alertAnimation = gameObject.transform.GetComponent<AlertAnimation>();
        // ResolutionAnimTimming hides this panel, so it expects this coroutine to have run before
        // it.
        alert = alertPanel;
        resolvedParticles.SetActive(false);

        //scenario alert panel
        alertPanel.SetActive(true);
        alertAnimation.AnimSetup();
        alertAnimation.AminateScanlines();
        // The alert stays full size for 2 s. The shrink tween lasts 1 s, but the wait after it is
        // only 0.5 s, so the buttons panel appears mid-shrink.
        yield return new WaitForSeconds(2.0f);
        alertAnimation.MoveScaleAlert();
        yield return new WaitForSeconds(0.5f);

        //Dilemma buttons panel
        dilemmaPanel.SetActive(true);
        yield return new WaitForSeconds(0.2f);

        //Dilemma character 1
        character1.SetActive(true);
        yield return new WaitForSeconds(0.2f);

        // Notify the tutorial manager that the dilemma panel is visible
        TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> { { "event", "enter_voyage_dilemma" } });

        //rev button
        button1.SetActive(true);
        yield return new WaitForSeconds(0.1f);

        //president button
        button2.SetActive(true);
        yield return new WaitForSeconds(0.1f);

        // button3 must have at least two children, with the unlocked variant at index 0 and the
        // locked variant at index 1.
        GameObject unlockedResButton = button3.transform.GetChild(0).gameObject;
        GameObject lockedResButton = button3.transform.GetChild(1).gameObject;
        // button3 is shown only if one of its variants was already activated elsewhere.
        if (unlockedResButton.activeSelf || lockedResButton.activeSelf) //confirm if "voyage_dilemma_resolution" tutorial
            button3.SetActive(true);
    }

    /// <summary>
    /// Animation Timming in an IEnumerator
    /// </summary>
    public IEnumerator ResolutionAnimTimming(GameObject resolutionPanel, GameObject character2, Action OnComplete)
    {
        yield return new WaitForSeconds(0.2f);

        //Alert color transition : Resolution
        resolutionPanel.SetActive(true);

        //Alert mini panel 
        alert.SetActive(false);

        resolvedParticles.SetActive(true);

        yield return new WaitForSeconds(0.2f);

        //Dilemma character 2
        character2.SetActive(true);

        // OnComplete must not be null. It runs right after character2 appears, with no extra wait.
        OnComplete.Invoke();
    }

    /// <summary>
    /// used to animate notify dilemma balloon
    /// </summary>
    public IEnumerator NotifyAnimTimming(GameObject notifyPanel)
    {
        yield return new WaitForSeconds(0.2f);
        notifyPanel.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        // notifyPanel must have a child that itself has a child. The inner one appears 0.2 s after
        // the panel.
        notifyPanel.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// Cancel alert animations
    /// </summary>
    public void CancelAnimation()
    {
        alertAnimation.AnimCleanup();
    }
}
