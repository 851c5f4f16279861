/*
 * Waits in a coroutine for the character's mission with symbol, then travels to and resumes that
 * mission's current quest. It completes regardless of the success flag.
 */
using System;
using UnityEngine;
using static JsonSerializable;

public class StartQuestInMissionCommand : TutorialCommand {

	public string symbol;

	public StartQuestInMissionCommand() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
		s.Serialize("symbol", ref symbol);
	}

	public override void Execute(Action callback)
	{
		var waitForMission = Account.Instance.character.WaitForMission(symbol, delegate(Mission mission) {
			mission.current_quest.TravelAndResume(delegate(bool success) {
				callback();
			});
		});
		TutorialManager.instance.StartCoroutine(waitForMission);
	}
}
