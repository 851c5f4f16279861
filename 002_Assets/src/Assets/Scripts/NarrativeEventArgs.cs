/*
 * Event arguments that carry one NarrativeLog, set when constructed and read-only after.
 */
using System;

public class NarrativeEventArgs : EventArgs
{
	public NarrativeEventArgs(NarrativeLog narrativeEvent)
	{
		NarrativeEvent = narrativeEvent;
	}

	public NarrativeLog NarrativeEvent { get; private set; }
}
