/*
 * Sets RewardsPanel.skipNext and completes immediately; nothing is serialized.
 */
using UnityEngine;
using JsonFx.Json;
using static JsonSerializable;

public class SkipRewardsCommand : TutorialCommand {

	public SkipRewardsCommand() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
	}

	public override void Execute(System.Action callback)
	{
		RewardsPanel.skipNext = true;
		callback();
	}
}
