/*
 * Names one asset inside one asset bundle, can start that asset's asynchronous load through the
 * manager, and serializes under the keys bundle and asset. The attribute marks fields with a type.
 */
using UnityEngine;

[System.Serializable]
public class AssetBundleReference : JsonSerializable.ISerializable
{
	[SerializeField]
	public string asset = null;
	[SerializeField]
	public string bundle = null;

	static string error = null;

	public AssetBundleLoadOperation Load() {
		return AssetBundleManager.instance.LoadAssetAsync(bundle, asset);
	}
	#region ISerializable implementation

	public void Serialize (JsonSerializable.IStreamSerializer s)
	{
		// The fields are passed by ref so the serializer can read or assign them.
		s.Serialize("bundle", ref bundle);
		s.Serialize("asset", ref asset);
	}

	#endregion
}

[System.AttributeUsage(System.AttributeTargets.Field)]
public class AssetBundleReferenceAttribute : PropertyAttribute
{
	public System.Type type {
		get;
		private set; 
	}

	public AssetBundleReferenceAttribute(System.Type t) {
		this.type = t;
	}
}
