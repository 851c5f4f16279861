/*
 * Builds an advertising identifier tagged "Apple" from the native getIdfa function and passes it
 * to the callback before returning.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class AppleAdvertisingIdentifierProvider: IAdvertisingIdentifierProvider {
    private const string ProviderName = "Apple";

    [DllImport ("__Internal", EntryPoint="getIdfa")]
    private static extern string getIdfa();
    
    public void GetIdentifier (Action<AdvertisingIdentifier> onComplete)
    {
        onComplete(new AdvertisingIdentifier(ProviderName, GetAppleIdentifier()));
    }
    
    private static string GetAppleIdentifier()
    {
        try
        {
            return getIdfa();
        }
        catch (Exception e)
        {
            // Any exception from the native call, such as the entry point being absent on this
            // platform, is logged.
            Debug.LogException(e);
            // The callback then gets a null identifier value instead of an exception.
            return null;
        }
    }
}
