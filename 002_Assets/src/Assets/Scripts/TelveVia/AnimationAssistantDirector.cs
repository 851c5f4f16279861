/*
 * Plays named clips, grouped under designations, on an Animation component, and adds each clip to
 * the Animation the first time it plays. PlayClip finds the clip, registers it under
 * designation_clipName, sets speed and wrap mode, stops all other states and returns how long one
 * pass lasts. RandomClipFromDesignation returns a clip name that can be passed back to PlayClip.
 */
using System;
using UnityEngine;

namespace TelveVia
{
	public class AnimationAssistantDirector : MonoBehaviour
	{
		[Serializable]
		public class Designation
		{
			public string name;
			public AnimationClip[] clips;
		}

		public Animation anim;
		public Designation[] designations;

		public float PlayClip(string designation, string clipName, float speed, WrapMode wrapMode, bool warnIfMissing = true)
		{
			AnimationClip clip = FindClip(designation, clipName);
			// anim falls back to the first Animation on this object or its children, and it is
			// kept once found.
			if (anim == null)
			{
				anim = GetComponentInChildren<Animation>();
			}
			if (clip == null || anim == null)
			{
				if (warnIfMissing)
				{
					Debug.LogWarning("AnimationAssistantDirector: no clip '" + clipName + "' in '" + designation + "' on " + name);
				}
				return 0f;
			}

			// Joining designation and clip name keeps clips of the same name in different
			// designations apart as separate states.
			string stateName = designation + "_" + clipName;
			if (anim.GetClip(stateName) == null)
			{
				anim.AddClip(clip, stateName);
			}
			AnimationState state = anim[stateName];
			state.speed = speed;
			state.wrapMode = wrapMode;
			anim.Play(stateName, PlayMode.StopAll);
			// Example: a 2 s clip at speed 0.5 returns 4 s. A zero or negative speed returns the
			// clip's own length.
			return speed > 0f ? clip.length / speed : clip.length;
		}

		public string RandomClipFromDesignation(string designation)
		{
			if (designations != null)
			{
				for (int i = 0; i < designations.Length; i++)
				{
					Designation d = designations[i];
					// Only the first designation with that name and at least one clip is used. If
					// the random pick lands on a null entry, the result is null.
					if (d != null && d.name == designation && d.clips != null && d.clips.Length > 0)
					{
						AnimationClip clip = d.clips[UnityEngine.Random.Range(0, d.clips.Length)];
						return clip != null ? clip.name : null;
					}
				}
			}
			return null;
		}

		private AnimationClip FindClip(string designation, string clipName)
		{
			if (designations == null)
			{
				return null;
			}
			for (int i = 0; i < designations.Length; i++)
			{
				Designation d = designations[i];
				if (d == null || d.name != designation || d.clips == null)
				{
					continue;
				}
				for (int j = 0; j < d.clips.Length; j++)
				{
					if (d.clips[j] != null && d.clips[j].name == clipName)
					{
						return d.clips[j];
					}
				}
			}
			return null;
		}
	}
}
