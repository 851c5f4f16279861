/*
 * Calls onComplete at once with an identifier built from the provider name "Editor" and
 * SystemInfo.deviceUniqueIdentifier.
 */
using System;
using UnityEngine;

public class EditorAdvertisingIdentifierProvider : IAdvertisingIdentifierProvider
{
	private const string ProviderName = "Editor";

	public void GetIdentifier(Action<AdvertisingIdentifier> onComplete)
	{
		onComplete(new AdvertisingIdentifier(ProviderName, SystemInfo.deviceUniqueIdentifier));
	}
}
