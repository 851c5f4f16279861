/*
 * Mutes voice-overs by setting the mixer's exposed voice-over volume to -80 decibels; unmuting
 * clears that override so the mixer's own value applies again.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MasterMixer : SingletonMonoBehaviour<MasterMixer, DontCreateOnRequest>
{
	private const string VoiceOverVolume = "VoiceOverVolume";
	private const float MutedDecibels = -80f;

	public AudioMixer mixer;

	public void muteVoiceOvers()
	{
		mixer.SetFloat(VoiceOverVolume, MutedDecibels);
	}

	public void unmuteVoiceOvers()
	{
		mixer.ClearFloat(VoiceOverVolume);
	}
}
