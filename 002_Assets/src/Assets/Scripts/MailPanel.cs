/*
 * Shows the player's received mail as a full-screen panel. On entry it asks the server for up to
 * 100 received messages with their bodies, sorts them newest first and builds one list item per
 * message. Clicking an item opens its subject and body along with the confirm button; confirming
 * sends an accept request with the UI locked, and on success the message is removed from the list
 * and the details close. Listeners added on entry are removed on exit.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MailPanel : UIPanel
{
	public Button closeButton;
	public Button confirmButton;
	public Transform listRoot;
	public MailItemPrefab mailItemPrefab;
	public GameObject emptyNotice;

	[Header("Open Message")]
	public GameObject detailsGroup;
	public TextMeshProUGUI detailsSubjectTxt;
	public TextMeshProUGUI detailsBodyTxt;

	private readonly List<Mailbox.MessageDetails> _messages = new List<Mailbox.MessageDetails>();
	private Mailbox.MessageDetails _selected;

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Fullscreen; }
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		closeButton.onClick.AddListener(Close);
		confirmButton.onClick.AddListener(ConfirmSelected);
		// Details and the confirm button start hidden until a message is picked.
		ShowMessage(null);
		Refresh();
	}

	protected override void OnExit()
	{
		base.OnExit();
		closeButton.onClick.RemoveListener(Close);
		confirmButton.onClick.RemoveListener(ConfirmSelected);
	}

	public void Refresh()
	{
		// Fetches from offset 0 at most 100 messages; the empty reason is left out of the request.
		MailboxMessages.ListWithBody("received", string.Empty, 0, 100, response =>
		{
			var list = new Mailbox.ListBodyResponse();
			response.DeserializeInto(list);
			_messages.Clear();
			_messages.AddRange(list.msgs);
			// Comparing b to a sorts by creation time descending: created values 5, 9, 7 become 9,
			// 7, 5.
			_messages.Sort((a, b) => b.created.CompareTo(a.created));
			ShowList();
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}

	private void ShowList()
	{
		listRoot.ClearChildren();
		for (int i = 0; i < _messages.Count; i++)
		{
			// A fresh local per pass gives each button's lambda its own message.
			Mailbox.MessageDetails message = _messages[i];
			MailItemPrefab item = Instantiate(mailItemPrefab, listRoot, false);
			item.Set(message);
			item.openMailButton.onClick.AddListener(() => ShowMessage(message));
		}
		// The empty notice is optional and is shown only when the list has no messages.
		if (emptyNotice != null)
		{
			emptyNotice.SetActive(_messages.Count == 0);
		}
	}

	private void ShowMessage(Mailbox.MessageDetails message)
	{
		_selected = message;
		// Passing null hides the details and the confirm button.
		detailsGroup.SetActive(message != null);
		confirmButton.gameObject.SetActive(message != null);
		if (message != null)
		{
			detailsSubjectTxt.text = message.subject;
			detailsBodyTxt.text = message.body;
		}
	}

	private void ConfirmSelected()
	{
		// The message is copied to a local so that the answer removes the one that was confirmed
		// even if the selection changes meanwhile.
		Mailbox.MessageDetails message = _selected;
		if (message == null)
		{
			return;
		}
		// The UI stays locked until the server answers; the success path unlocks it.
		UIMgr.Instance.IsUILocked = true;
		MailboxMessages.Accept(message.msgId, response =>
		{
			UIMgr.Instance.IsUILocked = false;
			_messages.Remove(message);
			ShowMessage(null);
			ShowList();
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}
}
