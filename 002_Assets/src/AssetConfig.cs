/// <summary>
/// Carries the asset server, bundle version and cache-clean id read from server JSON; the version
/// starts as an empty string.
/// </summary>
public sealed class AssetConfig : JsonSerializable.ISerializable
{
	public string assetServer;
	public string assetBundleVersion = string.Empty;
	public int assetForceCacheCleanId;

	public void Serialize(JsonSerializable.IStreamSerializer s)
	{
		s.Serialize("asset_server", ref assetServer);
		s.Serialize("asset_bundle_version", ref assetBundleVersion);
		s.Serialize("asset_force_cache_clean_id", ref assetForceCacheCleanId);
	}
}
