/*
 * Plays a list of named events one after another. Before each name it waits until the ship allows
 * cinematics. It then plays the clip on the current setup's director and triggers the event on
 * every prefab of that setup. It holds for the longest returned length before moving to the next
 * name. After the last name the ship is unparented and the callback runs.
 */
namespace TelveVia
{
	using UnityEngine;
	using System.Collections;

	public class AnimationQuestMgr : SingletonMonoBehaviour<AnimationQuestMgr, CreateOnRequest>
	{
		/// <summary>
		/// Returns at once, because the sequence runs as a coroutine on this object. onFinish is
		/// the only signal that the sequence has ended.
		/// </summary>
		public void TriggerEvent(string[] names, TriggerFinished onFinish, string designation="cutscene")
		{
			StartCoroutine(DoTriggerEvent(names, onFinish, designation));
		}

		IEnumerator DoTriggerEvent(string[] names, TriggerFinished onFinish, string designation="cutscene")
		{
			int idx = 0;
			while(idx < names.Length)
			{
				bool wait = false;
				while(SpaceShip.instance != null && !SpaceShip.instance.canPlayCinematics)
				{
					wait = true;
					yield return null;
				}
				if(wait)
				{
					// The extra 0.75 seconds follows only a wait for the ship; a name that plays
					// at once gets no delay.
					yield return new WaitForSeconds(0.75f);
				}
				FeatureSetup setup = FeatureSetup.currentSetup;
				AnimationAssistantDirector animCtrl = setup.GetComponent<AnimationAssistantDirector>();
				float length = 0;
				if(animCtrl != null)
				{
					if(SpaceShip.instance != null)
					{
						// The ship is reparented only when a director exists, but it is unparented
						// after the whole list whether or not that happened.
						SpaceShip.instance.transform.SetParent(SpaceShip.instance.shipParent, true);
					}
					length = animCtrl.PlayClip(designation, names[idx], 1, WrapMode.ClampForever, false);
				}
				for(int i=0; i < setup.myPrefabs.Length; i++)
				{
					// Prefabs always receive the "cutscene" designation, whatever designation was
					// passed in.
					float l = setup.myPrefabs[i].TriggerEvent(names[idx], false, "cutscene");
					length = Mathf.Max(l, length);
				}
				yield return new WaitForSeconds(length);
				++idx;
			}
			if(SpaceShip.instance != null)
			{
				SpaceShip.instance.transform.SetParent(null, true);
			}
			if(onFinish != null)
			{
				onFinish();
			}
		}

		public delegate void TriggerFinished();

		[System.Serializable]
		public class TimeOverride
		{
			public string name;
			public float length;
		}
	}
}
