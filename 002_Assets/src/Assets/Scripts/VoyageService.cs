/*
 * Finds the account's voyages and sends voyage requests through NetMsg. FindActive and
 * FindCompleted scan the character's voyages from the end, so the latest match wins. Most actions
 * post a voyage id and give the caller only a success flag through PostForResult and Call. Log
 * polling runs as a coroutine on a LogPoller GameObject made on the first StartLog, and each
 * non-empty batch of new entries is raised through NarrativeEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VoyageService
{
	/// <summary>
	/// Empty component that gives this plain class a MonoBehaviour to start and stop coroutines on.
	/// </summary>
	private sealed class LogPoller : MonoBehaviour
	{
	}

	private static VoyageService sInstance;

	private LogPoller _poller;
	private Coroutine _logRoutine;

	public event EventHandler<NarrativeEventArgs> NarrativeEvent;

	public static VoyageService Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new VoyageService();
			}
			return sInstance;
		}
	}

	// the voyage still under way: not yet back and claimed
	public Voyage FindActive()
	{
		List<Voyage> voyages = Account.Instance.character.voyages;
		// Failed and started voyages both count here; VoyageBtn tells them apart by state.
		for (int i = voyages.Count - 1; i >= 0; i--)
		{
			if (voyages[i].state != Voyage.State.completed)
			{
				return voyages[i];
			}
		}
		return null;
	}

	public Voyage FindCompleted()
	{
		List<Voyage> voyages = Account.Instance.character.voyages;
		for (int i = voyages.Count - 1; i >= 0; i--)
		{
			if (voyages[i].state == Voyage.State.completed)
			{
				return voyages[i];
			}
		}
		return null;
	}

	public VoyageDescription GetVoyageDescription()
	{
		List<VoyageDescription> descriptions = Account.Instance.character.voyageDescriptions;
		// Only the first description is used; a null or empty list gives null.
		return descriptions != null && descriptions.Count > 0 ? descriptions[0] : null;
	}

	public void Begin(string voyageSymbol, int shipId, List<Crew> crew, string voyageName, Action<bool, string> callback)
	{
		var crewIds = new List<int>();
		for (int i = 0; i < crew.Count; i++)
		{
			// A null crew entry becomes id 0, so the id list keeps the crew list's positions, e.g.
			// [A, null, C] sends [A.id, 0, C.id].
			crewIds.Add(crew[i] != null ? crew[i].id : 0);
		}
		// A null voyage name is sent as an empty string; on error the callback gets the text part
		// of the server error, on success a null message.
		NetMsg.Post("voyage/create")
			.Param("voyage_symbol", voyageSymbol)
			.Param("ship_id", shipId)
			.Param("voyage_name", voyageName ?? string.Empty)
			.ArrayParam("crew_ids", crewIds)
			.OnSuccess(response => callback(true, null))
			.OnError(response => callback(false, ErrorText(response)))
			.Send();
	}

	public void RefreshState(long voyageId, Action<bool> callback)
	{
		NetMsg.Get("voyage/refresh", response => Call(callback, true), response => Call(callback, false),
			"voyage_status_id", voyageId.ToString());
	}

	public void RefreshOnce(long voyageId, Action<bool> callback)
	{
		RequestNewEvents(voyageId, callback);
	}

	// polls the server for the voyage's new log entries until StopLog
	public void StartLog(float firstRefreshIn, float refreshEvery)
	{
		// Stopping first keeps at most one tracked poll, so calling StartLog again restarts the
		// timing.
		StopLog();
		if (_poller == null)
		{
			var go = new GameObject("Voyage Log Poller");
			UnityEngine.Object.DontDestroyOnLoad(go);
			_poller = go.AddComponent<LogPoller>();
		}
		_logRoutine = _poller.StartCoroutine(PollLog(firstRefreshIn, refreshEvery));
	}

	public void StopLog()
	{
		if (_poller != null && _logRoutine != null)
		{
			_poller.StopCoroutine(_logRoutine);
		}
		_logRoutine = null;
	}

	public void GetNarrativeLog(Action<IList<NarrativeEvent>> callback)
	{
		Voyage voyage = FindActive();
		// With no active voyage the callback gets null and no request is made.
		FetchNarrative(voyage, callback);
	}

	public void GetNarrativeCompleted(Action<IList<NarrativeEvent>> callback)
	{
		Voyage voyage = FindCompleted();
		FetchNarrative(voyage, callback);
	}

	public void Summary(long voyageId, Action<VoyageSummary> callback)
	{
		// On error ErrorPanel's standard handler runs and the callback is not called.
		NetMsg.Get("voyage/summary",
			response => {
				var summary = new VoyageSummary();
				response.DeserializeInto("voyage_summary", summary);
				callback(summary);
			},
			ErrorPanel.DoStandardErrorUnlockUI,
			"voyage_status_id", voyageId.ToString());
	}

	public void ResolveDilemma(long voyageId, long dilemmaId, int resolutionIndex, Action<bool> callback)
	{
		PostForResult("voyage/resolve_dilemma", callback,
			"voyage_status_id", voyageId.ToString(),
			"dilemma_id", dilemmaId.ToString(),
			"resolution_index", resolutionIndex.ToString());
	}

	public void Recall(long voyageId, int logIndex, int hp, Action<bool> callback)
	{
		// No new refresh starts after this, even if the recall fails; StartLog must run again to
		// resume polling.
		StopLog();
		PostForResult("voyage/recall", callback,
			"voyage_status_id", voyageId.ToString(),
			"log_index", logIndex.ToString(),
			"hp", hp.ToString());
	}

	public void Complete(long voyageId, Action<bool> callback)
	{
		PostForResult("voyage/complete", callback, "voyage_status_id", voyageId.ToString());
	}

	public void Abandon(long voyageId, Action<bool> callback)
	{
		StopLog();
		PostForResult("voyage/abandon", callback, "voyage_status_id", voyageId.ToString());
	}

	public void SpeedUp(long voyageId, Action<bool> callback)
	{
		PostForResult("voyage/speedup", callback, "voyage_status_id", voyageId.ToString());
	}

	public void Claim(long voyageId, Action<bool> callback)
	{
		PostForResult("voyage/claim_rewards", callback, "voyage_status_id", voyageId.ToString());
	}

	public void ClaimAsFailed(long voyageId, Action<bool> callback)
	{
		PostForResult("voyage/claim_as_failed", callback, "voyage_status_id", voyageId.ToString());
	}

	public void Revive(long voyageId, Action<bool, NetMsg.Response> callback)
	{
		// Both outcomes pass the raw response, so the caller can read the result or the error.
		NetMsg.Post("voyage/revive", response => callback(true, response), response => callback(false, response),
			"voyage_status_id", voyageId.ToString());
	}

	public void ReviveWithItem(long voyageId, int archetypeId, Action<bool, NetMsg.Response> callback)
	{
		NetMsg.Post("voyage/revive_with_item", response => callback(true, response), response => callback(false, response),
			"voyage_status_id", voyageId.ToString(),
			"archetype_id", archetypeId.ToString());
	}

	private IEnumerator PollLog(float firstRefreshIn, float refreshEvery)
	{
		// The first wait may be 0, with negatives clamped to 0; later waits are at least 1 s, e.g.
		// a refreshEvery of 0.2 polls every 1 s.
		float wait = Mathf.Max(0f, firstRefreshIn);
		while (true)
		{
			yield return new WaitForSeconds(wait);
			wait = Mathf.Max(1f, refreshEvery);
			Voyage voyage = FindActive();
			// Stops itself when no voyage is active or the active one has left the started state,
			// clearing the handle so StopLog has nothing to stop.
			if (voyage == null || voyage.state != Voyage.State.started)
			{
				_logRoutine = null;
				yield break;
			}
			bool done = false;
			// Failure also counts as done, and the loop waits for the reply, so this loop's
			// requests do not overlap.
			RequestNewEvents(voyage.id, success => done = true);
			while (!done)
			{
				yield return null;
			}
		}
	}

	private void RequestNewEvents(long voyageId, Action<bool> callback)
	{
		Voyage voyage = FindActive();
		// Sends the active voyage's log index, or 0 when voyageId is not the active voyage's id.
		int knownIndex = voyage != null && voyage.id == voyageId ? voyage.logIndex : 0;
		NetMsg.Get("voyage/refresh",
			response => {
				var log = new NarrativeLog();
				response.DeserializeInto(log);
				// The event fires only for a non-empty batch, while the callback reports success
				// either way.
				if (log.narrativeEvents.Count > 0 && NarrativeEvent != null)
				{
					NarrativeEvent(this, new NarrativeEventArgs(log));
				}
				Call(callback, true);
			},
			response => Call(callback, false),
			"voyage_status_id", voyageId.ToString(),
			"new_only", "true",
			"log_index", knownIndex.ToString());
	}

	private void FetchNarrative(Voyage voyage, Action<IList<NarrativeEvent>> callback)
	{
		if (voyage == null)
		{
			callback(null);
			return;
		}
		NetMsg.Get("voyage/refresh",
			response => {
				var log = new NarrativeLog();
				response.DeserializeInto(log);
				callback(log.narrativeEvents);
			},
			response => callback(null),
			"voyage_status_id", voyage.id.ToString(),
			"new_only", "false");
	}

	/// <summary>
	/// kvp holds alternating keys and values, passed straight to NetMsg.Post.
	/// </summary>
	private static void PostForResult(string url, Action<bool> callback, params string[] kvp)
	{
		NetMsg.Post(url, response => Call(callback, true), response => Call(callback, false), kvp);
	}

	private static void Call(Action<bool> callback, bool success)
	{
		if (callback != null)
		{
			callback(success);
		}
	}

	private static string ErrorText(NetMsg.Response response)
	{
		string title;
		string text;
		ErrorPanel.ExtractErrorFromResponse(response, out title, out text);
		return text;
	}
}
