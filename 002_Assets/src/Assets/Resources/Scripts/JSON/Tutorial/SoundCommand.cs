/*
 * Tutorial command that plays the serialized bundle on an exclusive UI sound channel, then
 * completes at once without waiting for playback.
 */
using System;
using UnityEngine;
using JsonFx.Json;
using static JsonSerializable;

public class SoundCommand : TutorialCommand {
	public string bundle;
	public UISoundMgr.ExclusiveChannel channel;
		
	public enum Channel {
		Music,
		VoiceOver
	}

	public SoundCommand() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
		s.Serialize("bundle", ref bundle);
		s.SerializeEnum<UISoundMgr.ExclusiveChannel>("channel", ref channel);
	}

	public override void Execute(System.Action callback)
	{
		// With no bundle set, nothing plays, but the callback still runs.
		if ( !string.IsNullOrEmpty(this.bundle) ) {
			UISoundMgr.PlayExclusive(bundle, channel);
		}
		callback();
	}
}
