/*
 * Shows a finished season on the popup layer and runs a close callback afterwards. OpenFor stores
 * the season and the callback, then either shows the display again if the panel is already up or
 * opens the panel. On exit the display is hidden, the season is cleared and the stored callback
 * runs once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Game.Activities.SeasonTransition;

namespace Game.Activities
{
	// Shows what a finished season earned; continuing concludes the season on the server.
	public class SeasonTransitionPanel : UIPanel
	{
		[SerializeField]
		SeasonCompleteDisplay _completeDisplay;
		[SerializeField]
		Button _continueButton;

		Season.Season _season;
		Action _onClosed;

		public override UIMgr.LayerNames Layer
		{
			get { return UIMgr.LayerNames.Popup; }
		}

		public static void OpenFor(Season.Season season, Action onClosed)
		{
			UIMgr.Instance.EnsurePanel<SeasonTransitionPanel>(panel =>
			{
				panel._season = season;
				panel._onClosed = onClosed;
				if (panel.Entered)
				{
					panel.Show();
				}
				else
				{
					panel.Open();
				}
			});
		}

		protected override void OnEnter()
		{
			base.OnEnter();
			_continueButton.onClick.AddListener(OnContinue);
			Show();
		}

		protected override void OnExit()
		{
			base.OnExit();
			_continueButton.onClick.RemoveListener(OnContinue);
			_completeDisplay.Hide();
			_season = null;

			// The callback is taken and cleared before it runs, so a new OpenFor made from inside
			// the callback keeps its own callback.
			Action onClosed = _onClosed;
			_onClosed = null;
			if (onClosed != null)
			{
				onClosed();
			}
		}

		void Show()
		{
			_completeDisplay.Show(this, _season);
		}

		void OnContinue()
		{
			// A season that is missing or already concluded just closes the popup without a
			// request.
			if (_season == null || !_season.IsNotConcluded)
			{
				Close();
				return;
			}

			UIMgr.Instance.IsUILocked = true;
			SeasonMessages.Conclude(_season.id, response =>
			{
				UIMgr.Instance.IsUILocked = false;
				ActivitiesBadger.UpdateCounts();
				Close();
			}, ErrorPanel.DoStandardErrorUnlockUI);
		}
	}
}
