/*
 * Contract for fetching a device advertising ID through a callback.
 */
using System;

public interface IAdvertisingIdentifierProvider
{
	void GetIdentifier(Action<AdvertisingIdentifier> onComplete);
}
