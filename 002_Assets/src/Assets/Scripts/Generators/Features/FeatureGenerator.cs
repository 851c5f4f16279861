/*
 * Holds asset bundle references for feature setups, feature prefabs and suns. RequireComponent
 * makes Unity add MoonConfig, AsteroidConfig and RingConfig alongside it.
 */
using UnityEngine;

namespace TelveVia
{
	[RequireComponent (typeof(MoonConfig), typeof(AsteroidConfig), typeof(RingConfig))]
	public class FeatureGenerator : GeneratorBase
	{
		[AssetBundleReference(typeof(FeatureSetup))]
		public AssetBundleReference[] setups;

		[AssetBundleReference(typeof(FeaturePrefab))]
		public AssetBundleReference[] prefabs;

		[AssetBundleReference(typeof(FeaturePrefab))]
		public AssetBundleReference[] suns;
	}
}
