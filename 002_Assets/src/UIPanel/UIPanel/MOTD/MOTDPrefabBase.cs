/*
 * Displays one additional message-of-the-day entry: title, optional image and button label, each
 * written only when its UI element is wired. When the button is clicked, it sends a tracking event
 * and opens the entry's URL.
 */
using DisruptorUnity3d;
using TalreRia;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

public class MOTDPrefabBase : MonoBehaviour
{
	public TextMeshProUGUI subjectTxt;
	public WebSprite motdImage;
	public Button actionButton;
    public TextMeshProUGUI buttonText;

    AdditionalMOTD _motd;

	public void SetMOTD(AdditionalMOTD motd)
	{
        _motd = motd;

		if (subjectTxt != null)
		{
			subjectTxt.text = motd.title;
		}

		if (motdImage != null)
        {
            if (motd.image != null)
            {
                motdImage.ImageRef = motd.image;
            }
		}

        if (buttonText != null)
        {
            // A null or empty button text falls back to the localized "LearnBtn" label.
            if (!string.IsNullOrEmpty(motd.buttonText))
            {
                buttonText.text = motd.buttonText;
            }
            else
            {
                buttonText.text = LanguageManager.Get("LearnBtn");
            }
        }

        actionButton.onClick.AddListener(OnActionButtonClicked);
	}

    private void OnActionButtonClicked()
    {
        // An entry without a url makes the button do nothing.
        if (_motd.url != null)
        {
            new CustomEvent("motd_clicked")
                .Category("motd")
                .Subcategory("sub_motd")
                .Value(_motd.url).Send();

            Application.OpenURL(_motd.url);
        }
    }
}
