/*
 * Each click toggles game speed between normal and fast. While fast, the button pulses, and
 * OnFastForward is raised with the new state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FastForwardButton : MonoBehaviour
{
    public TextMeshProUGUI displayTxt;

    public event System.Action<bool> OnFastForward;

    public Button button;
    public UIPulse pulser;

    private void Start()
    {
        button.onClick.AddListener( () =>
        {
            // Any scale at or below 1.1 counts as normal, so a click at 1 switches to 5, and a
            // click at 5 falls through to StopPulse, which resets it to 1.
            if (Time.timeScale <= 1.1f)
            {
                displayTxt.text = "4x";
                Time.timeScale = 5;

                pulser.StartPulse();

                if (OnFastForward != null)
                {
                    OnFastForward(true);
                }
            }
            else
            {
                StopPulse();
            }
        });
    }

    public void StopPulse()
    {
        displayTxt.text = "1x";
        Time.timeScale = 1;

        pulser.StopPulse(true);

        if (OnFastForward != null)
        {
            OnFastForward(false);
        }
    }
}
