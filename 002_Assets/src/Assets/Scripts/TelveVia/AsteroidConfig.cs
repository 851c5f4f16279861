/*
 * Holds scene-wide asteroid settings: a prefab reference, texture pairs, a chance value and a
 * density curve. The last component to wake is exposed through the static instance.
 */
using UnityEngine;
using System;

namespace TelveVia
{
	public class AsteroidConfig : MonoBehaviour
	{
		[Serializable]
		public class TextureConfig
		{
			[AssetBundleReference(typeof(Texture2D))]
			public AssetBundleReference Diffuse;
			[AssetBundleReference(typeof(Texture2D))]
			public AssetBundleReference Height;
		}

		public static AsteroidConfig instance;	// forshortcut
		[AssetBundleReference(typeof(GameObject))]
		public AssetBundleReference asteroidPrefab;
		public TextureConfig[] Configs;
		public float Chance = 10.0f;
		/// <summary>
		/// The curve defaults to a straight line from 500 at 0 to 2000 at 100.
		/// </summary>
		public AnimationCurve Density = AnimationCurve.Linear(0, 500, 100, 2000);

		void Awake()
		{
			instance = this;
		}
	}
}
