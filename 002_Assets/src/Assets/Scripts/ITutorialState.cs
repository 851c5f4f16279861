/*
 * A tutorial step: it has an ID and an order, tests entry conditions, is entered or restored, and
 * reports asynchronously whether it should already be entered.
 */
using System;
using System.Collections.Generic;

public interface ITutorialState
{
	string Tutorial { get; set; }
	string Id { get; }
	int Order { get; }
	bool ShouldEnter(Dictionary<string, string> condition);
	void ShouldAlreadyBeEntered(Action<bool> callback);
	void EnteredState(bool processCommands = true);
	void RestoreState();
}
