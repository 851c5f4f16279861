/*
 * Opens as a popup that shows the account's message of the day: its title, body, image, a link
 * button only when there is a link, and one item per extra message. Button listeners are added on
 * entry and removed on exit, so they do not pile up when the panel is opened again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MOTDPanel : UIPanel
{
	public TextMeshProUGUI titleTxt;
	public TextMeshProUGUI bodyTxt;
	public WebSprite mainImage;
	public Button linkButton;
	public Button closeButton;
	public Transform additionalRoot;
	public MOTDPrefabBase additionalPrefab;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Popup; }
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		// the world waits while the message is read
		BlockWorld = true;
		closeButton.onClick.AddListener(Close);
		linkButton.onClick.AddListener(OpenLink);
		Show(Account.Instance.motd);
	}

	protected override void OnExit()
	{
		base.OnExit();
		BlockWorld = false;
		closeButton.onClick.RemoveListener(Close);
		linkButton.onClick.RemoveListener(OpenLink);
	}

	private void Show(MOTD motd)
	{
		titleTxt.text = motd.title;
		bodyTxt.text = motd.text;
		if (motd.image != null)
		{
			// With no image, the sprite keeps whatever it showed before.
			mainImage.ImageRef = motd.image;
		}
		linkButton.gameObject.SetActive(!string.IsNullOrEmpty(motd.url));
		// Old items are cleared first, so showing the panel again does not duplicate them.
		additionalRoot.ClearChildren();
		for (int i = 0; i < motd.additional.Count; i++)
		{
			MOTDPrefabBase item = Instantiate(additionalPrefab, additionalRoot, false);
			item.SetMOTD(motd.additional[i]);
		}
	}

	private void OpenLink()
	{
		// The link is read from the account when clicked, not the one shown when the panel opened.
		string url = Account.Instance.motd.url;
		if (!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
	}
}
