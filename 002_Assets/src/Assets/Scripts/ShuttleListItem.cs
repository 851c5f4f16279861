/*
 * Shows one shuttle in the bay and reacts to its button. ShowShuttle stores the shuttle and the
 * panel. UpdateShuttleStateDisplay then sets texts, colors and visibility for the Revealed,
 * InProcess or Completed state, and for the first two it starts a one-second coroutine. That
 * coroutine calls UpdateTimerDisplay, which refreshes the countdown or, once expires_in has run
 * out, reruns the state display. UpdateShuttleStateDisplay stops any running timer first, so at
 * most one coroutine runs at a time.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// the shuttle bay's row for one shuttle mission; FactionShuttleListItem is the factions panel's
public class ShuttleListItem : MonoBehaviour
{
	public TextMeshProUGUI missionTitle;
	public TextMeshProUGUI missionName;
	public TextMeshProUGUI missionDesc;
	public TextMeshProUGUI expirationTimerText;
	public TextMeshProUGUI timerTitleText;
	public Image titleBar;
	public Image bgBorder;
	public WebSprite factionIcon;
	public WebSprite bgSprite;
	public Button actionButton;
	public TextMeshProUGUI actionButtonText;
	public CanvasGroup completedGroup;
	public CanvasGroup progressGroup;
	public GameObject descriptionGroup;
	public ParticleSystem shuttleParticle;
	public Color shuttleAvailableColor;
	public Color shuttleOutColor;
	public Color shuttleEventColor;

	/// <summary>
	/// Null until ShowShuttle is called; while it is null the row's contents stay unchanged, and a
	/// click opens transmissions.
	/// </summary>
	private Shuttle _shuttle;
	private ShuttleBayPanel _panel;
	/// <summary>
	/// Handle of the running TimerRoutine, or null, kept so that StopTimer can end it.
	/// </summary>
	private Coroutine _timerRoutine;
	/// <summary>
	/// Reset by ShowShuttle; it lets an expiry be reported to the panel at most once per shown
	/// shuttle.
	/// </summary>
	private bool _expiryReported;

	private void Start()
	{
		actionButton.onClick.AddListener(OnButtonClicked);
	}

	/// <summary>
	/// Re-enabling rebuilds the display, which restarts the timer that OnDisable stopped.
	/// </summary>
	private void OnEnable()
	{
		UpdateShuttleStateDisplay();
	}

	private void OnDisable()
	{
		StopTimer();
		shuttleParticle.Stop();
	}

	public void ShowShuttle(Shuttle shuttle, ShuttleBayPanel panel)
	{
		_shuttle = shuttle;
		_panel = panel;
		_expiryReported = false;

		// A shuttle tied to an adventure takes the adventure's faction. When no faction is found,
		// the icon keeps its previous image.
		Faction faction = shuttle.shuttleAdventure != null ? shuttle.shuttleAdventure.GetFaction() : shuttle.GetFaction();
		if (faction != null)
		{
			factionIcon.ImageRef = faction.icon;
		}

		UpdateShuttleStateDisplay();
		UpdateTimerDisplay();
	}

	public void OnButtonClicked()
	{
		// Highlights are reset on every click, before any state check.
		_panel.ResetFactionFocusHighlights();
		if (_shuttle == null)
		{
			_panel.ShowTransmissions();
			return;
		}

		// States other than these three, such as Expired, do nothing on click.
		switch (_shuttle.state)
		{
			case Shuttle.State.Revealed:
			case Shuttle.State.InProcess:
				ShuttlePanel.Show(_shuttle);
				break;
			case Shuttle.State.Completed:
				// The rewards panel opens only when the completion result arrives, but the
				// particle stops and the bay panel closes right away.
				_shuttle.Complete(result =>
				{
					RewardsPanel.Build()
						.Crew(result.shuttle_results.crew.ToArray())
						.Rewards(result.rewards)
						.Success(result.shuttle_results.success)
						.NarrativeText(result.shuttle_results.message)
						.IsShuttle(true)
						.Show();
				});
				shuttleParticle.Stop();
				UIMgr.Instance.ClosePanel<ShuttleBayPanel>();
				break;
		}
	}

	private void UpdateShuttleStateDisplay()
	{
		StopTimer();
		if (_shuttle == null)
		{
			return;
		}

		missionName.text = _shuttle.name;
		missionDesc.text = _shuttle.description;
		// ColorBlock is a struct, so this copy is edited per state and written back at the end.
		ColorBlock colors = actionButton.colors;
		Color frame = shuttleAvailableColor;

		switch (_shuttle.state)
		{
			case Shuttle.State.Revealed:
				// Expiry is checked first. The state becomes Expired locally, and the method
				// returns before the colors or the timer are touched.
				if (_shuttle.expires_in.SecondsFromNow <= 0f)
				{
					// an expired offer leaves the bay's list
					if (!_expiryReported)
					{
						_expiryReported = true;
						_shuttle.state = Shuttle.State.Expired;
						_panel.OnShuttlesChanged();
					}
					return;
				}
				descriptionGroup.SetActive(false);
				bgSprite.ImageRef = new ImageRef("faction_missions/mission_federation");
				progressGroup.SetVisible(false);
				completedGroup.gameObject.SetActive(false);
				timerTitleText.gameObject.SetActive(true);
				timerTitleText.text = LanguageManager.Get("Expires");
				missionTitle.text = _shuttle.name;
				missionTitle.color = Color.black;
				actionButtonText.text = LanguageManager.Get("AssignCrew");
				colors = UIConfig.UIColor.SetColorBlockToPrimaryButton(colors);
				StartTimer();
				break;

			case Shuttle.State.InProcess:
				descriptionGroup.SetActive(true);
				bgSprite.ImageRef = new ImageRef("faction_missions/mission_default");
				progressGroup.SetVisible(true);
				completedGroup.gameObject.SetActive(false);
				timerTitleText.gameObject.SetActive(true);
				timerTitleText.text = LanguageManager.Get("FreeIn");
				missionTitle.text = LanguageManager.Get("InProgress");
				missionTitle.color = Color.white;
				actionButtonText.text = LanguageManager.Get("ViewMission");
				colors = UIConfig.UIColor.SetColorBlockToSecondaryButton(colors);
				frame = shuttleOutColor;
				shuttleParticle.Play();
				StartTimer();
				break;

			case Shuttle.State.Completed:
				descriptionGroup.SetActive(true);
				bgSprite.ImageRef = new ImageRef("faction_missions/mission_bajoran");
				progressGroup.SetVisible(false);
				completedGroup.gameObject.SetActive(true);
				timerTitleText.gameObject.SetActive(false);
				missionTitle.text = LanguageManager.Get("Done");
				missionTitle.color = Color.black;
				actionButtonText.text = LanguageManager.Get("CompleteShuttle");
				colors = UIConfig.UIColor.SetColorBlockToPrimaryButton(colors);
				shuttleParticle.Stop();
				break;
		}

		// Event shuttles override the state's frame color and force a white title in every state.
		if (_shuttle.gameEventData != null)
		{
			frame = shuttleEventColor;
			missionTitle.color = Color.white;
		}
		titleBar.color = frame;
		bgBorder.color = frame;
		actionButton.colors = colors;
	}

	/// <summary>
	/// Called every second by TimerRoutine, and once from ShowShuttle.
	/// </summary>
	private void UpdateTimerDisplay()
	{
		if (_shuttle == null)
		{
			return;
		}
		if (_shuttle.expires_in.SecondsFromNow > 0f)
		{
			expirationTimerText.text = _shuttle.expires_in.FormatSecondsFromNow();
		}
		else
		{
			// Once time has run out, this reruns the state display. That stops this timer and
			// decides, per state, whether to start a new one.
			UpdateShuttleStateDisplay();
		}
	}

	private void StartTimer()
	{
		// A coroutine can't run on an inactive object, so an inactive row starts no timer;
		// OnEnable starts it later.
		if (isActiveAndEnabled)
		{
			_timerRoutine = StartCoroutine(TimerRoutine());
		}
	}

	private void StopTimer()
	{
		if (_timerRoutine != null)
		{
			StopCoroutine(_timerRoutine);
			_timerRoutine = null;
		}
	}

	private IEnumerator TimerRoutine()
	{
		while (true)
		{
			// The routine waits first, so the first refresh comes one second after start;
			// ShowShuttle covers the initial text.
			yield return Yielders.Seconds(1f);
			UpdateTimerDisplay();
		}
	}
}
