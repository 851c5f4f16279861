/*
 * Three display components for expedition phases. The completed one shows the phase number, stars
 * out of the total and an optional vote. The active one shows the opened phase, total stars and a
 * live attempt timer. The future one shows the phase number, quest count and a vote marker.
 */
using TMPro;
using UnityEngine;

public static class ExpeditionModule
{
	public class CompletedPhaseDisplay : MonoBehaviour
	{
		public TextMeshProUGUI phaseText;
		public TextMeshProUGUI starsText;
		public TextMeshProUGUI voteText;

		public void Set(GameEvent.ExpeditionContent.CompletedPhase phase)
		{
			// Phase numbers are zero-based in the data, so phase 0 is shown as 1.
			phaseText.text = LanguageManager.Get("EventPhaseNumSingle", phase.phase + 1);
			starsText.text = string.Format("{0}/{1}", phase.stars, phase.totalStars);
			voteText.gameObject.SetActive(!string.IsNullOrEmpty(phase.vote));
			voteText.text = phase.vote;
		}
	}

	public class ActivePhaseDisplay : MonoBehaviour
	{
		public TextMeshProUGUI phaseText;
		public TextMeshProUGUI starsText;
		public TextMeshProUGUI timerText;

		private GameEvent.ExpeditionContent _expedition;

		public void Set(GameEvent gameEvent, GameEvent.ExpeditionContent expedition)
		{
			_expedition = expedition;
			phaseText.text = LanguageManager.Get("EventPhaseNumSingle", gameEvent.opened_phase + 1);
			starsText.text = expedition.totalStars.ToString();
			UpdateTimer();
		}

		void Update()
		{
			UpdateTimer();
		}

		private void UpdateTimer()
		{
			// UpdateTimer also runs every frame from Update. It does nothing until Set supplies an
			// expedition, and the timer shows only while attemptEndsAt is incomplete.
			if (_expedition == null)
			{
				return;
			}
			bool attempting = _expedition.attemptEndsAt.IsIncomplete;
			timerText.gameObject.SetActive(attempting);
			if (attempting)
			{
				timerText.text = _expedition.attemptEndsAt.FormatSecondsFromNow();
			}
		}
	}

	public class FuturePhaseDisplay : MonoBehaviour
	{
		public TextMeshProUGUI phaseText;
		public TextMeshProUGUI questCountText;
		public GameObject voteMarker;

		public void Set(GameEvent.ExpeditionContent.FuturePhase phase)
		{
			phaseText.text = LanguageManager.Get("EventPhaseNumSingle", phase.phase + 1);
			questCountText.text = phase.questCount.ToString();
			voteMarker.SetActive(phase.hasVote);
		}
	}
}
