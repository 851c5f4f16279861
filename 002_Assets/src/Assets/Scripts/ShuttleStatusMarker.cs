/*
 * A marker that shows one shuttle's name, faction icon and status. Set stores the shuttle and
 * refreshes the marker. Update refreshes every frame, but only while the shuttle is InProcess, so
 * the countdown keeps ticking. Refresh shows one of three things: completed, in progress with a
 * timer, or blank status text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShuttleStatusMarker : MonoBehaviour
{
	public Button button;
	public TextMeshProUGUI nameTxt;
	public TextMeshProUGUI statusTxt;
	public TextMeshProUGUI timerTxt;
	public WebSprite factionIcon;
	public GameObject inProgressObj;
	public GameObject completedObj;

	private Shuttle _shuttle;
	private bool _listening;

	public void Set(Shuttle shuttle)
	{
		_shuttle = shuttle;
		// The flag keeps repeated Set calls from adding the click listener more than once.
		if (!_listening && button != null)
		{
			_listening = true;
			button.onClick.AddListener(OnClick);
		}
		if (nameTxt != null)
		{
			nameTxt.text = shuttle.name;
		}
		if (factionIcon != null)
		{
			Faction faction = shuttle.GetFaction();
			factionIcon.ImageRef = faction != null ? faction.icon : null;
		}
		Refresh();
	}

	private void Update()
	{
		if (_shuttle != null && _shuttle.state == Shuttle.State.InProcess)
		{
			Refresh();
		}
	}

	private void Refresh()
	{
		bool completed = IsCompleted();
		bool inProgress = !completed && _shuttle.state == Shuttle.State.InProcess;
		if (statusTxt != null)
		{
			statusTxt.text = completed ? LanguageManager.Get("ShuttleComplete") : inProgress ? LanguageManager.Get("InProgress") : string.Empty;
		}
		if (timerTxt != null)
		{
			timerTxt.gameObject.SetActive(inProgress);
			if (inProgress)
			{
				timerTxt.text = _shuttle.expires_in.FormatSecondsFromNow();
			}
		}
		if (inProgressObj != null)
		{
			inProgressObj.SetActive(inProgress);
		}
		if (completedObj != null)
		{
			completedObj.SetActive(completed);
		}
	}

	/// <summary>
	/// An InProcess shuttle whose timer reports complete counts as completed, and its timer text is
	/// hidden.
	/// </summary>
	private bool IsCompleted()
	{
		return _shuttle.state == Shuttle.State.Completed || (_shuttle.state == Shuttle.State.InProcess && _shuttle.expires_in.IsComplete);
	}

	private void OnClick()
	{
		if (_shuttle != null)
		{
			ShuttlePanel.Show(_shuttle);
		}
	}
}
