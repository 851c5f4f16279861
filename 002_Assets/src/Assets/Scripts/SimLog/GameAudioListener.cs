/*
 * A singleton whose Awake adds an AudioListener to its object when none is attached.
 */
using UnityEngine;

namespace SimLog
{
	public class GameAudioListener : SingletonMonoBehaviour<GameAudioListener, DontCreateOnRequest>
	{
		public override void Awake()
		{
			base.Awake();
			if (GetComponent<AudioListener>() == null)
			{
				gameObject.AddComponent<AudioListener>();
			}
		}
	}
}
