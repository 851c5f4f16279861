/*
 * Keeps scene-wide ring settings (a prefab reference, texture references and a chance value)
 * reachable through a static instance that Awake sets.
 */
using UnityEngine;

namespace TelveVia {
	public class RingConfig : MonoBehaviour {
		public static RingConfig instance;

		[AssetBundleReference(typeof(GameObject))] public AssetBundleReference ringPrefab;
		[AssetBundleReference(typeof(Texture2D))] public AssetBundleReference [] Textures;
		public float Chance = 10.0f;

		void Awake() {
			instance = this;
		}
	}
}
