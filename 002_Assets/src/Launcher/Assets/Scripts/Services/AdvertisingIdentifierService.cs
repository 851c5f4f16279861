/*
 * Picks an advertising identifier provider from the running platform when constructed: Google on
 * Android, Apple on iOS, an editor provider otherwise. GetIdentifier fetches through that provider
 * and caches each identifier before the caller's callback runs. Identifier returns the cached
 * value, or an empty string when none is cached.
 */
using System;

public class AdvertisingIdentifierService : SingletonMonoBehaviour<AdvertisingIdentifierService, CreateOnRequest>
{
	private readonly IAdvertisingIdentifierProvider _provider;
	private AdvertisingIdentifier _identifier;

	public AdvertisingIdentifierService()
	{
		switch (UnityEngine.Application.platform)
		{
			case UnityEngine.RuntimePlatform.Android:
				_provider = new GoogleAdvertisingIdentifierProvider();
				break;
			case UnityEngine.RuntimePlatform.IPhonePlayer:
				_provider = new AppleAdvertisingIdentifierProvider();
				break;

			default:
				_provider = new EditorAdvertisingIdentifierProvider();
				break;
		}
	}

	public void GetIdentifier(Action<AdvertisingIdentifier> onComplete)
	{
		_provider.GetIdentifier(identifier =>
		{
			_identifier = identifier;

			onComplete(identifier);
		});
	}

	public string Identifier
	{
		get
		{
			if (_identifier == null || _identifier.Value == null)
				return string.Empty;

			return _identifier.Value;
		}
	}
}
