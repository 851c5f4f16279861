/*
 * Shows a timed milestone popup with a name, portrait, message and a header chosen by event type.
 * Callers fill a Builder obtained from Build, and its Show copies those values into the panel
 * before opening it. Opening starts a coroutine that closes the panel after the display time, and
 * the dismiss button closes it early. Both exits cancel the pending timer so a stale one cannot
 * close a later showing.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MilestonePanel : UIPanel
{
	public TextMeshProUGUI nameTxt;
	public TextMeshProUGUI msgTxt;
	public WebSprite portraitImg;
	public TextMeshProUGUI headerTxt;
	public Button dismissBtn;
	/// <summary>
	/// Seconds the panel stays open; Builder.Show overwrites it each time.
	/// </summary>
	public float displayTime;

	// Utility
	private Coroutine _closeCoroutine;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.TutorialTooltip; } }

	private void Start()
	{
		_closeCoroutine = null;
	}

	/// <summary>
	/// Any earlier timer is cancelled first, so re-entering restarts the countdown instead of
	/// running two.
	/// </summary>
	protected override void OnEnter()
	{
		CancelCloseCoroutine();
		_closeCoroutine = StartCoroutine(QueueClosePanel(displayTime));

		if(dismissBtn != null)
			dismissBtn.onClick.AddListener(DismissPanel);

	}

	void CancelCloseCoroutine()
    {
		if (_closeCoroutine != null)
		{
			StopCoroutine(_closeCoroutine);
			_closeCoroutine = null;
		}
	}

	/// <summary>
	/// Removing the listener pairs with the AddListener in OnEnter, so repeated openings don't add
	/// duplicate dismiss handlers.
	/// </summary>
	protected override void OnExit()
	{
		CancelCloseCoroutine();

		if(dismissBtn != null)
			dismissBtn.onClick.RemoveListener(DismissPanel);
	}

	void DismissPanel()
    {
		CancelCloseCoroutine();
		Close();
	}

	#region Builder

	public static Builder Build()
	{
		var panel = UIMgr.Instance.FindPanel<MilestonePanel>();
		return new Builder(panel);
	}

	public class Builder
	{
		private string _message = string.Empty;
		private ImageRef _image;
		private string _characterName = string.Empty;
		/// <summary>
		/// Defaults used when the caller sets no value: 8 seconds and the influence header.
		/// </summary>
		private float _time = 8.0f;
		private Dispute.MilestoneEventType _milestoneType = Dispute.MilestoneEventType.faction_influence_percent;
		private readonly MilestonePanel _panel;

		public Builder(MilestonePanel panel)
		{
			_panel = panel;
		}

		public Builder Message(string message)
		{
			// Null becomes empty here; CharacterName stores its argument without this
			// normalization.
			_message = string.IsNullOrEmpty(message) ? string.Empty : message;
			return this;
		}

		public Builder CharacterName(string characterName)
		{
			_characterName = characterName;
			return this;
		}

		public Builder CharacterPortrait(ImageRef characterPortrait)
		{
			_image = characterPortrait;
			return this;
		}

		public Builder MilestoneType(Dispute.MilestoneEventType type)
        {
			_milestoneType = type;
			return this;
		}

		public Builder DisplayTime(float time)
        {
			_time = time;
			return this;
		}

		public void Show()
		{
			_panel.nameTxt.text = _characterName;
			_panel.msgTxt.text = _message;
			_panel.portraitImg.ImageRef = _image;
			_panel.displayTime = _time;

			// A type matching none of the cases leaves the previous header text in place.
			switch (_milestoneType)
            {
				case Dispute.MilestoneEventType.mission_complete:
					_panel.headerTxt.text = LanguageManager.Get("DisputeMilestoneMissionComplete");
					break;

				case Dispute.MilestoneEventType.quest_complete:
					_panel.headerTxt.text = LanguageManager.Get("DisputeMilestoneQuestComplete");
					break;

				case Dispute.MilestoneEventType.faction_leader:
					_panel.headerTxt.text = LanguageManager.Get("DisputeMilestoneLeader");
					break;

				case Dispute.MilestoneEventType.faction_influence_percent:
					_panel.headerTxt.text = LanguageManager.Get("DisputeMilestoneInfluence");
					break;
			}

			_panel.Open();
		}
    }
	#endregion

	#region Coroutines
	/// <summary>
	/// OnEnter always passes displayTime, so it never uses the 5-second default.
	/// </summary>
	public IEnumerator QueueClosePanel(float displayTime = 5.0f)
	{
		yield return new WaitForSeconds(displayTime);
		Close();
	}
	#endregion
}
