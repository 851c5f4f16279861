/*
 * Popup for writing a support request, which OpenForErrorText can prefill with an error text.
 */
using UnityEngine;
using UnityEngine.UI;

public class SupportTicketPanel : UIPanel
{
	const string kNewRequestUrl = "https://helpcenter.example/hc/en-us/requests/new?description=";

	public InputField descriptionInput;
	public Button submitBtn;
	public Button closeBtn;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.PopupInner; }
	}

	public static void OpenForErrorText(string errorText)
	{
		UIMgr.Instance.EnsurePanel<SupportTicketPanel>(panel =>
		{
			panel.descriptionInput.text = errorText;
			panel.Open();
		});
	}

	protected override void Awake()
	{
		base.Awake();
		// Listeners are added once in Awake rather than on each open, so they are never doubled.
		submitBtn.onClick.AddListener(OnSubmit);
		closeBtn.onClick.AddListener(Close);
	}

	// The ticket goes to the help center's request form, filled in with what the player wrote.
	void OnSubmit()
	{
		// EscapeDataString percent-encodes the text, so spaces, & and similar characters can't
		// break the query string.
		Application.OpenURL(kNewRequestUrl + System.Uri.EscapeDataString(descriptionInput.text));
		Close();
	}
}
