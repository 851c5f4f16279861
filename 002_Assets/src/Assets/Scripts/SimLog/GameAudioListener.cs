using UnityEngine;

namespace SimLog
{
	// The one audio listener of a game scene; the session places it where the action is heard from.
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
