/*
 * Lazily creates one GameObject holding an empty MonoBehaviour, so static platform code has a host
 * for coroutines; Reset stops them and destroys the object, so the next GetResponseHandler call
 * builds a fresh one.
 */
using System;
using UnityEngine;

namespace TalreRia
{
    public class PlatformService
    {
        protected internal sealed class PlatformResponseHandler : MonoBehaviour
        {
        }

        protected static PlatformResponseHandler responseHandler = null;
        protected static PlatformResponseHandler GetResponseHandler()
        {
            if (responseHandler == null)
            {
                var myObject = new GameObject { name = "Platform Response Handler" };
                responseHandler = myObject.AddComponent<PlatformResponseHandler>();
                // This keeps running coroutines alive across scene loads.
                UnityEngine.Object.DontDestroyOnLoad(responseHandler.gameObject);
            }
            return responseHandler;
        }

        public static void Reset()
        {
            if (responseHandler != null)
            {
                responseHandler.StopAllCoroutines();
                UnityEngine.Object.Destroy(responseHandler.gameObject);
                responseHandler = null;
            }
        }
    }
}
