/*
 * Plays the sibling Animator's "enter" or "exit" trigger. menuAnimator stays null until Start has
 * run.
 */
using UnityEngine;

public class TopMenu : MonoBehaviour
{
    Animator menuAnimator;

    // Use this for initialization
    void Start()
    {
        menuAnimator = GetComponent<Animator>();
    }


    public void OpenMenu()
    {
        menuAnimator.SetTrigger("enter");
    }

    public void CloseMenu()
    {
        menuAnimator.SetTrigger("exit");
    }

}
