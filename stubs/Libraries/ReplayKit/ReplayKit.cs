// Stands in for the iOS ReplayKit screen-recording plugin (its static ReplayKit class). This machine has no screen recorder: a recording starts and stops and captures nothing, so there is no video to show or discard.
using System;

public static class ReplayKit
{
	static bool sRecording;

	public static event Action RecordingStarted;
	public static event Action RecordingStopped;

	public static bool GetIsRecording()
	{
		return sRecording;
	}

	public static void StartRecording(bool enableMicrophone)
	{
		if (sRecording)
		{
			return;
		}
		sRecording = true;
		if (RecordingStarted != null)
		{
			RecordingStarted();
		}
	}

	public static void StopRecording()
	{
		if (!sRecording)
		{
			return;
		}
		sRecording = false;
		if (RecordingStopped != null)
		{
			RecordingStopped();
		}
	}

	public static void DisplayRecording()
	{
	}

	public static void DiscardRecording()
	{
	}
}
