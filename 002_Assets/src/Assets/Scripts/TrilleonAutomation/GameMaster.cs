/*
 * Test-automation helpers. Commands coroutines skip tutorials, or ask the server through admin
 * messages to grant currency, experience or crew and to start, seed or end the gauntlet. Static
 * properties read the account's currencies and VIP level, and WaitForPanel waits for a panel to
 * show. Each admin request goes through one helper, which waits up to CommandTimeout real seconds
 * for an answer. It fails the test through Q.assert when no answer comes or the server refuses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TrilleonAutomation
{
	public class GameMaster
	{
		public const float CommandTimeout = 30f;

		public class Commands
		{
			public IEnumerator SkipTutorial()
			{
				foreach (TutorialProgress progress in Account.Instance.character.tutorialProgress)
				{
					// Only tutorials not yet complete or skipped get a TutorialSkipped event. The
					// event carries the tutorial's symbol, which the state machine manager
					// requires.
					if (progress.State != "complete" && progress.State != "skip")
					{
						TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string> { { "event", "TutorialSkipped" }, { "symbol", progress.Tutorial } });
					}
				}
				// Waits one real-time second, unaffected by time scale, before the coroutine ends.
				yield return new WaitForSecondsRealtime(1f);
			}

			public IEnumerator GrantPlayer(Grant grant)
			{
				// Zero or negative amounts send no request.
				if (grant.Dilithium > 0)
				{
					yield return Admin("give dilithium", (success, error) => AdminMessages.GiveMoney(Currency.PremiumPurchasable, grant.Dilithium, success, error));
				}
				if (grant.Experience > 0)
				{
					yield return Admin("give experience", (success, error) => AdminMessages.GiveCharacterXp(grant.Experience, success, error));
				}
			}

			public IEnumerator GetCrew(string symbol, int level, int stars)
			{
				yield return Admin("give crew " + symbol, (success, error) => AdminMessages.GiveCrew(symbol, level, stars, success, error));
			}

			public IEnumerator StartGuantlet()
			{
				yield return Admin("start the gauntlet", (success, error) => AdminMessages.FillDailyGauntlet(1, success, error));
			}

			public IEnumerator SeedGuantlet()
			{
				yield return Admin("seed the gauntlet", AdminMessages.SeedGauntlet);
			}

			public IEnumerator EndGuantlet()
			{
				yield return Admin("end the gauntlet", AdminMessages.EndPlayersGauntlet);
			}

			// A refused or unanswered admin call fails the test.
			static IEnumerator Admin(string what, Action<NetMsg.CallbackDelegate, NetMsg.CallbackDelegate> call)
			{
				bool answered = false;
				string failure = null;
				// The first callback marks success. The second records the server's error text, or
				// "refused" when the response carries none.
				call(response => answered = true, response =>
				{
					answered = true;
					failure = response != null && response.rawRequest != null && !string.IsNullOrEmpty(response.rawRequest.error) ? response.rawRequest.error : "refused";
				});
				float started = Time.realtimeSinceStartup;
				// Polls once per frame on the real-time clock, so a zero time scale does not stall
				// the timeout.
				while (!answered && Time.realtimeSinceStartup - started < CommandTimeout)
				{
					yield return null;
				}
				if (!answered)
				{
					Q.assert.Fail(string.Format("The server did not answer the admin call to {0}.", what));
				}
				else if (failure != null)
				{
					Q.assert.Fail(string.Format("The server refused the admin call to {0}: {1}", what, failure));
				}
			}
		}

		public Commands commands = new Commands();

		public static int Dilithium
		{
			get { return Account.Instance.GetCurrency(Currency.PremiumPurchasable); }
		}

		public static int Credits
		{
			get { return Account.Instance.GetCurrency(Currency.Nonpremium); }
		}

		public static int Merits
		{
			get { return Account.Instance.GetCurrency(Currency.PremiumEarnable); }
		}

		public static int Chronitons
		{
			get { return Account.Instance.GetCurrency(Currency.Energy); }
		}

		public static int Honor
		{
			get { return Account.Instance.GetCurrency(Currency.Honor); }
		}

		public static int VIP
		{
			get { return Account.Instance.vipLevel; }
		}

		public IEnumerator WaitForPanel(Type panelType, float timeout = 15f)
		{
			float started = Time.realtimeSinceStartup;
			while (!IsShown(panelType))
			{
				if (Time.realtimeSinceStartup - started >= timeout)
				{
					Q.assert.Fail(string.Format("The {0} did not open within {1} seconds.", panelType.Name, timeout));
					yield break;
				}
				// Checks at the driver's poll interval in real time. A timeout fails the test and
				// ends the wait.
				yield return new WaitForSecondsRealtime(Driver.PollInterval);
			}
		}

		static bool IsShown(Type panelType)
		{
			// A panel counts as shown only when it is found, initialized, active by its own flag,
			// and active and enabled in the scene.
			UIPanel panel = UIMgr.Instance.FindPanel(panelType);
			return panel != null && panel.isInitialized && panel.Active && panel.isActiveAndEnabled;
		}
	}
}
