/*
 * In Awake, an unset ship becomes this object's transform, and an unset director becomes one found
 * on this object or below it.
 */
using UnityEngine;

namespace TelveVia
{
	public class TravelAnchor : MonoBehaviour
	{
		public Transform ship;
		public AnimationAssistantDirector aad;

		void Awake()
		{
			if (ship == null)
			{
				ship = transform;
			}
			if (aad == null)
			{
				aad = GetComponentInChildren<AnimationAssistantDirector>();
			}
		}
	}
}
