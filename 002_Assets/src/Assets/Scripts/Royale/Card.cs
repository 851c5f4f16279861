/*
 * Each card is a ScriptableObject asset, and Playable.SpawnAt reads its activationTicks and
 * playFX.
 */
using UnityEngine;

namespace Royale
{
	[CreateAssetMenu(menuName = "AlvaTra/RoyaleCard")]
	public class Card : ScriptableObject
	{
		[HideInInspector]
		public int id;
		public Sprite sprite;
		public int manaCost;
		public int activationTicks;
		public int spawnCount = 1;
		public Playable playablePrefab;
		public GameObject playFX;
	}
}
