/*
 * A data asset holding one clip for each of six UI event names, plus background tracks with
 * fade-in and fade-out values and the mixer group they play through.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

public class UISoundSet : ScriptableObject
{
	[Serializable]
	public class BackgroundTrack
	{
		public AudioClip clip;
		public float fadeIn;
		public float fadeOut;
	}

	[Serializable]
	public class BackgroundAudio
	{
		public AudioMixerGroup backgroundGroup;
		public BackgroundTrack[] backgroundTracks;
	}

	public AudioClip enter;
	public AudioClip exit;
	public AudioClip show;
	public AudioClip hide;
	public AudioClip activate;
	public AudioClip deactivate;
	public BackgroundAudio backgroundAudio = new BackgroundAudio();
}
