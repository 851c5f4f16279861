/*
 * Runs a quest-start continuation only after both the client-side intro and the server's start
 * reply report ready, in either order, locking the UI while the client waits on the server.
 */
using System;
using static NetMsg;

internal sealed class PendingQuestStart
{
	private readonly Action _next;
	private bool _clientReady;
	private bool _serverReady;
	private bool _failed;

	public PendingQuestStart(Action next)
	{
		_next = next;
	}

	public void OnClientReady()
	{
		_clientReady = true;
		if (_serverReady) {
			_next();
		} else if (!_failed) {
			// Stays locked until OnStartSuccess unlocks it or the error handler runs.
			UIMgr.Instance.IsUILocked = true;
		}
	}

	public void OnStartSuccess(Response response)
	{
		_serverReady = true;
		if (_clientReady) {
			UIMgr.Instance.IsUILocked = false;
			_next();
		}
	}

	public void OnStartError(Response response)
	{
		_failed = true;
		ErrorPanel.DoStandardErrorUnlockUI(response);
	}
}
