/*
 * Starts a coroutine on the tutorial manager that waits for the character's quest with symbol,
 * then travels to and resumes it. It completes whether or not that succeeded.
 */
using UnityEngine;
using System;
using static JsonSerializable;

public class StartQuestCommand : TutorialCommand
{
	public string symbol;

	public StartQuestCommand() : base()
	{
	}

	public override void Serialize(IStreamSerializer s)
	{
		s.Serialize("symbol", ref this.symbol);
	}

	public override void Execute(Action callback)
	{
		Action<Quest> action = delegate(Quest quest)
		{
			quest.TravelAndResume(delegate(bool success)
			{
				callback();
			});
		};
		TutorialManager.instance.StartCoroutine(Account.Instance.character.WaitForQuest(this.symbol, false, action));
	}
}
